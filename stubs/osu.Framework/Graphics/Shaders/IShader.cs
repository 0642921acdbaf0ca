// A stand-in for osu!framework: a shader program (inert: nothing is drawn).
namespace osu.Framework.Graphics.Shaders
{
    public interface IShader
    {
        void Bind();

        void Unbind();
    }
}
