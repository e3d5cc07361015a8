// Stand-in for the Unity engine (UnityEngine): renderers, materials, shaders, meshes, Graphics, GL, QualitySettings and Gizmos (they hold their values; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

        /// <summary>The same number for the same property name, for the whole run.</summary>
        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }

        public bool isSupported => true;
    }

    /// <summary>Holds the shader property values set on it, by property id.</summary>
    public class Material : Object
    {
        static readonly int s_Color = Shader.PropertyToID("_Color");
        static readonly int s_MainTex = Shader.PropertyToID("_MainTex");

        Dictionary<int, object> m_Values;
        Dictionary<int, Vector2> m_Offsets, m_Scales;

        public Material(Shader shader)
        {
            this.shader = shader ?? new Shader();
            m_Values = new Dictionary<int, object>();
            m_Offsets = new Dictionary<int, Vector2>();
            m_Scales = new Dictionary<int, Vector2>();
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_Values = new Dictionary<int, object>(source.m_Values);
            m_Offsets = new Dictionary<int, Vector2>(source.m_Offsets);
            m_Scales = new Dictionary<int, Vector2>(source.m_Scales);
        }

        internal override void UnshareCopiedState()
        {
            m_Values = new Dictionary<int, object>(m_Values);
            m_Offsets = new Dictionary<int, Vector2>(m_Offsets);
            m_Scales = new Dictionary<int, Vector2>(m_Scales);
        }

        public Shader shader { get; set; }

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => m_Values[nameID] = value;

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Values[nameID] = value;

        public void SetTextureOffset(string name, Vector2 value) => m_Offsets[Shader.PropertyToID(name)] = value;

        /// <summary>The "_Color" property (white when not set).</summary>
        public Color color
        {
            get => m_Values.TryGetValue(s_Color, out object v) && v is Color c ? c : Color.white;
            set => SetColor(s_Color, value);
        }

        /// <summary>The "_MainTex" texture.</summary>
        public Texture mainTexture
        {
            get => m_Values.TryGetValue(s_MainTex, out object v) ? v as Texture : null;
            set => m_Values[s_MainTex] = value;
        }

        public Vector2 mainTextureScale
        {
            get => m_Scales.TryGetValue(s_MainTex, out Vector2 v) ? v : Vector2.one;
            set => m_Scales[s_MainTex] = value;
        }
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();

        public void SetFloat(string name, float value) => m_Floats[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => m_Floats[nameID] = value;
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        Dictionary<int, float> m_Block;

        public bool enabled { get; set; } = true;

        /// <summary>The first material; one is made (with no shader) when there is none yet.</summary>
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0 || m_Materials[0] == null) material = new Material((Shader)null);
                return m_Materials[0];
            }
            set
            {
                var all = m_Materials.Length == 0 ? new Material[1] : (Material[])m_Materials.Clone();
                all[0] = value;
                m_Materials = all;
            }
        }

        public Material[] materials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        /// <summary>Keeps a copy of the block's values.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties) => m_Block = new Dictionary<int, float>(properties.m_Floats);
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public bool flipX { get; set; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];

        internal override void UnshareCopiedState() => m_Positions = (Vector3[])m_Positions.Clone();

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get => m_Positions.Length;
            set => System.Array.Resize(ref m_Positions, System.Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        Dictionary<int, float> m_Weights = new Dictionary<int, float>();

        internal override void UnshareCopiedState() => m_Weights = new Dictionary<int, float>(m_Weights);

        public Mesh sharedMesh { get; set; }

        public void SetBlendShapeWeight(int index, float value) => m_Weights[index] = value;
    }

    public enum MeshTopology { Triangles = 0, Lines = 3, Points = 5 }

    /// <summary>Holds vertices, uvs and per-submesh indices.</summary>
    public class Mesh : Object
    {
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };

        internal override void UnshareCopiedState() => m_SubMeshes = new List<int[]>(m_SubMeshes);

        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int blendShapeCount { get; set; }

        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set
            {
                while (m_SubMeshes.Count > System.Math.Max(1, value)) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
            }
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => m_SubMeshes[submesh] = indices ?? new int[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            uv = new Vector2[0];
            for (int i = 0; i < m_SubMeshes.Count; i++) m_SubMeshes[i] = new int[0];
        }

        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Color color) { }
    }

    public static class GL
    {
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
    }

    public enum AnisotropicFiltering { Disable = 0, Enable = 1, ForceEnable = 2 }

    public static class QualitySettings
    {
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; } = 1;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
