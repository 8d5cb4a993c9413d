/*
 * Prints a board to the console row by row. It adds a blank line between bands of box rows and a
 * wider gap before each box column. Cells print as ' for UNUSABLE (-1) and 0 for empty. Other
 * values print as a symbol: digits up to order 9, letters starting at a for larger orders.
 */
using SudokuGenerator.Logic;
using System;

namespace SudokuGenerator.Utils
{
	public static class SudokuPrinter
	{
		public static void PrintSudoku(int[] puzzle, BoardModel boardModel)
		{
			if (puzzle == null)
			{
				Console.WriteLine("ERROR! Sudoku not generated! Try Again");
				return;
			}
			if (puzzle.Length == 0)
			{
				Console.WriteLine("Empty Board Generated");
				return;
			}

			string cno = "123456789";
			string cyes = "abcdefghijklmnopqrstuvwxy";

			Tuple<int, int> boxSize = boardModel.BoxSize;

			int order = boardModel.Order;
			int xDim = boardModel.SizeX;
			int yDim = boardModel.SizeY;

			for (int y = 0; y < yDim; y++)
			{
				if (y != 0 && y % boxSize.Item2 == 0)
				{
					Console.Write("\n");
				}
				int row = y;
				for (int x = 0; x < xDim; x++)
				{
					// GetValueAt reads index y*order+x, so each printed line is one stretch of
					// order consecutive indices.
					int c = GetValueAt(puzzle, order, x, row);
					if (x % boxSize.Item1 == 0)
					{
						Console.Write("  ");
					}
					if (c == -1)
					{
						Console.Write(" '");
					}
					else if (c == 0)
					{
						Console.Write(" 0");
					}
					else
					{
						// Values are 1-based, so c is decremented to index the symbol string. On
						// an order-12 board, value 10 prints as j.
						c--;
						char cell = order > 9 ? cyes[c] : cno[c];
						Console.Write(string.Format(" {0}", cell));
					}
				}
				Console.Write("\n");
			}
		}

		private static int GetValueAt(int[] puzzle, int order, int x, int y)
		{
			return puzzle[y * order + x];
		}
	}
}
