using System.Collections.Generic;
using ExperimentSceneScripts.ViewModel;
using UniRx;

namespace PublicScripts.Store
{
    /// <summary>
    /// Shares each eye camera's frame count per second with the researcher panel. The values come
    /// from the ReconnectChecker in the loaded scene (its texts of the same names: a count, or
    /// "reset"); a checker that appears after a scene load is picked up in the next Update.
    /// </summary>
    public class ReconnectCheckClientStore : Singleton<ReconnectCheckClientStore>
    {
        public ReactiveProperty<string> leftFpsText = new StringReactiveProperty();
        public ReactiveProperty<string> rightFpsText = new StringReactiveProperty();

        private readonly List<ReconnectChecker> checkers = new List<ReconnectChecker>();

        public void init()
        {
        }

        private void Update()
        {
            // Destroyed checkers compare equal to null; their subscriptions ended with them.
            checkers.RemoveAll(checker => checker == null);
            foreach (var checker in FindObjectsOfType<ReconnectChecker>())
            {
                if (checkers.Contains(checker)) continue;
                checkers.Add(checker);
                checker.leftFpsText.Subscribe(fps => leftFpsText.Value = fps).AddTo(checker.gameObject);
                checker.rightFpsText.Subscribe(fps => rightFpsText.Value = fps).AddTo(checker.gameObject);
            }
        }
    }
}
