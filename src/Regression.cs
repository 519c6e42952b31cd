namespace MELVANIA
{
    using System;

    /// <summary>
    /// Least-squares polynomial fit of a fan curve: pressure as a polynomial of the airflow, of
    /// the degree (1 to 9) with the lowest standard error. The fit is done on the airflow scaled
    /// by the largest airflow of the curve.
    /// </summary>
    public class Regression
    {
        /// <summary>
        /// Lowest airflow of the curve in use; SJ_FANFIT holds the pressure below it
        /// </summary>
        public static double XIntercept;

        /// <summary>
        /// Highest airflow of the curve in use; SJ_FANFIT holds the pressure above it
        /// </summary>
        public static double YIntercept;

        private readonly double[] coefficients;
        private readonly double scale;

        /// <summary>
        /// Fits the fan's points and stores the coefficients, degree and count in the fan
        /// </summary>
        internal Regression(Fan fan)
        {
            int count = fan.DataCount;
            scale = 0.0;
            for (int i = 0; i < count; i++)
            {
                scale = Math.Max(scale, Math.Abs(fan.AirFlowData[i]));
            }
            if (scale == 0.0)
            {
                scale = 1.0;
            }
            double bestError = double.MaxValue;
            int maxDegree = Math.Max(1, Math.Min(9, count - 2));
            for (int degree = 1; degree <= maxDegree && degree < count; degree++)
            {
                double[] fit = Fit(fan.AirFlowData, fan.PressureData, count, degree);
                double sum = 0.0;
                for (int i = 0; i < count; i++)
                {
                    double residual = fan.PressureData[i] - Evaluate(fit, fan.AirFlowData[i] / scale);
                    sum += residual * residual;
                }
                double error = (count > degree + 1) ? Math.Sqrt(sum / (count - degree - 1)) : 0.0;
                if (error < bestError)
                {
                    bestError = error;
                    coefficients = fit;
                }
            }
            fan.LeastSquareDegree = coefficients.Length - 1;
            fan.CoeffCount = coefficients.Length;
            Array.Copy(coefficients, fan.LeastSquareCoeff, coefficients.Length);
            fan.CurveFittingDone = 1;
        }

        /// <summary>
        /// Fitted pressure at airflow q
        /// </summary>
        public double RegVal(double q)
        {
            return Evaluate(coefficients, q / scale);
        }

        private static double Evaluate(double[] c, double u)
        {
            double value = 0.0;
            for (int k = c.Length - 1; k >= 0; k--)
            {
                value = value * u + c[k];
            }
            return value;
        }

        /// <summary>
        /// Solves the normal equations by Gaussian elimination with partial pivoting
        /// </summary>
        private double[] Fit(double[] x, double[] y, int count, int degree)
        {
            int n = degree + 1;
            double[,] a = new double[n, n + 1];
            for (int i = 0; i < count; i++)
            {
                double u = x[i] / scale;
                for (int r = 0; r < n; r++)
                {
                    for (int c = 0; c < n; c++)
                    {
                        a[r, c] += Math.Pow(u, r + c);
                    }
                    a[r, n] += y[i] * Math.Pow(u, r);
                }
            }
            for (int p = 0; p < n; p++)
            {
                int pivot = p;
                for (int r = p + 1; r < n; r++)
                {
                    if (Math.Abs(a[r, p]) > Math.Abs(a[pivot, p]))
                    {
                        pivot = r;
                    }
                }
                for (int c = 0; c <= n; c++)
                {
                    double t = a[p, c];
                    a[p, c] = a[pivot, c];
                    a[pivot, c] = t;
                }
                for (int r = 0; r < n; r++)
                {
                    if (r != p && a[p, p] != 0.0)
                    {
                        double f = a[r, p] / a[p, p];
                        for (int c = p; c <= n; c++)
                        {
                            a[r, c] -= f * a[p, c];
                        }
                    }
                }
            }
            double[] result = new double[n];
            for (int r = 0; r < n; r++)
            {
                result[r] = (a[r, r] != 0.0) ? a[r, n] / a[r, r] : 0.0;
            }
            return result;
        }
    }
}
