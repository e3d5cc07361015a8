/*
 * Pairs a UI toggle and a tooltip with the graph and data series stored through SetData.
 */
using UnityEngine;

public class GraphToggle : MonoBehaviour
{
    public UIToggle toggle;
    public TooltipObject tooltip;

    private Graph Graph { get; set; }
    private Dataseries Dataseries { get; set; }
    public GraphRenderer Renderer { get; set; }

    public void SetData(Graph graph, Dataseries data)
    {
        Graph = graph;
        Dataseries = data;
    }
}
