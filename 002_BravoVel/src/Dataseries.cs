/*
 * Holds one named, coloured data series and its x and y values. The y range is recomputed whenever
 * YData is assigned, and DataRange keeps a running minimum and maximum.
 */
using System.Linq;
using UnityEngine;

public class Dataseries
{
    public string Name { get; set; }
    public Color Colour { get; set; }
    public float[] XData { get; set; }
    private float[] yData;
    public Vector2? ManualAxisScale;
    public float[] YData
    {
        get
        {
            return yData;
        }
        set
        {
            yData = value;
            // A manual axis scale, when set, overrides the data: its x becomes the minimum and its
            // y the maximum.
            if (ManualAxisScale != null)
            {
                YRange = new DataRange(ManualAxisScale.Value.x, ManualAxisScale.Value.y);
            }
            else
            {
                YRange = new DataRange(yData);
            }
        }
    }
    public DataRange YRange { get; set; }

    public Dataseries() 
    {
        YRange = new DataRange();
    }

    /// <summary>
    /// Resamples the series along a cubic spline fitted through the current points. It then keeps x
    /// non-decreasing within 0..1 by clamping each value between the previous one and 1, and clamps
    /// y to 0..1. XData must hold at least as many values as YData.
    /// </summary>
    public void Smooth(int datapoints)
    {
        float[] x = new float[YData.Length];
        float[] y = new float[YData.Length];

        for (int i = 0; i < YData.Length; i++)
        {
            x[i] = XData[i];
            y[i] = YData[i];
        }

        GraphSpline.CubicSpline.FitGeometric(x, y, datapoints, out float[] X, out float[] Y);

        float[] ys = new float[Y.Length];
        float[] xs = new float[X.Length];

        float prevX = 0;
        for (int i = 0; i < Y.Length; i++)
        {
            xs[i] = Mathf.Clamp(X[i], prevX, 1);
            ys[i] = Mathf.Clamp01(Y[i]);
            prevX = xs[i];
        }

        XData = xs;
        // Assigning through the YData setter refreshes YRange for the new values.
        YData = ys;
    }

    public class DataRange
    {
        public float minimum;
        public float maximum;

        public float Range
        {
            get
            {
                return maximum - minimum;
            }
        }

        /// <summary>
        /// Starting at the infinities lets the first Include set both ends.
        /// </summary>
        public DataRange()
        {
            minimum = float.PositiveInfinity;
            maximum = float.NegativeInfinity;
        }

        public DataRange(float min, float max)
        {
            minimum = min;
            maximum = max;
        }

        /// <summary>
        /// The fields start at zero in this constructor, so the range always reaches zero: {2, 5}
        /// gives 0 to 5.
        /// </summary>
        public DataRange(float[] data)
        {
            foreach (float datapoint in data)
            {
                Include(datapoint);
            }
        }

        public void Include(float value)
        {
            minimum = Mathf.Min(minimum, value);
            maximum = Mathf.Max(maximum, value);
        }

        public void Include(DataRange range)
        {
            minimum = Mathf.Min(minimum, range.minimum);
            maximum = Mathf.Max(maximum, range.maximum);
        }
    }
}
