// Stand-in for Vectrosity's VectorLine: a line object on its own GameObject (with a RectTransform); there is no
// rendering, so Draw draws nothing and SetColor only records the colour.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous, Discrete, Points }
    public enum Joins { Fill, Weld, None }

    public class VectorLine
    {
        readonly GameObject gameObject;
        Color lineColor = Color.white;

        public VectorLine(string name, List<Vector2> points, Texture texture, float width, LineType lineType, Joins joins)
        {
            gameObject = new GameObject(name, typeof(RectTransform));
        }

        public RectTransform rectTransform { get { return (RectTransform)gameObject.transform; } }

        public void Draw() { }

        public void SetColor(Color color) { lineColor = color; }
    }
}
