using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A visualisation of datapoints.
/// </summary>
public abstract class Graph : MonoBehaviour
{
    /// <summary>
    /// Resets and rerenders the graphed data.
    /// </summary>
    /// <returns>True if successful refresh, false if invalid.</returns>
    public abstract bool Refresh();

    /// <summary>
    /// Manually sets the axis scale for this graph.
    /// </summary>
    public Vector2? ManualAxisScale;
    /// <summary>
    /// Every vertex of an AreaGraph is multiplied by this value, so leaving it at zero collapses
    /// the mesh to a single point.
    /// </summary>
    public Vector3 Scale { get; set; }
    public bool Valid { get; set; }
    /// <summary>
    /// The list order sets the stacking and material order. Datasets finds the same series by name,
    /// and hidden holds references to them.
    /// </summary>
    protected List<Dataseries> datasets = new List<Dataseries>();
    protected HashSet<Dataseries> hidden = new HashSet<Dataseries>();
    public Dictionary<string, Dataseries> Datasets = new Dictionary<string, Dataseries>();

    public virtual void Clear()
    {
        // Only the ordered list is emptied. Datasets and hidden keep their entries.
        datasets.Clear();
    }

    public virtual Dataseries AddDataset(string name, Color colour)
    {
        Dataseries newDataset = new Dataseries();
        newDataset.Name = name;
        newDataset.Colour = colour;

        datasets.Add(newDataset);

        // This is copied now, so later changes to the graph's scale do not reach series that
        // already exist.
        newDataset.ManualAxisScale = ManualAxisScale;

        // Adding the same name again replaces the entry in the map, but the list keeps both
        // series.
        Datasets[name] = newDataset;

        return newDataset;
    }

    public virtual void UpdateDatasets(float[] scale, Dictionary<string, float[]> data)
    {
        
        foreach (KeyValuePair<string, float[]> dataset in data)
        {
            // Stops at the first unknown name. Earlier series are already updated, Refresh is
            // skipped and Valid keeps its old value.
            if (!Datasets.ContainsKey(dataset.Key))
            {
                Debug.LogError("Unable to find dataset for name '" + dataset.Key + "'");
                return;
            }
            Dataseries target = Datasets[dataset.Key];
            // All the series share the same scale array instance.
            target.XData = scale;
            target.YData = dataset.Value;
        }
        Valid = Refresh();
    }

    /// <summary>
    /// Hides/unhides the graph for the given named dataset. 
    /// (hiding means it takes up no visible or simulated layout space)
    /// Refreshes the graph.
    /// </summary>
    public virtual void SetDatasetHidden(string name, bool hide)
    {
        if (Datasets.ContainsKey(name))
        {
            Dataseries dataset = Datasets[name];
            if (hide)
            {
                hidden.Add(dataset);
            }
            else
            {
                hidden.Remove(dataset);
            }
        }
        else
        {
            Debug.LogError("Unable to find dataset for name '" + name + "'");
            return;
        }
        // Refresh runs only when the name was found.
        Valid = Refresh();
    }
}
