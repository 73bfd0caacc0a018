using UnityEngine;

namespace Sollevia.Renderer
{
    /// <summary>
    /// State that the shadow caster hands to the shadow render feature; the pipeline that reads it is not part
    /// of this project.
    /// </summary>
    public static class CMShadowCasterFeature
    {
        public static bool cmShadowCasterOn;
        public static Settings shadowSettings = new Settings();

        public class Settings
        {
            public LayerMask layerMask = -1;
            public float shadowDepthBias = 0.001f;
        }
    }
}
