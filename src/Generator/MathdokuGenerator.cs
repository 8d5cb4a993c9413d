using SudokuGenerator.Logic;
using System;
using System.Collections.Generic;

namespace SudokuGenerator.Generator
{
	/// <summary>
	/// Covers a solution grid with the cages of a Killer Sudoku or Mathdoku puzzle. The cages carry
	/// every clue, so the puzzle keeps no digit.
	/// </summary>
	class MathdokuGenerator
	{
		const int MAX_TRIES = 20;
		const int MAX_COMBOS = 120;

		private BoardModel mGraph;

		public MathdokuGenerator(BoardModel graph)
		{
			mGraph = graph;
		}

		public bool generateMathdokuTypes(int[] puzzle, int[] solution, List<int> solutionMoves, Difficulty difficultyRequired)
		{
			// Larger cages make harder puzzles. Each extra cell multiplies the tuples that makeCages
			// runs through by the order, so the size grows slowly.
			int maxSize = Math.Min(2 + (int)difficultyRequired / 2, mGraph.Order - 1);
			// makeCages sets no limit on a cage's value.
			int maxValue = 0;

			CageGenerator cageGenerator = new CageGenerator(solution);
			for (int tries = 0; tries < MAX_TRIES; tries++)
			{
				if (cageGenerator.makeCages(mGraph, solutionMoves, maxSize, maxValue, false, MAX_COMBOS) > 0)
				{
					return true;
				}
			}
			return false;
		}
	}
}
