using System;
using PublicScripts.Model;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PublicScripts.Store
{
    /// <summary>
    /// Switches between the experiment, calibration and evaluation scenes and holds which of them
    /// is current. The researcher scene, loaded beside the first of them, stays through the
    /// switches to calibration and evaluation, as its view models outlive the scenes they serve.
    /// </summary>
    public class SceneStore : Singleton<SceneStore>
    {
        private const string RESEARCHER_SCENE = "ResearcherScene";

        private ReactiveProperty<SceneList> currentScene;
        private int researcherSceneRequestFrame = -1;

        /// <summary>
        /// Starts from the scene already loaded, so the first scene counts even though it was not
        /// loaded through this store.
        /// </summary>
        private void Awake()
        {
            currentScene = new ReactiveProperty<SceneList>(getLoadedScene());
        }

        public void init()
        {
        }

        /// <summary>
        /// The experiment scene starts anew (it loads the researcher scene itself), unless a
        /// scenario's calibration lies over it: that calibration is loaded beside the paused
        /// experiment and going back only takes it away. Calibration and evaluation otherwise
        /// replace every scene but the researcher scene. Loads complete on the next frame; the
        /// current scene changes at once.
        /// </summary>
        public void LoadScene(SceneList scene)
        {
            currentScene.Value = scene;
            if (scene == SceneList.ExperimentScene && !isSceneLoaded(scene.ToString()))
            {
                SceneManager.LoadScene(scene.ToString(), LoadSceneMode.Single);
                return;
            }
            bool overExperiment = scene == SceneList.ExperimentScene ||
                                  (scene == SceneList.CalibrationScene && Singleton<CalibrationStartTypeStore>.Instance.isUseCalibration());
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                string name = SceneManager.GetSceneAt(i).name;
                if (name != RESEARCHER_SCENE && !(overExperiment && name == SceneList.ExperimentScene.ToString()))
                {
                    SceneManager.UnloadSceneAsync(name);
                }
            }
            if (scene != SceneList.ExperimentScene)
            {
                SceneManager.LoadScene(scene.ToString(), LoadSceneMode.Additive);
            }
        }

        /// <summary>
        /// Adds the researcher scene unless it is loaded or already asked for in this frame.
        /// </summary>
        public void LoadResearcherScene()
        {
            if (isSceneLoaded(RESEARCHER_SCENE) || researcherSceneRequestFrame == Time.frameCount) return;
            researcherSceneRequestFrame = Time.frameCount;
            SceneManager.LoadScene(RESEARCHER_SCENE, LoadSceneMode.Additive);
        }

        /// <summary>
        /// Gives the current scene on subscribe, then each change.
        /// </summary>
        public IObservable<SceneList> currentSceneStream => currentScene;

        public bool isCalibrationScene() => currentScene.Value.Equals(SceneList.CalibrationScene);

        public bool isNotCalibrationScene() => !isCalibrationScene();

        public bool isEvaluationScene() => currentScene.Value.Equals(SceneList.EvaluationScene);

        public bool isExperimentScene() => currentScene.Value.Equals(SceneList.ExperimentScene);

        private static bool isSceneLoaded(string sceneName)
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                if (SceneManager.GetSceneAt(i).name == sceneName) return true;
            }
            return false;
        }

        /// <summary>
        /// The first loaded scene other than the researcher scene; the experiment scene if none.
        /// </summary>
        private static SceneList getLoadedScene()
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                if (Enum.TryParse(SceneManager.GetSceneAt(i).name, out SceneList scene) && scene != SceneList.ResearcherScene)
                {
                    return scene;
                }
            }
            return SceneList.ExperimentScene;
        }
    }
}
