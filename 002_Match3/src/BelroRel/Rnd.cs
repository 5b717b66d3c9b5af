/*
 * Wraps one shared System.Random with range and weighted-pick helpers.
 */
using System.Collections.Generic;

namespace BelroRel
{
	public static class Rnd
	{
		public static System.Random random = new System.Random();

		public static double NextDouble()
		{
			return random.NextDouble();
		}

		public static float NextFloat()
		{
			return (float)random.NextDouble();
		}

		public static int Next(int maxValue)
		{
			return random.Next(maxValue);
		}

		public static int Next(int minValue, int maxValue)
		{
			// maxValue is exclusive: Next(3, 6) gives 3, 4 or 5.
			return minValue + random.Next(maxValue - minValue);
		}

		public static float NextFloat(MinMaxFloatValue value)
		{
			return value.min + (value.max - value.min) * NextFloat();
		}

		/// <summary>
		/// Both bounds are inclusive: min 2 and max 4 give 2, 3 or 4.
		/// </summary>
		public static int Next(MinMaxIntValue value)
		{
			return value.min + random.Next(value.max - value.min + 1);
		}

		/// <summary>
		/// Returns only the offset above min, from 0 to max - min.
		/// </summary>
		public static int NextDelta(MinMaxIntValue value)
		{
			return random.Next(value.max - value.min + 1);
		}

		// picks an index with probability proportional to its weight
		public static int NextFromArray(float[] values)
		{
			// Weights 1 and 3 give running totals 1 and 4. A roll below 1 picks index 0, and a
			// roll from 1 up to 4 picks index 1. An empty array returns -1.
			float total = 0f;
			List<float> cumulative = new List<float>();
			foreach (float weight in values) {
				total += weight;
				cumulative.Add(total);
			}
			float roll = NextFloat() * total;
			for (int i = 0; i < cumulative.Count; i++) {
				if (cumulative[i] > roll) {
					return i;
				}
			}
			return -1;
		}
	}
}
