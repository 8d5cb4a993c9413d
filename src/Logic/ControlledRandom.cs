/*
 * Holds one shared seeded Random; Initialize replaces it and records and prints the seed.
 */
using System;

namespace SudokuGenerator.Logic
{
	static class ControlledRandom
	{
		public static Random Random { get; private set; }
		public static int Seed { get; private set; }

		public static void Initialize(int seed)
		{
			Seed = seed;
			Random = new Random(Seed);

			Console.WriteLine("Seed " + Seed);
		}
	}
}
