// Stand-in for the engine's material and shader (UnityEngine.Material, Shader): named values with a
// colour and a texture offset; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Shader : Object
    {
        /// <summary>A shader is only a name here.</summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public partial class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Vector2 mainTextureOffset;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        /// <summary>A copy of the source's values.</summary>
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
            mainTextureOffset = source.mainTextureOffset;
        }
    }
}
