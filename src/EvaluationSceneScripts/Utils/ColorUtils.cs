/*
 * Declares an empty utility class with no members.
 */
using UnityEngine;

namespace EvaluationSceneScripts.Utils
{
	public class ColorUtils
	{
		
	}

}
