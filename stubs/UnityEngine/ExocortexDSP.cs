// Stand-in for the Exocortex DSP library (Exocortex.DSP.Transforms.RFFT): a real FFT of real data, in place.
// Packing, as EngineSynth reads it: data[0] the DC term, data[k] the real part of harmonic k for k = 1..n/2
// (data[n/2] the Nyquist term when n is even), data[n-k] the imaginary part of harmonic k for 0 < k < n/2.
// Forward is unscaled (X[k] = sum x[j] e^(-2 pi i jk/n)); Inverse divides by n, so Inverse(Forward(x)) == x.
using System;

namespace Exocortex.DSP
{
	public enum FourierDirection
	{
		Forward = 1,
		Inverse = -1
	}

	public static class Transforms
	{
		public static void RFFT(float[] data, int length, FourierDirection direction)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			if (length < 1 || length > data.Length)
				throw new ArgumentOutOfRangeException("length");
			int n = length;
			double[] re = new double[n];
			double[] im = new double[n];

			if (direction == FourierDirection.Forward)
			{
				for (int j = 0; j < n; ++j)
					re[j] = data[j];
				Complex(re, im, false);
				data[0] = (float)re[0];
				for (int k = 1; 2 * k < n; ++k)
				{
					data[k] = (float)re[k];
					data[n - k] = (float)im[k];
				}
				if (n % 2 == 0)
					data[n / 2] = (float)re[n / 2];
			}
			else
			{
				re[0] = data[0];
				for (int k = 1; 2 * k < n; ++k)
				{
					re[k] = data[k];
					im[k] = data[n - k];
					re[n - k] = data[k];
					im[n - k] = -data[n - k];
				}
				if (n % 2 == 0)
					re[n / 2] = data[n / 2];
				Complex(re, im, true);
				for (int j = 0; j < n; ++j)
					data[j] = (float)(re[j] / n);
			}
		}

		// Unscaled complex DFT in place; inverse uses the positive exponent.
		static void Complex(double[] re, double[] im, bool inverse)
		{
			int n = re.Length;
			double sign = inverse ? 1.0 : -1.0;
			if ((n & (n - 1)) != 0)
			{
				Direct(re, im, sign);
				return;
			}

			// Bit-reversed order, then butterflies of doubling size.
			for (int i = 1, j = 0; i < n; ++i)
			{
				int bit = n >> 1;
				for (; (j & bit) != 0; bit >>= 1)
					j ^= bit;
				j ^= bit;
				if (i < j)
				{
					double t = re[i]; re[i] = re[j]; re[j] = t;
					t = im[i]; im[i] = im[j]; im[j] = t;
				}
			}
			for (int size = 2; size <= n; size <<= 1)
			{
				int half = size >> 1;
				double step = sign * 2.0 * Math.PI / size;
				for (int k = 0; k < half; ++k)
				{
					double wr = Math.Cos(step * k);
					double wi = Math.Sin(step * k);
					for (int s = k; s < n; s += size)
					{
						int o = s + half;
						double xr = re[o] * wr - im[o] * wi;
						double xi = re[o] * wi + im[o] * wr;
						re[o] = re[s] - xr;
						im[o] = im[s] - xi;
						re[s] += xr;
						im[s] += xi;
					}
				}
			}
		}

		// Lengths that are not a power of two: the sum itself.
		static void Direct(double[] re, double[] im, double sign)
		{
			int n = re.Length;
			double[] r = new double[n];
			double[] m = new double[n];
			for (int k = 0; k < n; ++k)
			{
				double sr = 0, si = 0;
				for (int j = 0; j < n; ++j)
				{
					double a = sign * 2.0 * Math.PI * ((long)j * k % n) / n;
					double c = Math.Cos(a), s = Math.Sin(a);
					sr += re[j] * c - im[j] * s;
					si += re[j] * s + im[j] * c;
				}
				r[k] = sr;
				m[k] = si;
			}
			Array.Copy(r, re, n);
			Array.Copy(m, im, n);
		}
	}
}
