/*
 * Loads ResearcherScene additively when this object awakes, so both scenes stay loaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ExperimentSceneScripts
{
    public class InitExperimentSceneScript : MonoBehaviour
    {
        void Awake()
        {
            SceneManager.LoadScene("ResearcherScene", LoadSceneMode.Additive);
        }
    }
}
