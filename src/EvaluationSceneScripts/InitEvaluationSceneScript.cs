/*
 * On Awake, loads the researcher scene and sets the view status to Evaluation, which
 * EvaluationViewModel reacts to.
 */
using UnityEngine;
using PublicScripts.Store;
using PublicScripts;

namespace EvaluationSceneScripts
{
	public class InitEvaluationSceneScript : MonoBehaviour {
		void Awake () {
			SceneStore.Instance.LoadResearcherScene();
			ViewStatusStore.Instance.setStatus(ViewStatus.Evaluation);
		}
	}
}
