using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vectrosity;

/// <summary>
/// A graph of one or more datasets overlaid using lines.
/// </summary>
public class LineGraph : Graph
{
	/// <summary>
	/// Material for series plotted on this graph.
	/// </summary>
	public Material lineMaterial;

	/// <summary>
	/// Prefab for lines in this graph.
	/// </summary>
	public LineRenderer linePrefab;

	/// <summary>
	/// Width of lines in this graph (in world units).
	/// </summary>
	[Range(1, 5)] public float lineWidth;

	/// <summary>
	/// Style of lines plotted on this graph.
	/// </summary>
	public LineType lineType;

	/// <summary>
	/// Range of the Y values across all plotted datasets.
	/// </summary>
	public Dataseries.DataRange yRange;

	/// <summary>
	/// The number of datapoints to use when drawing this line.
	/// </summary>
	[Tooltip("The number of datapoints to use when drawing this line.")]
	public int datapoints = 64;

	/// <summary>
	/// Visual instances of datasets that are attached to this graph
	/// </summary>
	private Dictionary<Dataseries, GraphLine> lines = new Dictionary<Dataseries, GraphLine>();

	void OnDestroy() { }

	/// <summary>
	/// Every dataset the base returns gets its own GraphLine, keyed by that Dataseries. Adding the
	/// same Dataseries again replaces its stored line.
	/// </summary>
	public override Dataseries AddDataset(string name, Color color)
	{
		var dataset = base.AddDataset(name, color);

		var line = lines.FirstOrDefault(x => x.Key.Name == name && x.Key.Colour == color);

		lines[dataset] = new GraphLine(this, name, dataset);

		return dataset;
	}

	/// <summary>
	/// A yRange set by the caller is used for this one refresh only. When none is set, the range is
	/// built from the visible datasets. Returns true if any active line drew real data.
	/// </summary>
	public override bool Refresh()
	{
		bool updated = false;
		if (yRange == null)
		{
			yRange = new Dataseries.DataRange();

			foreach (KeyValuePair<Dataseries, GraphLine> pair in lines)
			{
				// Visibility from the hidden set is only applied here, so a refresh with a preset
				// yRange keeps each line's previous visibility.
				pair.Value.Active = !hidden.Contains(pair.Key);

				if (pair.Value.Active) yRange.Include(pair.Value.Dataset.YRange);
			}
		}

		foreach (KeyValuePair<Dataseries, GraphLine> pair in lines)
		{
			if (pair.Value.Active) updated |= pair.Value.Redraw(yRange, datapoints);
		}

		// Clearing makes the next refresh recompute the range unless a caller sets one again.
		yRange = null;

		return updated;
	}

	/// <summary>
	/// Backing view of a <c>Dataseries</c>, to be plotted on a parent <c>LineGraph</c>.
	/// </summary>
	public class GraphLine
	{
		public LineGraph Graph
		{
			get;
			set;
		}

		public Dataseries Dataset
		{
			get;
			set;
		}

		public VectorLine Line
		{
			get;
			set;
		}

		/// <summary>
		/// Whether or not this line is visible on the graph.
		/// </summary>
		public bool Active
		{
			get
			{
				return Line.active;
			}
			set
			{
				Line.active = value;
			}
		}

		public GraphLine(LineGraph graph, string name, Dataseries dataset)
		{
			Graph = graph;
			// Width scales with screen width: lineWidth 2 on an 800 px wide screen gives 2 * 800 *
			// 0.5 = 800.
			Line = new VectorLine(name + "_Line", new List<Vector3>() { Vector3.zero, Vector3.zero },
								  graph.lineWidth * Screen.width * 0.5f, LineType.Continuous, Joins.Fill)
			{
				color = dataset.Colour,
				material = graph.lineMaterial,
				layer = graph.gameObject.layer,
				active = true
			};

			UpdateParent();

			Dataset = dataset;
		}

		/// <summary>
		/// Make sure this line is attached to the parent graph.
		/// </summary>
		private void UpdateParent()
		{
			if (Line != null)
			{
				Line.rectTransform.SetParent(Graph.transform);
				Line.rectTransform.localPosition = Vector3.zero;
				Line.rectTransform.localScale = Vector3.one;
			}
		}

		/// <summary>
		/// Redraw the line using the latest data from the underlying dataset.
		/// </summary>
		/// <param name="yRange">The Y value range to use for scaling the visual.</param>
		/// <param name="datapoints">The number of datapoints to include in the line.</param>
		/// <returns>True if the line was plotted successfully.</returns>
		public bool Redraw(Dataseries.DataRange yRange, int datapoints)
		{
			// Needs at least two Y values; with one, the divisor below would be zero.
			if (Line != null && Dataset.YData != null && Dataset.YData.Length >= 2)
			{
				Vector3[] points = new Vector3[Dataset.XData.Length];

				// X is spread evenly by index, not taken from XData: 5 samples give 0, 0.25, 0.5,
				// 0.75, 1.
				float unitTime = 1.0f / (Dataset.XData.Length - 1);
				for (int x = 0; x < Dataset.YData.Length; x++)
				{
					// Y is normalised by the shared range: a value of 30 with a range of 60 plots
					// at 0.5.
					points[x] = new Vector3(unitTime * x, Dataset.YData[x] / yRange.Range);
				}

				Vector3[] values = SmoothLine(points, datapoints);
				for (int x = 0; x < values.Length; x++)
				{
					// Scaling happens after smoothing so the spline works in 0..1 space.
					values[x] = Vector3.Scale(values[x], Graph.Scale);
				}

				Line.active = true;
				Line.points3 = values.ToList();
				Line.Draw3D();

				UpdateParent();

				return true;
			}

			// Without enough data the line collapses to a zero-length segment at the origin, so no
			// stale points stay visible.
			Line.points3 = new List<Vector3>() { Vector3.zero, Vector3.zero };
			Line.Draw3D();

			UpdateParent();

			return false;
		}

		/// <summary>
		/// Smooth a polyline into a given number of points using a cubic spline.
		/// </summary>
		/// <param name="points">Input points for the polyline.</param>
		/// <param name="datapoints">Number of points in the spline.</param>
		/// <returns>The smoothed polyline.</returns>
		public static Vector3[] SmoothLine(Vector3[] points, int datapoints)
		{
			var xvalues = new float[points.Length];
			var yvalues = new float[points.Length];

			//Populate value list
			int valueIdx = 0;
			foreach (var value in points)
			{
				xvalues[valueIdx] = value.x;
				yvalues[valueIdx++] = value.y;
			}

			//Interpolate
			GraphSpline.CubicSpline.FitGeometric(xvalues, yvalues, datapoints, out xvalues, out yvalues);

			Vector3[] result = new Vector3[datapoints];
			// result is default-initialised, so maxX starts at 0.
			float maxX = result[0].x;

			for (int i = 0; i < result.Length; ++i)
			{
				//Range check
				result[i].x = maxX = Mathf.Max(xvalues[i], maxX);
				// Overshoot between points is clamped so the line stays inside the 0..1 box.
				result[i].y = Mathf.Clamp01(yvalues[i]);
			}

			return result;
		}
	}
}
