/*
 * Four scene identifiers; ExperimentScene is 0, and the rest follow in order.
 */
namespace PublicScripts.Model
{
    public enum SceneList { ExperimentScene, CalibrationScene,EvaluationScene, ResearcherScene }
}
