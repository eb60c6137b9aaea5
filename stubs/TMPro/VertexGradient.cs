// Stand-in for TMPro.VertexGradient: the four corner colours of a text's gradient.
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// The one-colour constructor gives all four corners that colour.
    /// </summary>
    public struct VertexGradient
    {
        public Color topLeft;
        public Color topRight;
        public Color bottomLeft;
        public Color bottomRight;

        public VertexGradient(Color color)
        {
            topLeft = topRight = bottomLeft = bottomRight = color;
        }

        public VertexGradient(Color color0, Color color1, Color color2, Color color3)
        {
            topLeft = color0;
            topRight = color1;
            bottomLeft = color2;
            bottomRight = color3;
        }
    }
}
