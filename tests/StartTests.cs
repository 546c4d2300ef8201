/*
 * Boots the host with no stub server or settings, runs frames until two scenes are loaded, and
 * checks that the researcher scene sits beside the experiment scene and that the init object and
 * three stores exist. Parallel test runs are disabled for the assembly, so tests sharing static
 * settings and the engine's scenes run one at a time.
 */
using System.Linq;
using PublicScripts.Store;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void StartLoadsResearcherSceneBesideExperimentSceneAndMakesTheStores()
        {
            Host.Program.Boot();
            Assert.True(Engine.RunUntil(() => SceneManager.sceneCount == 2, 5));
            Assert.Equal(new[] { "ExperimentScene", "ResearcherScene" }, Enumerable.Range(0, 2).Select(i => SceneManager.GetSceneAt(i).name));
            Assert.NotNull(GameObject.Find("InitParams"));
            // Each store is looked up by an object named after its full type name.
            Assert.NotNull(GameObject.Find(typeof(GazePluginClientStore).ToString()));
            Assert.NotNull(GameObject.Find(typeof(ReconnectCheckClientStore).ToString()));
            Assert.NotNull(GameObject.Find(typeof(EyeDataStore).ToString()));
        }
    }
}
