/*
 * Fills a copy of a puzzle's clues using only naked and hidden singles. After each placed value,
 * the candidate lists for every cell are fetched again from the API. SolveSudoku keeps the working
 * grid, the candidates and the source puzzle in static fields, which the other methods read. The
 * loop goes back to naked singles after every move and stops when neither technique finds one, so
 * any cell it cannot reach stays 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SudokuGenerator.Data;
using SudokuGenerator.API;
using SudokuGenerator.Utils;

namespace SudokuGenerator.Generator
{
	public static class SudokuSolver
	{
		static Dictionary<int, List<int>> allPossibleMoves;
		static int[] puzzle;
		static Data.Sudoku referenceSudoku;

		public static int[] SolveSudoku(Data.Sudoku sudoku)
		{
			// Each call replaces the static state left by the previous call.
			referenceSudoku = sudoku;
			puzzle = new int[referenceSudoku.Puzzle.Length];
			for (int i = 0; i < sudoku.Puzzle.Length; i++)
			{
				puzzle[i] = sudoku.Puzzle[i];
			}

			allPossibleMoves = SudokuGeneratorAPI.GetValidCellValues(sudoku.Puzzle, sudoku);

			while (true)
			{
				if (NakedSingles()) continue;
				if (HiddenSingles()) continue;
				break;
			}
			return puzzle;
		}

		private static bool HiddenSingles()
		{
			for (int i = 0; i < puzzle.Length; i++)
			{
				int value = puzzle[i];
				if (value != 0) continue;

				foreach (var group in referenceSudoku.Groups)
				{
					if (!group.Indices.Contains(i)) continue;//Unrelated group
						/* group contains cell */

					List<int> valuePop = allPossibleMoves[i];
					foreach (int v in valuePop)
					{
						int count = 0;
						foreach (int cell in group.Indices)
						{
							if (puzzle[cell] != 0) continue;//filled cell has no candidate
							List<int> cellPop = allPossibleMoves[cell];
							if (cellPop.Contains(v)) count++;
						}

						// Cell i is empty and holds v, so a count of 1 means no other empty cell
						// in this group can take v, and v must go in i.
						if (count == 1)
						{
							ProceedMove(i, v);
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// (Full House)
		/// Each empty cell has only one possible value
		/// Then the only value is the correct value
		/// </summary>
		private static bool NakedSingles()
		{
			for (int i = 0; i < puzzle.Length; i++)
			{
				int value = puzzle[i];

				/* ignore filled cells */
				if (value != 0) continue;

				List<int> valuePop = allPossibleMoves[i];
				if (valuePop.Count == 1)
				{
					ProceedMove(i, valuePop[0]);
					return true;
				}
			}
			return false;
		}

		private static void ProceedMove(int index, int value)
		{
			puzzle[index] = value;
			// Candidates are rebuilt from the whole grid rather than pruned, so the next search
			// sees the new value everywhere.
			allPossibleMoves = SudokuGeneratorAPI.GetValidCellValues(puzzle, referenceSudoku);
		}
	}
}
