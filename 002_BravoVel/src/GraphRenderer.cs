using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds a screen's named graphs, made from the line or area prefab under this object, and its axis
/// labels. RefreshData hands the screen's update callback the renderer's labels and
/// insufficient-data object; the callback runs again each new disease turn while the renderer is
/// active.
/// </summary>
public class GraphRenderer : MonoBehaviour
{
    public delegate void GraphUpdate(List<Disease> diseases, GameObject insufficientData, List<UILabel> xAxisLabels, List<UILabel> fixedXAxisLabels, GraphRenderer context);

    public LineGraph lineGraphPrefab;
    public AreaGraph areaGraphPrefab;

    /// <summary>Size of the plotting area; every graph is scaled by it.</summary>
    public Vector3 graphScale = Vector3.one;

    public UILabel xAxisTitle;
    public UILabel yAxisTitle;
    public GameObject insufficientData;
    /// <summary>Labels spread evenly along the x axis.</summary>
    public List<UILabel> fixedXAxisLabels = new List<UILabel>();
    /// <summary>Labels made for the data itself; the callback clears them on each update.</summary>
    public List<UILabel> xAxisLabels = new List<UILabel>();

    public Dictionary<string, Graph> Graphs = new Dictionary<string, Graph>();

    private List<Disease> diseases;
    private GraphUpdate update;
    private int refreshedTurn = -1;

    /// <summary>
    /// Makes a graph from prefab with one dataset per entry of datasets, in their order, replacing
    /// any graph of the same name. axisScale fixes the y range (for example 0 to 100).
    /// </summary>
    public Graph AddGraph(string graphName, Graph prefab, Dictionary<string, Color> datasets, Vector2? axisScale = null)
    {
        RemoveGraph(graphName);

        Graph graph = Instantiate(prefab, transform);
        graph.name = graphName;
        graph.Scale = graphScale;
        graph.ManualAxisScale = axisScale;
        graph.gameObject.SetActive(true);
        foreach (KeyValuePair<string, Color> dataset in datasets)
        {
            graph.AddDataset(dataset.Key, dataset.Value);
        }
        Graphs[graphName] = graph;
        return graph;
    }

    /// <summary>Sets the data of a graph made by AddGraph; an unknown name is logged.</summary>
    public void UpdateGraph(string graphName, float[] xData, Dictionary<string, float[]> yData)
    {
        Graph graph;
        if (!Graphs.TryGetValue(graphName, out graph))
        {
            Debug.LogError("Unable to find graph for name '" + graphName + "'");
            return;
        }
        graph.UpdateDatasets(xData, yData);
    }

    public void SetGraphVisible(string graphName, bool visible)
    {
        Graph graph;
        if (Graphs.TryGetValue(graphName, out graph))
        {
            graph.gameObject.SetActive(visible);
        }
    }

    public void SetLabels(string xAxis, string yAxis)
    {
        if (xAxisTitle != null)
        {
            xAxisTitle.text = xAxis;
        }
        if (yAxisTitle != null)
        {
            yAxisTitle.text = yAxis;
        }
    }

    /// <summary>Removes every graph and stops the refreshes.</summary>
    public void ResetGraphs()
    {
        foreach (Graph graph in Graphs.Values)
        {
            if (graph != null)
            {
                Destroy(graph.gameObject);
            }
        }
        Graphs.Clear();
        diseases = null;
        update = null;
        refreshedTurn = -1;
    }

    /// <summary>Runs graphUpdate for these diseases now, and again on each new turn.</summary>
    public void RefreshData(List<Disease> forDiseases, GraphUpdate graphUpdate)
    {
        diseases = forDiseases;
        update = graphUpdate;
        Refresh();
    }

    private void Update()
    {
        if (update != null && World.instance != null && World.instance.DiseaseTurn != refreshedTurn)
        {
            Refresh();
        }
    }

    private void Refresh()
    {
        refreshedTurn = World.instance != null ? World.instance.DiseaseTurn : -1;
        if (update != null)
        {
            update(diseases, insufficientData, xAxisLabels, fixedXAxisLabels, this);
        }
    }

    private void RemoveGraph(string graphName)
    {
        Graph old;
        if (Graphs.TryGetValue(graphName, out old))
        {
            Graphs.Remove(graphName);
            if (old != null)
            {
                Destroy(old.gameObject);
            }
        }
    }
}
