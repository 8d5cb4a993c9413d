/*
 * xUnit tests of cage puzzles. A shared checker confirms that a generated Killer Sudoku or
 * Mathdoku has a valid solution and no given digits. It also confirms that the cages cover every
 * cell exactly once and that each cage value agrees with its operator. The tests check that a seed
 * reproduces the same cages and which operators appear. A small 4x4 helper passes hand-built cages
 * straight to DlxSolver and counts the grids they allow, up to two.
 */
using SudokuGenerator.API;
using SudokuGenerator.Data;
using SudokuGenerator.Generator;
using SudokuGenerator.Logic;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace SudokuGenerator.Tests
{
	public class CageTests
	{
		private static void AssertCagesCoverAndAddUp(Sudoku sudoku)
		{
			PuzzleTests.AssertValidSolution(sudoku);
			Assert.All(sudoku.Puzzle, v => Assert.Equal(0, v));
			// Joining the cells of all cages and sorting them must give exactly 0..n-1, so a cell
			// that is missed or covered twice fails the test.
			Assert.Equal(Enumerable.Range(0, sudoku.Solution.Length), sudoku.Cages.SelectMany(c => c.cage).OrderBy(i => i));
			foreach (Cage cage in sudoku.Cages)
			{
				var digits = cage.cage.Select(i => sudoku.Solution[i]).ToList();
				switch (cage.cageOperator)
				{
				case CageOperator.NoOperator:
					Assert.Equal(new[] { cage.cageValue }, digits);
					break;
				case CageOperator.Add:
					Assert.Equal(cage.cageValue, digits.Sum());
					break;
				case CageOperator.Multiply:
					Assert.Equal(cage.cageValue, digits.Aggregate(1, (a, b) => a * b));
					break;
				case CageOperator.Subtract:
					Assert.Equal(cage.cageValue, digits.Max() - digits.Min());
					break;
				case CageOperator.Divide:
					// Division is checked by multiplying, which avoids rounding: digits 2 and 6
					// with value 3 pass because 3*2 equals 6.
					Assert.Equal(cage.cageValue * digits.Min(), digits.Max());
					break;
				}
				// A single cell must use NoOperator, and a cage of more than two cells must use
				// Add or Multiply, because subtraction and division are checked here only through
				// the max and min of a pair.
				Assert.True(cage.cageOperator == CageOperator.NoOperator || digits.Count >= 2);
				Assert.True(digits.Count <= 2 || cage.cageOperator == CageOperator.Add || cage.cageOperator == CageOperator.Multiply);
			}
		}

		[Fact]
		public void KillerSudokuCagesAreSumsWithoutRepeatsAndFollowTheSeed()
		{
			Sudoku sudoku = SudokuGeneratorAPI.CreateSudokuFromSeed(1, SudokuType.KillerSudoku, 9, Difficulty.Unlimited, Symmetry.None);
			Sudoku again = SudokuGeneratorAPI.CreateSudokuFromSeed(1, SudokuType.KillerSudoku, 9, Difficulty.Unlimited, Symmetry.None);

			AssertCagesCoverAndAddUp(again);
			// Each cage becomes a tuple of its joined cells, its operator and its value, so the
			// same seed must give identical cages in the same order.
			Assert.Equal(sudoku.Cages.Select(c => (string.Join(",", c.cage), c.cageOperator, c.cageValue)),
				again.Cages.Select(c => (string.Join(",", c.cage), c.cageOperator, c.cageValue)));
			Assert.All(again.Cages, c => Assert.Equal(c.cage.Count == 1 ? CageOperator.NoOperator : CageOperator.Add, c.cageOperator));
			// The count of distinct digits in a Killer cage must equal its cell count, so no digit
			// repeats inside a cage.
			Assert.All(again.Cages, c => Assert.Equal(c.cage.Count, c.cage.Select(i => again.Solution[i]).Distinct().Count()));
			// The indices of hints that match the solution must be all 81 cells.
			Assert.Equal(Enumerable.Range(0, 81), again.Hints.Where(h => h.Value == again.Solution[h.Index]).Select(h => h.Index).OrderBy(i => i));
			Assert.NotEmpty(SudokuGeneratorAPI.CreateSudoku(SudokuType.KillerSudoku, 9, Difficulty.Easy, Symmetry.None).Cages);
		}

		[Fact]
		public void MathdokuCageValuesFollowTheirOperators()
		{
			Sudoku sudoku = SudokuGeneratorAPI.CreateSudokuFromSeed(11, SudokuType.Mathdoku, 9, Difficulty.Unlimited, Symmetry.None);

			AssertCagesCoverAndAddUp(sudoku);
			Assert.Contains(sudoku.Cages, c => c.cageOperator != CageOperator.Add && c.cage.Count > 1);
		}

		// 1 2 3 4 / 3 4 1 2 / 2 1 4 3 / 4 3 2 1
		private static readonly int[] Grid = { 1, 2, 3, 4, 3, 4, 1, 2, 2, 1, 4, 3, 4, 3, 2, 1 };

		/// <summary>
		/// Each cage's tuples are flattened into possibilities, and possibilitiesIndex records
		/// where each cage's run ends, so cage k's tuples lie between entries k and k+1. The limit
		/// of 2 is enough to tell a unique grid apart from several. The shown solver reads only the
		/// cells of each cage, not the operator or value given here.
		/// </summary>
		private static int CountGrids(List<int> solutionMoves, params (int[] cells, int[][] tuples)[] cages)
		{
			BoardModel graph = new BoardModel(4, SudokuType.Mathdoku);
			List<int> possibilities = new List<int>();
			List<int> possibilitiesIndex = new List<int> { 0 };
			foreach (var (cells, tuples) in cages)
			{
				graph.AddCage(cells.ToList(), CageOperator.NoOperator, 0);
				possibilities.AddRange(tuples.SelectMany(t => t));
				possibilitiesIndex.Add(possibilities.Count);
			}
			return new DlxSolver(null).SolveMathdoku(graph, solutionMoves, possibilities, possibilitiesIndex, 2);
		}

		/// <summary>
		/// Builds a one-cell cage that has one single-digit tuple for each allowed digit.
		/// </summary>
		private static (int[], int[][]) Single(int cell, params int[] digits)
		{
			return (new[] { cell }, digits.Select(d => new[] { d }).ToArray());
		}

		[Fact]
		public void DlxSolverCountsTheGridsTheCagesAllow()
		{
			// Cells 2..15 are fixed to Grid, and cells 0 and 1 may hold 1,2 or 2,1. Column 0
			// already holds 3, 2 and 4, so cell 0 must be 1, which leaves exactly one grid.
			var exact = Enumerable.Range(2, 14).Select(i => Single(i, Grid[i])).Prepend((new[] { 0, 1 }, new[] { new[] { 1, 2 }, new[] { 2, 1 } })).ToArray();
			// Every cell may take any digit, so more than one grid exists and the count stops at
			// the limit of 2.
			var loose = Enumerable.Range(0, 16).Select(i => Single(i, 1, 2, 3, 4)).ToArray();
			// Cells 0 and 1 share a row and are both forced to 1, so no grid exists.
			var contradictory = loose.Skip(2).Prepend(Single(1, 1)).Prepend(Single(0, 1)).ToArray();
			// The list starts with 99 to show that the solver clears it before writing the cells
			// of the first grid.
			List<int> moves = new List<int> { 99 };

			Assert.Equal(1, CountGrids(moves, exact));
			Assert.Equal(Enumerable.Range(0, 16), moves.OrderBy(i => i));
			Assert.Equal(2, CountGrids(new List<int>(), loose));
			Assert.Equal(0, CountGrids(new List<int>(), contradictory));
		}
	}
}
