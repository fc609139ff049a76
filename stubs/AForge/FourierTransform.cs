// Stand-in for AForge.Math.Complex and AForge.Math.FourierTransform (AForge.NET): a complex
// number and an in-place radix-2 fast Fourier transform.
namespace AForge.Math
{
    public struct Complex
    {
        public double Re;
        public double Im;

        public Complex(double re, double im)
        {
            Re = re;
            Im = im;
        }

        public double Magnitude { get { return System.Math.Sqrt(Re * Re + Im * Im); } }
    }

    public static class FourierTransform
    {
        public enum Direction { Forward = 1, Backward = -1 }

        /// <summary>
        /// In place; the length must be a power of two. Forward: X[k] = 1/n * sum x[j] e^(-2 pi i jk/n);
        /// Backward: x[j] = sum X[k] e^(+2 pi i jk/n), so a round trip gives the data back. Forward
        /// divides by n because Analysis_Manager reads the magnitudes as amplitudes in the samples'
        /// unit: it rounds the largest to a graph scale of a few units (two decimals below 8),
        /// which an unscaled sum, growing with the sample count, would not fit.
        /// </summary>
        public static void FFT(Complex[] data, Direction direction)
        {
            int n = data.Length;
            // Bit-reversal permutation.
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                    j ^= bit;
                j ^= bit;
                if (i < j)
                {
                    Complex t = data[i];
                    data[i] = data[j];
                    data[j] = t;
                }
            }
            // Butterflies over blocks of 2, 4, ... n.
            for (int size = 2; size <= n; size <<= 1)
            {
                double step = -(int)direction * 2 * System.Math.PI / size;
                for (int start = 0; start < n; start += size)
                {
                    for (int k = 0; k < size / 2; k++)
                    {
                        double c = System.Math.Cos(step * k), s = System.Math.Sin(step * k);
                        Complex a = data[start + k], b = data[start + k + size / 2];
                        double re = b.Re * c - b.Im * s, im = b.Re * s + b.Im * c;
                        data[start + k] = new Complex(a.Re + re, a.Im + im);
                        data[start + k + size / 2] = new Complex(a.Re - re, a.Im - im);
                    }
                }
            }
            if (direction == Direction.Forward)
                for (int i = 0; i < n; i++)
                    data[i] = new Complex(data[i].Re / n, data[i].Im / n);
        }
    }
}
