// A stand-in for osu!framework: hands out shaders by vertex and fragment name (inert: binding them does nothing).
using System.Collections.Generic;

namespace osu.Framework.Graphics.Shaders
{
    public class ShaderManager
    {
        private readonly Dictionary<(string, string), IShader> shaders = new Dictionary<(string, string), IShader>();

        public IShader Load(string vertex, string fragment)
        {
            if (!shaders.TryGetValue((vertex, fragment), out IShader shader))
                shaders[(vertex, fragment)] = shader = new Shader();

            return shader;
        }

        private class Shader : IShader
        {
            public void Bind()
            {
            }

            public void Unbind()
            {
            }
        }
    }
}
