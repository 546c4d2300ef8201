/*
 * Serializable scenarioStart payload, parsed with JsonUtility in SocketHandler.
 */
using System; 

[Serializable]
public class ScenarioStartData
{
	public string testName;
	public string age;
	public string gender;
}
