namespace Sollevia.Renderer
{
    /// <summary>
    /// Scene-wide render settings, with the registry of the one shadow caster and the one GI manager.
    /// </summary>
    public static class CMRenderSettings
    {
        public static CMShadowCaster shadowCaster;
        public static GIManager giManager;

        public static class ShadowSettings
        {
            /// <summary>Switches the projected character shadow on for the scene.</summary>
            public static bool cmShadowEnable;
        }
    }
}
