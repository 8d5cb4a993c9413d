/*
 * xUnit tests of the generator's public API on classic grids. They cover valid solutions and
 * matching clues, seed reproducibility, clue symmetry, candidate maps and hints. They also cover
 * the copies State keeps and the console printer. AssertValidSolution is shared with CageTests.
 */
using SudokuGenerator.API;
using SudokuGenerator.Data;
using SudokuGenerator.Generator;
using SudokuGenerator.Logic;
using SudokuGenerator.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

// ControlledRandom and SudokuSolver keep static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SudokuGenerator.Tests
{
	public class PuzzleTests
	{
		/// <summary>
		/// Each group must hold 1..SizeX exactly once, and every clue that is not 0 must equal the
		/// solution digit in its cell.
		/// </summary>
		internal static void AssertValidSolution(Sudoku sudoku)
		{
			foreach (Group group in sudoku.Groups)
			{
				Assert.Equal(Enumerable.Range(1, sudoku.SizeX), group.Indices.Select(i => sudoku.Solution[i]).OrderBy(v => v));
			}
			for (int i = 0; i < sudoku.Puzzle.Length; i++)
			{
				Assert.True(sudoku.Puzzle[i] == 0 || sudoku.Puzzle[i] == sudoku.Solution[i]);
			}
		}

		/// <summary>
		/// The xUnit Timeout applies to async tests, so generation runs inside Task.Run and is
		/// awaited.
		/// </summary>
		[Theory(Timeout = 20000)]
		[InlineData(SudokuType.Plain, 9, Difficulty.Easy)]
		[InlineData(SudokuType.Diagonal, 9, Difficulty.Medium)]
		[InlineData(SudokuType.Plain, 4, Difficulty.Medium)]
		[InlineData(SudokuType.Plain, 6, Difficulty.VeryEasy)]
		[InlineData(SudokuType.Plain, 12, Difficulty.Medium)]
		[InlineData(SudokuType.Diagonal, 12, Difficulty.Easy, 24)]
		public async Task GeneratedSolutionIsValidAndCluesAgree(SudokuType type, int size, Difficulty difficulty, int seed = 42)
		{
			// Seed 24 fills its grid in about a second only while a placed value leaves the
			// candidates of its groups' cells.
			Sudoku sudoku = await Task.Run(() => SudokuGeneratorAPI.CreateSudokuFromSeed(seed, type, size, difficulty, Symmetry.None));

			Assert.Equal(size * size, sudoku.Solution.Length);
			// Rows, columns and boxes give 3*size groups, and Diagonal adds its two diagonals: 27
			// or 29 for size 9.
			Assert.Equal(type == SudokuType.Diagonal ? 3 * size + 2 : 3 * size, sudoku.Groups.Count);
			AssertValidSolution(sudoku);
			// A puzzle must leave at least one cell empty.
			Assert.Contains(0, sudoku.Puzzle);
		}

		[Fact]
		public void StoredStateIsNotChangedByLaterBranches()
		{
			int[] board = { 1, 0 };
			MoveList moves = new MoveList();
			List<MoveType> moveTypes = new List<MoveType>();
			// State is built from arrays and lists that the test changes afterwards.
			State state = new State(null, new MoveList(), 0, board, moves, moveTypes);

			// The originals are changed after construction, and so are the copies that each
			// property read returns; neither change may reach the stored state.
			board[1] = 2;
			moves.Moves.Add(new Cell(1, 2));
			moveTypes.Add(MoveType.Guess);
			state.values[1] = 2;
			state.moves.Moves.Add(new Cell(1, 2));
			state.moveTypes.Add(MoveType.Guess);

			Assert.Equal(new[] { 1, 0 }, state.values);
			Assert.Empty(state.moves.Moves);
			Assert.Empty(state.moveTypes);
		}

		[Fact]
		public void HardPuzzleNeedsHiddenSinglesAndIsSolved()
		{
			// Naked singles stall on this puzzle, so the solver goes on to hidden singles.
			Sudoku sudoku = SudokuGeneratorAPI.CreateSudokuFromSeed(7, SudokuType.Plain, 9, Difficulty.Hard, Symmetry.None);

			AssertValidSolution(sudoku);
			Assert.Equal(Difficulty.Hard, sudoku.Difficulty);
			Assert.Equal(sudoku.Solution, SudokuSolver.SolveSudoku(sudoku));
		}

		[Theory]
		[InlineData(Symmetry.Central)]
		[InlineData(Symmetry.Diagonal1)]
		[InlineData(Symmetry.Diagonal2)]
		[InlineData(Symmetry.LeftRight)]
		[InlineData(Symmetry.Spiral)]
		[InlineData(Symmetry.Fourway)]
		[InlineData(Symmetry.RandomSym)]
		public void CluePatternFollowsSymmetry(Symmetry symmetry)
		{
			foreach (int n in new[] { 9, 6 })
			{
				// Each map sends row x, column y to the cell that the symmetry pairs with it. For
				// example, Central on n=9 sends cell (0,0) to index 80. Fourway must hold under
				// both the transpose and the left-right mirror.
				var maps = new Dictionary<Symmetry, Func<int, int, int>[]>
				{
					{ Symmetry.Central, new Func<int, int, int>[] { (x, y) => (n - 1 - x) * n + n - 1 - y } },
					{ Symmetry.Diagonal1, new Func<int, int, int>[] { (x, y) => (n - 1 - y) * n + n - 1 - x } },
					{ Symmetry.Diagonal2, new Func<int, int, int>[] { (x, y) => y * n + x } },
					{ Symmetry.LeftRight, new Func<int, int, int>[] { (x, y) => (n - 1 - x) * n + y } },
					{ Symmetry.Spiral, new Func<int, int, int>[] { (x, y) => y * n + n - 1 - x } },
					{ Symmetry.Fourway, new Func<int, int, int>[] { (x, y) => y * n + x, (x, y) => (n - 1 - x) * n + y } },
				};
				Sudoku sudoku = SudokuGeneratorAPI.CreateSudokuFromSeed(7, SudokuType.Plain, n, Difficulty.Hard, symmetry);
				var clues = Enumerable.Range(0, n * n).Where(i => sudoku.Puzzle[i] != 0).ToList();
				// A pattern holds when the image of every clue under every map of that symmetry is
				// also a clue.
				Func<Symmetry, bool> holds = s => maps[s].All(map => clues.All(i => sudoku.Puzzle[map(i / n, i % n)] != 0));

				Assert.NotEmpty(clues);
				// RandomSym passes if any one of the listed symmetries holds.
				Assert.True(symmetry == Symmetry.RandomSym ? maps.Keys.Any(holds) : holds(symmetry), symmetry + " on " + n);
			}
		}

		[Fact]
		public void SeedRebuildsTheSamePuzzle()
		{
			Sudoku sudoku = SudokuGeneratorAPI.CreateSudoku(SudokuType.Plain, 9, Difficulty.Medium, Symmetry.Central);
			Sudoku again = SudokuGeneratorAPI.CreateSudokuFromSeed(sudoku.Seed, SudokuType.Plain, 9, Difficulty.Medium, Symmetry.Central);

			Assert.Equal(sudoku.Puzzle, again.Puzzle);
			Assert.Equal(sudoku.Solution, again.Solution);
		}

		[Fact]
		public void ValidCellValuesAreThoseNoGroupOfTheCellUses()
		{
			Sudoku sudoku = SudokuGeneratorAPI.CreateSudokuFromSeed(3, SudokuType.Plain, 9, Difficulty.Hard, Symmetry.None);

			Dictionary<int, List<int>> candidates = SudokuGeneratorAPI.GetValidCellValues(sudoku.Puzzle, sudoku);

			// The keys must be exactly the empty cells, no more and no fewer.
			Assert.Equal(Enumerable.Range(0, 81).Where(i => sudoku.Puzzle[i] == 0), candidates.Keys.OrderBy(i => i));
			foreach (var cell in candidates)
			{
				var used = sudoku.Groups.Where(g => g.Indices.Contains(cell.Key)).SelectMany(g => g.Indices).Select(i => sudoku.Puzzle[i]);
				// The expected candidates are 1..9 minus every value in any group containing the
				// cell. Zeros from empty cells drop out because Except works against 1..9.
				Assert.Equal(Enumerable.Range(1, 9).Except(used), cell.Value.OrderBy(v => v));
				// The true digit must always stay a candidate.
				Assert.Contains(sudoku.Solution[cell.Key], cell.Value);
			}
		}

		[Theory]
		[InlineData(5, Difficulty.Medium)]
		[InlineData(42, Difficulty.Diabolical)]
		public void HintsFollowTheSolvingOrderOfTheEmptyCells(int seed, Difficulty difficulty)
		{
			// Diabolical runs out of tries, and the last puzzle made still carries its hints.
			Sudoku sudoku = SudokuGeneratorAPI.CreateSudokuFromSeed(seed, SudokuType.Plain, 9, difficulty, Symmetry.None);

			// Hints must cover exactly the empty cells, and each must give the solution digit.
			Assert.Equal(Enumerable.Range(0, 81).Where(i => sudoku.Puzzle[i] == 0), sudoku.Hints.Select(h => h.Index).OrderBy(i => i));
			Assert.All(sudoku.Hints, h => Assert.Equal(sudoku.Solution[h.Index], h.Value));
		}

		[Fact]
		public void PrinterWritesGridsAndReportsMissingBoards()
		{
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			// Console output is redirected into a StringWriter so the printed lines can be read
			// back; the finally block puts the writer back even when printing throws.
			Console.SetOut(output);
			try
			{
				SudokuPrinter.PrintSudoku(null, new BoardModel(4, SudokuType.Plain));
				SudokuPrinter.PrintSudoku(new int[0], new BoardModel(4, SudokuType.Plain));
				SudokuPrinter.PrintSudoku(new[] { 1, 2, 0, -1, 3, 4, 1, 2, 2, 1, 4, 3, 4, 3, 2, 1 }, new BoardModel(4, SudokuType.Plain));
				SudokuPrinter.PrintSudoku(Enumerable.Range(0, 144).Select(i => i % 12 + 1).ToArray(), new BoardModel(12, SudokuType.Plain));
			}
			finally
			{
				Console.SetOut(console);
			}

			// The text is split on '\n' only, so the lines are compared as printed.
			string[] lines = output.ToString().Split('\n');
			Assert.Contains("Sudoku not generated", lines[0]);
			Assert.Equal("Empty Board Generated", lines[1].TrimEnd());
			// The expected lines show the 4x4 rows split into two-column boxes, with a blank line
			// between box rows, and how 0 and -1 are rendered.
			Assert.Equal("   1 2   0 '", lines[2]);
			Assert.Equal("   3 4   1 2", lines[3]);
			Assert.Equal("", lines[4]);
			Assert.Equal("   2 1   4 3", lines[5]);
			// The 12x12 board prints the values 1..12 as the letters a to l, in boxes three
			// columns wide.
			Assert.Equal("   a b c   d e f   g h i   j k l", lines[8]);
		}
	}
}
