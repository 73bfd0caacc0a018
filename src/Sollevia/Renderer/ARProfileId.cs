/*
 * Identifies renderer profiles. Mirror_Blur is the only member, with value 0.
 */
namespace Sollevia.Renderer
{
    public enum ARProfileId
    { 
        Mirror_Blur,
    }
}
