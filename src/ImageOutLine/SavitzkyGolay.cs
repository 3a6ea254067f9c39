/*
 * Builds quadratic Savitzky-Golay weights for a window of 2m+1 points and applies them as a moving
 * weighted average. Smoothes calls Smooth once for each full window and copies the points near
 * either end unchanged.
 */
using System;
using System.Collections.Generic;

namespace MELROLOR.ImageOutLine
{
    public class SavitzkyGolay
    {
        public double[] Coefficient { get; private set; }

        public SavitzkyGolay(int m = 2)
        {
            SetCoefficient(m);
        }

        public void SetCoefficient(int m)
        {
            List<double> coefficients = new List<double>();
            int windowSize = m * 2 + 1;
            double windowSquared = Math.Pow(windowSize, 2);
            // For m = 2: window 5, squared 25, factor 15/21 and offset 2 give the weights -3/35,
            // 12/35, 17/35, 12/35 and -3/35, which sum to 1.
            double factor = 15d / (windowSquared - 4d);
            double offset = (windowSquared - 1d) / 12d;
            for (int i = -m; i <= m; i++)
            {
                coefficients.Add((1d + factor * (offset - Math.Pow(i, 2))) / windowSize);
            }
            Coefficient = coefficients.ToArray();
        }

        public double Smooth(List<double> list)
        {
            // The list needs at least Coefficient.Length values, and only that many are read,
            // starting at index 0.
            double sum = 0d;
            for (int i = 0; i < Coefficient.Length; i++)
            {
                sum += Coefficient[i] * list[i];
            }
            return sum;
        }

        public double[] Smoothes(double[] curve)
        {
            int length = curve.Length;
            double[] result = new double[length];
            int half = Coefficient.Length / 2;
            // The first and last half points have no full window and are copied as they are, and a
            // curve shorter than half makes this copy throw.
            Array.Copy(curve, result, half);
            for (int i = half; i < length - half; i++)
            {
                List<double> window = new List<double>();
                for (int j = i - half; j <= i + half; j++)
                {
                    window.Add(curve[j]);
                }
                result[i] = Smooth(window);
            }
            Array.Copy(curve, length - half, result, length - half, half);
            return result;
        }
    }
}
