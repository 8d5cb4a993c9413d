/*
 * Command-line example that checks its four or five arguments and asks the library for a puzzle,
 * built from the given seed when a fifth argument is present. It then prints the seed and the
 * solved grid, and the candidate digits of the first three entries in the candidate map. It also
 * prints whether the singles solver reproduces the solution, every cage and any hints. It returns
 * 1 on bad arguments and 0 otherwise.
 */
using SudokuGenerator.API;
using SudokuGenerator.Data;
using SudokuGenerator.Generator;
using SudokuGenerator.Logic;
using SudokuGenerator.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SudokuGenerator.Example
{
	/// <summary>
	/// dotnet run --project example -- TYPE SIZE DIFFICULTY SYMMETRY [SEED]
	/// </summary>
	static class Program
	{
		static int Main(string[] args)
		{
			// Both start at 0 because the out arguments sit inside a short-circuiting condition,
			// so the compiler cannot treat them as assigned after it; seed stays 0 when no fifth
			// argument is given.
			int size = 0, seed = 0;
			// Each check runs only when the ones before it pass. Enum.IsDefined rejects numeric
			// strings such as "99", which Enum.TryParse accepts. Arguments after the fifth are
			// ignored.
			if (args.Length < 4
				|| !Enum.TryParse(args[0], out SudokuType type) || !Enum.IsDefined(type)
				|| !int.TryParse(args[1], out size) || !new[] { 4, 6, 9, 12 }.Contains(size)
				|| !Enum.TryParse(args[2], out Difficulty difficulty) || !Enum.IsDefined(difficulty)
				|| !Enum.TryParse(args[3], out Symmetry symmetry) || !Enum.IsDefined(symmetry)
				|| (args.Length > 4 && !int.TryParse(args[4], out seed)))
			{
				Console.WriteLine("usage: dotnet run --project example -- TYPE(Plain|Diagonal|KillerSudoku|Mathdoku) SIZE(4|6|9|12) DIFFICULTY SYMMETRY [SEED]");
				return 1;
			}

			// The library prints the puzzle itself.
			Sudoku sudoku = args.Length > 4
				? SudokuGeneratorAPI.CreateSudokuFromSeed(seed, type, size, difficulty, symmetry)
				: SudokuGeneratorAPI.CreateSudoku(type, size, difficulty, symmetry);

			Console.WriteLine("seed: " + sudoku.Seed);
			Console.WriteLine("solution:");
			SudokuPrinter.PrintSudoku(sudoku.Solution, new BoardModel(size, type));

			// Take(3) follows the dictionary's enumeration order, so the three cells printed are
			// not chosen by index.
			Dictionary<int, List<int>> candidates = SudokuGeneratorAPI.GetValidCellValues(sudoku.Puzzle, sudoku);
			foreach (var cell in candidates.Take(3))
			{
				Console.WriteLine(string.Format("candidates of cell {0}: {1}", cell.Key, string.Join(",", cell.Value)));
			}

			int[] solved = SudokuSolver.SolveSudoku(sudoku);
			// SequenceEqual compares cell by cell, so any cell the solver leaves different from
			// the solution prints False.
			Console.WriteLine("singles solver reaches the solution: " + solved.SequenceEqual(sudoku.Solution));

			foreach (Cage cage in sudoku.Cages)
			{
				Console.WriteLine(string.Format("cage {0} {1}: {2}", cage.cageOperator, cage.cageValue, string.Join(",", cage.cage)));
			}
			// Hints can be null, and then nothing is printed; otherwise each hint appears as
			// index=value.
			if (sudoku.Hints != null)
			{
				Console.WriteLine("hints: " + string.Join(" ", sudoku.Hints.Select(h => h.Index + "=" + h.Value)));
			}
			return 0;
		}
	}
}
