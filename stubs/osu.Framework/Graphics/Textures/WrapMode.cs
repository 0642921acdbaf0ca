// A stand-in for osu!framework: how a texture is sampled outside its edges.
namespace osu.Framework.Graphics.Textures
{
    public enum WrapMode
    {
        None,
        ClampToEdge,
    }
}
