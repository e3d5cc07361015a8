/*
 * Draws data series as a stacked area chart in one mesh, with each series filling its share of the
 * visible total at every x. RegenerateMesh smooths every series, and Sides lays out rows of
 * boundary points from the cumulative shares that Heights computes. RegenerateMesh then joins
 * neighbouring rows with triangles, using one submesh and one material per series. Every series is
 * indexed by the length of the first one after smoothing, and x and y run 0..1 until they are
 * multiplied by Scale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class AreaGraph : Graph
{
    [Tooltip("The number of datapoints to use for the graph.")]
    public int datapoints = 64;
    /// <summary>
    /// When set, a copy of this material is used for the last series only; the other series, or all
    /// of them when this is null, use a copy of material.
    /// </summary>
    [Tooltip("The prefab material to draw each area of the graph with, should respect .color changes.")]
    public Material baseMaterial;
    [Tooltip("The prefab material to draw each area of the graph with, should respect .color changes.")]
    public Material material;

    public override bool Refresh()
    {
        return RegenerateMesh();
    }

    public override void SetDatasetHidden(string name, bool hide)
    {
        throw new NotImplementedException("Hiding datasets for AreaGraphs is not implemented.");
    }

    private bool RegenerateMesh()
    {
        Renderer renderer = GetComponent<MeshRenderer>();
        MeshFilter meshFilter = GetComponent<MeshFilter>();

        // A single series with fewer than two points hides the renderer and returns false before
        // the mesh is touched; series checked before it have already been smoothed.
        foreach (Dataseries dataset in datasets)
        {
            if (dataset.YData.Length < 2)
            {
                renderer.enabled = false;
                Debug.LogError(name + " renderer disabled due to dataset ydata being less than 2 long");
                return false;
            }
            dataset.Smooth(datapoints);
        }
        renderer.enabled = true;

        int categories = datasets.Count;
        int n = datasets[0].YData.Length;

        // Create mesh and assign it to the mesh filter.
        meshFilter.mesh = meshFilter.mesh ?? new Mesh();
        meshFilter.mesh.name = "AreaGraph generated mesh";
        // Clearing first stops the old indices from pointing past the end of a smaller vertex
        // array.
        meshFilter.mesh.Clear();

        meshFilter.mesh.subMeshCount = categories;

        List<Vector3[]> vertices;
        List<Vector2[]> texcoords;
        Sides(out vertices, out texcoords);

        // Vertex j of row i is stored at i * n + j, and k series need k + 1 boundary rows.
        Vector3[] verts = new Vector3[(categories + 1) * n];
        Vector2[] uvs = new Vector2[(categories + 1) * n];
        int pos = 0;
        for (int i = 0; i < categories + 1; i++)
        {
            for (int j = 0; j < n; j++)
            {
                verts[pos + j] = Vector3.Scale(vertices[i][j], Scale);
                uvs[pos + j] = texcoords[i][j];
            }
            pos += n;
        }
        meshFilter.mesh.vertices = verts;
        meshFilter.mesh.uv = uvs;
        
        // Series index fills the band between rows index and index + 1, with two triangles for
        // each gap between neighbouring x positions. With n = 3 and index 0, the first gap has v0
        // = 0 and v1 = 3, giving triangles 3, 1, 0 and 3, 4, 1.
        for (int index = 0; index < categories; index++)
        {
            int[] tris = new int[(n - 1) * 2 * 3];
            for (int i = 0; i < n - 1; i++)
            {
                int v0 = i + index * n,
                    v1 = i + (index + 1) * n;
                tris[i * 2 * 3 + 2] = v0;
                tris[i * 2 * 3 + 1] = v0 + 1;
                tris[i * 2 * 3 + 0] = v1;
                tris[i * 2 * 3 + 3 + 2] = v0 + 1;
                tris[i * 2 * 3 + 3 + 1] = v1 + 1;
                tris[i * 2 * 3 + 3 + 0] = v1;
            }
            meshFilter.mesh.SetIndices(tris, MeshTopology.Triangles, index);
        }

        meshFilter.mesh.RecalculateNormals();
        meshFilter.mesh.RecalculateBounds();

        Material[] mats = new Material[datasets.Count];
        for (int i = 0; i < mats.Length; i++)
        {
            if (i == mats.Length - 1 && baseMaterial != null)
            {
                mats[i] = new Material(baseMaterial);
            }
            else
            {
                mats[i] = new Material(material);
            }
            mats[i].color = datasets[i].Colour;
        }
        renderer.materials = mats;
        return true;
    }

    /// <summary>
    /// Returns the same numbers as both positions and UVs. The rows go y = 0, then the cumulative
    /// share of each series except the last, then y = 1, which matches the last series' share
    /// whenever that series is visible.
    /// </summary>
    private void Sides(out List<Vector3[]> vertices, out List<Vector2[]> texcoords)
    {
        int    categories = datasets.Count;
        int    n   = datasets[0].YData.Length;
        
        float  dx  = 1f;
        // If we only have one data point we shouldn't try to divide by n-1 because it'll be a div by zero error.
        if (n > 1)
        {
            dx /= n - 1;
        }

        float[,] y;
        float[] totals;
        Heights(out y, out totals);

        vertices  = new List<Vector3[]>();
        texcoords = new List<Vector2[]>();

        Vector3[] topVertices  = new Vector3[n];
        Vector3[] botVertices  = new Vector3[n];
        Vector2[] topTexcoords = new Vector2[n];
        Vector2[] botTexcoords = new Vector2[n];
        for (int i = 0; i < n; i++)
        {
            topVertices [i].x = topTexcoords[i].x = i * dx;
            topVertices [i].y = topTexcoords[i].y = 0;
            botVertices [i].x = botTexcoords[i].x = i * dx;
            botVertices [i].y = botTexcoords[i].y = 1;
        }

        vertices.Add(topVertices);
        texcoords.Add(topTexcoords);

        for (int k = 0; k < categories - 1; k++)
        {
            Vector3[] segVertices  = new Vector3[n];
            Vector2[] segTexcoords = new Vector2[n];
            for (int i = 0; i < n; i++)
            {
                segVertices [i].x = segTexcoords[i].x =   i * dx;
                segVertices [i].y = segTexcoords[i].y = y[k, i];
            }
            vertices.Add(segVertices);
            texcoords.Add(segTexcoords);
        }

        vertices.Add(botVertices);
        texcoords.Add(botTexcoords);
    }

    /// <summary>
    /// totals[i] sums the visible series at column i, and heights[k, i] is the running share up to
    /// series k: values 1 and 3 give a total of 4 and heights of 0.25 and 1. A hidden series leaves
    /// its height at 0.
    /// </summary>
    private void Heights(out float[,] heights, out float[] totals)
    {
        int categories = datasets.Count;
        int n   = datasets[0].YData.Length;

        totals  = new float[n];

        foreach (Dataseries dataset in datasets)
        {
            if (!hidden.Contains(dataset))
            {
                for (int i = 0; i < n; i++)
                {
                    totals[i] += dataset.YData[i];
                }
            }

        }

        heights = new float[categories, n];
        for (int i = 0; i < n; i++)
        {
            float y = 0;
            for (int k = 0; k < categories; k++)
            {
                if (!hidden.Contains(datasets[k]))
                {
                    y += datasets[k].YData[i] / totals[i];
                    heights[k, i] = y;
                }
            }
        }
    }
}
