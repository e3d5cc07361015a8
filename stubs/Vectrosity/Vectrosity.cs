// Stand-in for Vectrosity (the line-drawing library the game's graphs use): VectorLine, LineType, Joins. Nothing is drawn; the line keeps its settings and points.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType
    {
        Continuous,
    }

    public enum Joins
    {
        Fill,
    }

    public class VectorLine
    {
        readonly GameObject m_GameObject;
        bool m_Active = true;

        public VectorLine(string name, List<Vector3> points, float width, LineType lineType, Joins joins)
        {
            this.name = name;
            points3 = points;
            lineWidth = width;
            this.lineType = lineType;
            this.joins = joins;
            m_GameObject = new GameObject(name);
        }

        public string name { get; set; }
        public float lineWidth { get; set; }
        public LineType lineType { get; set; }
        public Joins joins { get; set; }
        public List<Vector3> points3 { get; set; }
        public Color color { get; set; }
        public Material material { get; set; }
        public int layer { get; set; }

        /// <summary>Whether the line shows; also switches its GameObject on or off.</summary>
        public bool active
        {
            get => m_Active;
            set
            {
                m_Active = value;
                m_GameObject.SetActive(value);
            }
        }

        /// <summary>The transform of the line's own GameObject.</summary>
        public Transform rectTransform => m_GameObject.transform;

        /// <summary>The points as of the last Draw3D (a copy), and how many times Draw3D ran.</summary>
        public List<Vector3> drawnPoints { get; private set; } = new List<Vector3>();
        public int drawCount { get; private set; }

        public void Draw3D()
        {
            drawnPoints = points3 != null ? new List<Vector3>(points3) : new List<Vector3>();
            drawCount++;
        }
    }
}
