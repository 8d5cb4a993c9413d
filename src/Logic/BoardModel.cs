/*
 * Builds the geometry of a square board of a given order. This covers the row, column and box
 * groups (plus both diagonals for the Diagonal type), an index from each cell to the groups
 * containing it, and the cage list. Cells are numbered 0 to Order*Order-1. EmptyBoard starts as
 * UNUSABLE, and each cell named by a group becomes EMPTY. The constructor picks the box shape
 * before InitSudoku builds the groups and then indexes them, since IndexCellsToCliques reads
 * Groups.
 */
using SudokuGenerator.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SudokuGenerator.Logic
{
	public class BoardModel
	{
		public const int UNUSABLE = -1;
		public const int EMPTY = 0;

		public Tuple<int, int> BoxSize = new Tuple<int, int>(-1, -1);
		public List<int[]> Groups = new List<int[]>();
		public List<Cage> Cages { get; private set; } = new List<Cage>();
		public int CageCount => Cages.Count;
		public int GroupsCount => Groups.Count;
		public int[] EmptyBoard = new int[] { };
		public SudokuType Type { get; }
		public int Order { get; }
		public int SizeX;
		public int SizeY;
		public int SizeZ;
		public int Size => SizeX * SizeY;
		public string Name;

		public BoardModel(int order, SudokuType type)
		{
			Type = type;
			Order = order;
			BoxSize = GetBoxSize();
			InitSudoku();
		}

		private Tuple<int, int> GetBoxSize()
		{
			switch (Order)
			{
				case 4:
					return new Tuple<int, int>(2, 2);
				case 6:
					return new Tuple<int, int>(2, 3);
				case 9:
					return new Tuple<int, int>(3, 3);
				case 12:
					return new Tuple<int, int>(3, 4);
				// Any other order falls back to 3x3 boxes.
				default:
					return new Tuple<int, int>(3, 3);
			}
		}

		/// <summary>
		/// Half of the 0-99 draws return early, so the box width and height are swapped with even
		/// odds, e.g. 2x3 becomes 3x2.
		/// </summary>
		private void TryFlipBase()
		{
			int rnd = ControlledRandom.Random.Next(0, 100);
			if (rnd < 50) return;

			var baseSwap = BoxSize;
			BoxSize = new Tuple<int, int>(baseSwap.Item2, baseSwap.Item1);
		}

		#region Sudoku Generation

		public void InitSudoku()
		{
			Name = "PlainSudoku";
			SizeX = Order;
			SizeY = Order;
			SizeZ = 1;
			EmptyBoard = new int[Size];
			EmptyBoard.Populate(UNUSABLE);

			InitGroups();
			IndexCellsToCliques();
		}

		private void InitGroups()
		{
			for (int x = 0; x < Order; x++)
			{
				int[] columns = new int[Order];
				int[] rows = new int[Order];
				for (int y = 0; y < Order; y++)
				{
					// With SizeX and SizeY both equal to Order, the indices are row-major. For
					// order 4 and x=1, the column is {1,5,9,13} and the row is {4,5,6,7}.
					columns[y] = y * SizeY + x;
					rows[y] = x * SizeX + y;
				}
				AddGroup(columns);
				AddGroup(rows);
			}

			AddBlocks();
			// Group indices follow this order: a column then a row for each x, then the boxes,
			// then the diagonals. CliqueList returns these indices.
			if (Type == SudokuType.Diagonal) AddDiagonalGroups();
		}

		private void AddDiagonalGroups()
		{
			int[] diag1 = new int[Order];
			int[] diag2 = new int[Order];
			for (int i = 0; i < Order; i++)
			{
				// diag1 is i*(Order+1). diag2 is i*Order+(Order-1-i), the anti-diagonal, e.g.
				// {3,6,9,12} for order 4.
				diag1[i] = i + Order * i;
				diag2[i] = Order * (i + 1) - (i + 1);
			}
			// plus diags
			AddGroup(diag1);
			AddGroup(diag2);
		}

		private void AddBlocks()
		{
			int boxXCount = Order / BoxSize.Item1;
			int boxYCount = Order / BoxSize.Item2;
			for (int y = 0; y < boxYCount; y++)
			{
				for (int x = 0; x < boxXCount; x++)
				{
					int[] box = new int[Order];
					// a is the box's first cell. j steps across Item1 columns and k steps down
					// Item2 rows. For order 6 with boxes (2,3), box y=1,x=2 starts at 1*3*6+2*2=22
					// and holds 22,28,34,23,29,35.
					int a = y * BoxSize.Item2 * Order + x * BoxSize.Item1;
					int i = 0;
					for (int j = 0; j < BoxSize.Item1; j++)
					{
						for (int k = 0; k < BoxSize.Item2; k++)
						{
							box[i] = a + j + k * Order;
							i++;
						}
					}
					// blocks
					AddGroup(box);
				}
			}
		}

		public int CellPosX(int i)
		{
			if (SizeX == 0 || SizeY == 0 || SizeZ == 0) return 0;
			// With SizeZ 1 this is i / SizeY, the row of a row-major index, and CellPosY is i %
			// SizeY. For order 4, cell 7 gives 1 and 3. Any zero size gives 0.
			return i / SizeZ / SizeY;
		}

		public int CellPosY(int i)
		{
			if (SizeX == 0 || SizeY == 0 || SizeZ == 0) return 0;
			return (i / SizeZ) % SizeY;
		}

		public int CellPosZ(int i)
		{
			if (SizeX == 0 || SizeY == 0 || SizeZ == 0) return 0;
			return i % SizeZ;
		}

		public int GetCellIndex(int x, int y)
		{
			// Inverse of CellPosX/CellPosY when SizeZ is 1: x is the row and y the column.
			return x * Order + y;
		}

		private void AddGroup(int[] data)
		{
			Groups.Add(data);
			for (int i = 0; i < data.Length; i++)
			{
				EmptyBoard[data[i]] = EMPTY;
			}
		}

		public void AddCage(List<int> cage, CageOperator cageOperator, int cageValue)
		{
			Cage cg = new Cage();
			cg.cage = cage;
			cg.cageOperator = cageOperator;
			cg.cageValue = cageValue;
			// Starting from Order, which is above any coordinate, the anchor becomes the cell with
			// the smallest CellPosY, with ties going to the smaller CellPosX. For cage {5,6,9} on
			// order 4, cell 5 (1,1) beats 6 (row 2) and 9 (same row, column 2).
			int top = Order;
			int left = Order;
			cg.cageTopLeft = 0;
			foreach (int i in cage)
			{
				if (CellPosY(i) > top) continue;
				if (CellPosY(i) == top && CellPosX(i) > left) continue;
				cg.cageTopLeft = i;
				top = CellPosY(i);
				left = CellPosX(i);
			}
			Cages.Add(cg);
		}

		private int[] cellIndex;
		private int[] cellCliques;

		/// <summary>
		/// Builds a compressed table: cellCliques[cellIndex[c]..cellIndex[c+1]) lists the groups
		/// containing cell c, in ascending group order. Only the first Order entries of each group
		/// are read. cellIndex has one extra slot so the last cell's end is stored. On a plain 4x4
		/// each cell is in 3 groups, giving 0,3,6,...,48.
		/// </summary>
		private void IndexCellsToCliques()
		{
			List<Tuple<int, int>> cellCliquePairs = new List<Tuple<int, int>>();
			int cliques = Groups.Count;
			int n = Size;
			for (int i = 0; i < cliques; i++)
			{
				int[] clique = Groups[i];
				for (int j = 0; j < Order; j++)
				{
					cellCliquePairs.Add(new Tuple<int, int>(clique[j], i));
				}
			}
			cellIndex = new int[n + 1];
			cellIndex.Populate(0);
			cellCliques = new int[cliques * Order];
			cellCliques.Populate(0);
			int p = 0;
			for (int cell = 0; cell < n; cell++)
			{
				cellIndex[cell] = p;
				List<int> l1 = cellCliquePairs.Where(pair => pair.Item1 == cell).Select(pair => pair.Item2).ToList();
				foreach (int x in l1)
				{
					cellCliques[p] = x;
					p++;
				}
			}
			cellIndex[n] = p;
		}

		/// <summary>
		/// A new list is built on every call, so callers may change it freely.
		/// </summary>
		public List<int> CliqueList(int cell)
		{
			List<int> cliqueList = new List<int>();
			int k = cellIndex[cell];
			int p = cellIndex[cell + 1];

			for (int j = k; j < p; j++)
			{
				cliqueList.Add(cellCliques[j]);
			}

			return cliqueList;
		}
		#endregion

		/// <summary>
		/// Only cages are removed; groups and EmptyBoard are left as built.
		/// </summary>
		public void ClearCages()
		{
			Cages.Clear();
		}
	}
}
