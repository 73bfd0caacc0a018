/*
 * Map size and resolution choices, each with an integer value equal to the number in its name.
 */
namespace Sollevia.Renderer
{
    public enum MapSize
    {
        _256 = 256,
        _512 = 512,
        _1024 = 1024,
        _2048 = 2048
    }
    public enum MapResolution
    {
        /// <summary>
        /// Listed largest first, unlike MapSize, but the explicit values mean the order does not
        /// change them.
        /// </summary>
        _2048 = 2048,
        _1024 = 1024,
        _512 = 512,
        _256 = 256,
        _128 = 128,
        _64 = 64,
        _32 = 32
    }    
}
