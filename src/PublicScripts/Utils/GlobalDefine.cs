namespace PublicScripts.Utils {
    /// <summary>
    /// Sizes shared by the scenario scenes.
    /// </summary>
    public static class GlobalDefine {
        /// <summary>
        /// Radius of the sphere board that sphere media are shown on.
        /// </summary>
        public const float SCENE_RADIUS = 200f;
    }
}
