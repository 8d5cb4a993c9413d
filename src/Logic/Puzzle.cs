/*
 * Produces a finished puzzle by building a board model and a SudokuBoard, then copying their
 * results into a Sudoku data object. The unseeded Generate retries with a new clock-based seed
 * until three things hold: generation succeeds, it takes at most 800 ms, and, for puzzles without
 * cages, the singles solver reproduces the stored solution. Generate(seed) makes one attempt with
 * none of these checks and ignores the result of GeneratePuzzle. Both overloads print the puzzle
 * before returning.
 */
using SudokuGenerator.Data;
using SudokuGenerator.Generator;
using SudokuGenerator.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Timers;

namespace SudokuGenerator.Logic
{
	internal class Puzzle
	{
		private bool initialized;
		private Difficulty difficulty;
		private Symmetry symmetry;
		private SudokuType type;
		private int size;

		public Puzzle(SudokuType type, int size, Difficulty difficulty, Symmetry symmetry)
		{
			this.type = type;
			this.size = size;
			this.difficulty = difficulty;
			this.symmetry = symmetry;
		}

		public Sudoku Generate()
		{
			if (initialized)
				return null;

			while (true)
			{
				// make board			
				Stopwatch watch = new Stopwatch();
				watch.Start();

				// Each attempt reseeds from the clock. In the default unchecked context the cast
				// keeps only the low 32 bits of the tick count.
				ControlledRandom.Initialize((int)DateTime.Now.Ticks);
				BoardModel model = new BoardModel(size, type);
				SudokuBoard board = new SudokuBoard(model);
				bool generated = board.GeneratePuzzle(difficulty, symmetry);

				watch.Stop();

				if (!generated) continue;
				// The timing covers model and board construction too, so a valid but slow board is
				// dropped and another seed is tried.
				if (watch.ElapsedMilliseconds > 800) continue;//ignore high duration results

				Sudoku sudoku = GetSudokuData(model, board);
				// The solver only places singles. Any cell it cannot reach stays 0 and fails the
				// comparison, so puzzles needing other techniques are rejected. Cage puzzles have no
				// clues, and the DLX solver has already proved their cages allow one grid.
				int[] solved = SudokuSolver.SolveSudoku(sudoku);
				bool success = sudoku.Cages.Count > 0 || CompareSolution(sudoku.Solution, solved);
				if (!success) continue;

				// Debug
				SudokuPrinter.PrintSudoku(sudoku.Puzzle, model);
				return sudoku;
			}
		}

		public Sudoku Generate(int seed)
		{
			ControlledRandom.Initialize(seed);

			BoardModel model = new BoardModel(size, type);
			SudokuBoard board = new SudokuBoard(model);
			board.GeneratePuzzle(difficulty, symmetry);

			Sudoku sudoku = GetSudokuData(model, board);

			// Debug
			SudokuPrinter.PrintSudoku(sudoku.Puzzle, model);

			return sudoku;
		}

		private bool CompareSolution(int[] sudokuSolution, int[] solvedSudoku)
		{
			// Runs over the stored solution's length. Any cell the solver left at 0 fails the
			// match.
			for (int i = 0; i < sudokuSolution.Length; i++)
			{
				if (sudokuSolution[i] != solvedSudoku[i])
					return false;
			}
			return true;
		}

		private Sudoku GetSudokuData(BoardModel boardModel, SudokuBoard board)
		{
			Sudoku sudoku = new Sudoku();
			// Records whichever seed the most recent Initialize set, so for the retry loop it is
			// the accepted attempt's seed.
			sudoku.Seed = ControlledRandom.Seed;

			// Boards
			sudoku.Puzzle = board.Puzzle;
			sudoku.Solution = board.Solution;
			sudoku.Hints = board.Hints;
			// The model's cage list is assigned, not copied, so both objects hold the same list.
			sudoku.Cages = boardModel.Cages;

			// Sudoku Properties
			sudoku.Difficulty = board.Difficulty;
			sudoku.Symmetry = board.Symmetry;
			sudoku.Groups = new List<Group>();
			foreach (var group in boardModel.Groups)
			{
				sudoku.Groups.Add(new Group(group));
			}

			sudoku.SizeX = boardModel.SizeX;
			sudoku.SizeY = boardModel.SizeY;
			sudoku.SizeZ = boardModel.SizeZ;

			// Box width first, then height, matching how AddBlocks and the printer read BoxSize.
			sudoku.GroupSize = new int[] { boardModel.BoxSize.Item1, boardModel.BoxSize.Item2 };
			return sudoku;
		}
	}
}
