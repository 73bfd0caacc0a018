using UnityEngine;

namespace Sollevia.Renderer
{
    /// <summary>
    /// The shadow pass's view and orthographic projection, set by the caster each frame.
    /// </summary>
    public static class CMShadowCasterPass
    {
        public static Matrix4x4 shadowViewMatrix = Matrix4x4.identity;
        public static Matrix4x4 shadowProjectMatrix = Matrix4x4.identity;
    }
}
