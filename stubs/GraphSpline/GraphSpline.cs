// Stand-in for GraphSpline (the cubic-spline smoother the game's graphs use): GraphSpline.CubicSpline.FitGeometric.
using System;
using System.Collections.Generic;

public class GraphSpline
{
    public class CubicSpline
    {
        /// <summary>
        /// Fits natural cubic splines x(s) and y(s) through the points (x[i], y[i]), where s is the
        /// distance travelled along the straight segments between them, and samples nOutput points
        /// evenly spaced in s from the first point to the last. A point equal to the one before it
        /// is skipped; a single distinct point is repeated nOutput times.
        /// </summary>
        public static void FitGeometric(float[] x, float[] y, int nOutput, out float[] xs, out float[] ys)
        {
            if (x == null) throw new ArgumentNullException(nameof(x));
            if (y == null) throw new ArgumentNullException(nameof(y));
            if (x.Length != y.Length) throw new ArgumentException("x and y must have the same length.");
            if (nOutput < 0) throw new ArgumentOutOfRangeException(nameof(nOutput));
            xs = new float[nOutput];
            ys = new float[nOutput];
            if (nOutput == 0 || x.Length == 0) return;

            // Chord-length parameter, dropping zero-length steps so it strictly increases.
            var s = new List<double> { 0.0 };
            var px = new List<double> { x[0] };
            var py = new List<double> { y[0] };
            for (int i = 1; i < x.Length; i++)
            {
                double dx = x[i] - px[px.Count - 1], dy = y[i] - py[py.Count - 1];
                double d = Math.Sqrt(dx * dx + dy * dy);
                if (d <= 0.0) continue;
                s.Add(s[s.Count - 1] + d);
                px.Add(x[i]);
                py.Add(y[i]);
            }

            int n = s.Count;
            if (n == 1)
            {
                for (int k = 0; k < nOutput; k++) { xs[k] = (float)px[0]; ys[k] = (float)py[0]; }
                return;
            }

            double[] t = s.ToArray();
            double[] mx = SecondDerivatives(t, px.ToArray());
            double[] my = SecondDerivatives(t, py.ToArray());
            double total = t[n - 1];
            int seg = 0;
            for (int k = 0; k < nOutput; k++)
            {
                double u = nOutput == 1 ? 0.0 : total * k / (nOutput - 1);
                while (seg < n - 2 && u > t[seg + 1]) seg++;
                xs[k] = (float)Evaluate(t, px, mx, seg, u);
                ys[k] = (float)Evaluate(t, py, my, seg, u);
            }
        }

        // Natural spline: second derivative zero at both ends; the inner ones solve a tridiagonal system.
        static double[] SecondDerivatives(double[] t, double[] v)
        {
            int n = t.Length;
            var m = new double[n];
            if (n < 3) return m;
            int inner = n - 2;
            var diag = new double[inner];
            var upper = new double[inner];
            var rhs = new double[inner];
            for (int i = 1; i <= inner; i++)
            {
                double h0 = t[i] - t[i - 1], h1 = t[i + 1] - t[i];
                diag[i - 1] = 2.0 * (h0 + h1);
                upper[i - 1] = h1;
                rhs[i - 1] = 6.0 * ((v[i + 1] - v[i]) / h1 - (v[i] - v[i - 1]) / h0);
            }
            // Thomas algorithm; the lower diagonal entry of row r is h of the segment before it.
            for (int r = 1; r < inner; r++)
            {
                double lower = t[r + 1] - t[r];
                double f = lower / diag[r - 1];
                diag[r] -= f * upper[r - 1];
                rhs[r] -= f * rhs[r - 1];
            }
            m[inner] = rhs[inner - 1] / diag[inner - 1];
            for (int r = inner - 2; r >= 0; r--)
                m[r + 1] = (rhs[r] - upper[r] * m[r + 2]) / diag[r];
            return m;
        }

        static double Evaluate(double[] t, List<double> v, double[] m, int i, double u)
        {
            double h = t[i + 1] - t[i];
            double a = t[i + 1] - u, b = u - t[i];
            return m[i] * a * a * a / (6.0 * h) + m[i + 1] * b * b * b / (6.0 * h)
                 + (v[i] / h - m[i] * h / 6.0) * a + (v[i + 1] / h - m[i + 1] * h / 6.0) * b;
        }
    }
}
