/*
 * Lists the surface channels offered for debug display, with Material first at value 0.
 */
namespace Sollevia.Renderer
{
    public enum DebugSurface
    { 
        Material,
        Albedo,
        Metallic,
        Smoothness,
        Normal,
        Emission,
        Occlusion,
        Alpha,
    }
}
