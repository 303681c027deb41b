/*
 * Gradient noise in one, two and three dimensions. Init fills a permutation table and random unit
 * gradients from SeededRandom, shuffles the permutation, and copies the first entries past index
 * 256 so summed indices never need wrapping. Each NoiseND call uses Setup to split every
 * coordinate into two lattice indices and the offsets from them. It hashes the cell corners
 * through the permutation, takes the dot product of each corner's gradient with its offset, and
 * blends the results with SCurve-weighted Lerp. The parameterless constructor uses seed 0.
 */
using B;
using b;

namespace SkiJumping
{
	public class PerlinNoise
	{
		private const int TableSize = 256;

		/// <summary>
		/// Masks an integer to the range 0..255 for lattice indices.
		/// </summary>
		private const int TableMask = 255;

		/// <summary>
		/// Added before truncation so that (int) acts as floor for any input above -4096. Example:
		/// -0.25 becomes 4095.75, so b0 = 4095 &amp; 255 = 255 and r0 = 0.75.
		/// </summary>
		private const int Offset = 4096;

		/// <summary>
		/// Sized 256 + 258 = 514, so that index sums such as permutation[i + by1], at most 255 +
		/// 255, stay in range.
		/// </summary>
		private float[] gradients1D = new float[TableSize * 2 + 2];

		private float[,] gradients2D = new float[TableSize * 2 + 2, 2];

		private float[,] gradients3D = new float[TableSize * 2 + 2, 3];

		private int[] permutation = new int[TableSize * 2 + 2];

		public PerlinNoise()
		{
			Init(0);
		}

		public PerlinNoise(int seed)
		{
			Init(seed);
		}

		public float Noise1D(float x)
		{
			// In 1D the gradient is a scalar, so each corner contributes gradient times offset.
			Setup(x, out var bx0, out var bx1, out var rx0, out var rx1);
			float sx = SCurve(rx0);
			float u = rx0 * gradients1D[permutation[bx0]];
			float v = rx1 * gradients1D[permutation[bx1]];
			return Lerp(sx, u, v);
		}

		public float Noise2D(float x, float y)
		{
			Setup(x, out var bx0, out var bx1, out var rx0, out var rx1);
			Setup(y, out var by0, out var by1, out var ry0, out var ry1);
			// Corners are hashed in two steps. The x lattice index selects a permutation entry,
			// and the y index is added to that entry and looked up again.
			int i = permutation[bx0];
			int j = permutation[bx1];
			int b00 = permutation[i + by0];
			int b10 = permutation[j + by0];
			int b01 = permutation[i + by1];
			int b11 = permutation[j + by1];
			float sx = SCurve(rx0);
			float sy = SCurve(ry0);
			float u = Dot2(rx0, ry0, gradients2D[b00, 0], gradients2D[b00, 1]);
			float v = Dot2(rx1, ry0, gradients2D[b10, 0], gradients2D[b10, 1]);
			float low = Lerp(sx, u, v);
			u = Dot2(rx0, ry1, gradients2D[b01, 0], gradients2D[b01, 1]);
			v = Dot2(rx1, ry1, gradients2D[b11, 0], gradients2D[b11, 1]);
			float high = Lerp(sx, u, v);
			return Lerp(sy, low, high);
		}

		public float Noise3D(float x, float y, float z)
		{
			Setup(x, out var bx0, out var bx1, out var rx0, out var rx1);
			Setup(y, out var by0, out var by1, out var ry0, out var ry1);
			Setup(z, out var bz0, out var bz1, out var rz0, out var rz1);
			int i = permutation[bx0];
			int j = permutation[bx1];
			int b00 = permutation[i + by0];
			int b10 = permutation[j + by0];
			int b01 = permutation[i + by1];
			int b11 = permutation[j + by1];
			float sx = SCurve(rx0);
			float sy = SCurve(ry0);
			float sz = SCurve(rz0);
			// The z index is added to the 2D corner hash to select a 3D gradient, giving eight
			// corners that are blended along x, then y, then z.
			float u = Dot3(rx0, ry0, rz0, gradients3D[b00 + bz0, 0], gradients3D[b00 + bz0, 1], gradients3D[b00 + bz0, 2]);
			float v = Dot3(rx1, ry0, rz0, gradients3D[b10 + bz0, 0], gradients3D[b10 + bz0, 1], gradients3D[b10 + bz0, 2]);
			float low = Lerp(sx, u, v);
			u = Dot3(rx0, ry1, rz0, gradients3D[b01 + bz0, 0], gradients3D[b01 + bz0, 1], gradients3D[b01 + bz0, 2]);
			v = Dot3(rx1, ry1, rz0, gradients3D[b11 + bz0, 0], gradients3D[b11 + bz0, 1], gradients3D[b11 + bz0, 2]);
			float high = Lerp(sx, u, v);
			float front = Lerp(sy, low, high);
			u = Dot3(rx0, ry0, rz1, gradients3D[b00 + bz1, 0], gradients3D[b00 + bz1, 1], gradients3D[b00 + bz1, 2]);
			v = Dot3(rx1, ry0, rz1, gradients3D[b10 + bz1, 0], gradients3D[b10 + bz1, 1], gradients3D[b10 + bz1, 2]);
			low = Lerp(sx, u, v);
			u = Dot3(rx0, ry1, rz1, gradients3D[b01 + bz1, 0], gradients3D[b01 + bz1, 1], gradients3D[b01 + bz1, 2]);
			v = Dot3(rx1, ry1, rz1, gradients3D[b11 + bz1, 0], gradients3D[b11 + bz1, 1], gradients3D[b11 + bz1, 2]);
			high = Lerp(sx, u, v);
			float back = Lerp(sy, low, high);
			return Lerp(sz, front, back);
		}

		private float Dot2(float rx, float ry, float gx, float gy)
		{
			return rx * gx + ry * gy;
		}

		private float Dot3(float rx, float ry, float rz, float gx, float gy, float gz)
		{
			return rx * gx + ry * gy + rz * gz;
		}

		private void Init(int seed)
		{
			SeededRandom random = new SeededRandom(seed);
			int index = 0;
			while (index < TableSize)
			{
				permutation[index] = index;
				// If NextInt(512) yields 0 to 511, each component lies in [-1, 1) in steps of
				// 1/256.
				gradients1D[index] = (random.NextInt(512) - TableSize) / 256f;
				for (int k = 0; k < 2; k++)
				{
					gradients2D[index, k] = (random.NextInt(512) - TableSize) / 256f;
				}
				// 2D and 3D gradients are scaled to unit length, while the 1D gradient keeps its
				// raw value.
				Normalize2(ref gradients2D[index, 0], ref gradients2D[index, 1]);
				for (int k = 0; k < 3; k++)
				{
					gradients3D[index, k] = (random.NextInt(512) - TableSize) / 256f;
				}
				Normalize3(ref gradients3D[index, 0], ref gradients3D[index, 1], ref gradients3D[index, 2]);
				index++;
			}
			// Walks slots 255 down to 1, swapping each with a random slot among all 256. Slot 0 is
			// only moved by those swaps.
			while (--index != 0)
			{
				int swap = permutation[index];
				int other;
				permutation[index] = permutation[other = random.NextInt(TableSize)];
				permutation[other] = swap;
			}
			// Copies entries 0..257 into 256..513; the last two copies read slots that this loop
			// has already filled.
			for (index = 0; index < 258; index++)
			{
				permutation[TableSize + index] = permutation[index];
				gradients1D[TableSize + index] = gradients1D[index];
				for (int k = 0; k < 2; k++)
				{
					gradients2D[TableSize + index, k] = gradients2D[index, k];
				}
				for (int k = 0; k < 3; k++)
				{
					gradients3D[TableSize + index, k] = gradients3D[index, k];
				}
			}
		}

		private float Lerp(float t, float from, float to)
		{
			return from + t * (to - from);
		}

		private void Normalize2(ref float x, ref float y)
		{
			float length = MathHelper.Sqrt(x * x + y * y);
			x = x / length;
			y = y / length;
		}

		private void Normalize3(ref float x, ref float y, ref float z)
		{
			float length = MathHelper.Sqrt(x * x + y * y + z * z);
			x = x / length;
			y = y / length;
			z = z / length;
		}

		private float SCurve(float t)
		{
			// Smoothstep 3t^2 - 2t^3, whose slope is zero at t = 0 and t = 1. Example: t = 0.25
			// gives 0.0625 * 2.5 = 0.15625.
			return t * t * (3f - 2f * t);
		}

		private void Setup(float value, out int b0, out int b1, out float r0, out float r1)
		{
			float shifted = value + Offset;
			b0 = (int)shifted & TableMask;
			// The right-hand index wraps from 255 to 0.
			b1 = (b0 + 1) & TableMask;
			// r0 is the fraction in [0, 1) past the left lattice point, and r1 is the offset from
			// the right one, always negative.
			r0 = shifted - (float)(int)shifted;
			r1 = r0 - 1f;
		}
	}
}
