/*
 * Draws a straight UI arrow as a mesh: Set stores the endpoints and marks the vertices dirty, so
 * Unity later calls OnPopulateMesh, which builds a shaft quad and a triangular head in the
 * graphic's color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Nanobot.UI
{
    public sealed class ArrowGraphic : MaskableGraphic
    {
        public float Thickness = 12f;
        public float HeadLength = 46f;
        public float HeadWidth = 44f;

        private Vector2 _from;
        private Vector2 _to;

        public void Set(Vector2 from, Vector2 to)
        {
            _from = from;
            _to = to;
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Vector2 delta = _to - _from;
            float length = delta.magnitude;
            // Arrows shorter than 6 units draw nothing, because the mesh was already cleared.
            if (length < 6f)
            {
                return;
            }

            Vector2 dir = delta / length;
            Vector2 n = new Vector2(-dir.y, dir.x);
            // The clamp stops the head from overshooting the start point: with length 30 and
            // HeadLength 46, the neck lands on _from and the shaft has no length.
            float headLength = Mathf.Min(HeadLength, length);
            Vector2 neck = _to - dir * headLength;
            float halfThickness = Thickness * 0.5f;
            AddVert(vh, _from + n * halfThickness);
            AddVert(vh, _from - n * halfThickness);
            AddVert(vh, neck - n * halfThickness);
            AddVert(vh, neck + n * halfThickness);
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(0, 2, 3);
            // The head vertices get indices 4 to 6 because the shaft used 0 to 3.
            AddVert(vh, neck + n * HeadWidth * 0.5f);
            AddVert(vh, neck - n * HeadWidth * 0.5f);
            AddVert(vh, _to);
            vh.AddTriangle(4, 5, 6);
        }

        private void AddVert(VertexHelper vh, Vector2 position)
        {
            vh.AddVert(new Vector3(position.x, position.y, 0f), color, Vector4.zero);
        }
    }
}
