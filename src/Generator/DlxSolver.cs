using SudokuGenerator.Logic;
using System.Collections.Generic;

namespace SudokuGenerator.Generator
{
	/// <summary>
	/// Counts the grids that a set of cages allows, as an exact cover solved by dancing links:
	/// every cage takes exactly one of its digit tuples, and every group holds each digit once.
	/// Node 0 is the root and nodes 1..columns are the column headers; the other nodes are the
	/// entries of the rows, one row per cage tuple.
	/// </summary>
	class DlxSolver
	{
		private List<int> mLeft = new List<int>();
		private List<int> mRight = new List<int>();
		private List<int> mUp = new List<int>();
		private List<int> mDown = new List<int>();
		private List<int> mColumn = new List<int>();
		private List<int> mRow = new List<int>();//row of each node
		private int[] mSize;//rows left in each column

		private List<int> mRowCage = new List<int>();
		private List<int> mChosenRows = new List<int>();
		private BoardModel mGraph;
		private List<int> mSolutionMoves;
		private int mSolutionLimit;
		private int mSolutions;

		public DlxSolver(CageGenerator generator)
		{
		}

		//return the number of grids found, at most solutionLimit
		public int SolveMathdoku(BoardModel graph, List<int> solutionMoves, List<int> possibilities, List<int> possibilitiesIndex, int solutionLimit)
		{
			mGraph = graph;
			mSolutionMoves = solutionMoves;
			mSolutionLimit = solutionLimit;
			mSolutions = 0;
			int order = graph.Order;
			int columns = graph.CageCount + graph.GroupsCount * order;

			mLeft.Clear();
			mRight.Clear();
			mUp.Clear();
			mDown.Clear();
			mColumn.Clear();
			mRow.Clear();
			mRowCage.Clear();
			mSize = new int[columns + 1];
			for (int h = 0; h <= columns; h++)
			{
				mLeft.Add(h == 0 ? columns : h - 1);
				mRight.Add(h == columns ? 0 : h + 1);
				mUp.Add(h);
				mDown.Add(h);
				mColumn.Add(h);
				mRow.Add(-1);
			}

			for (int k = 0; k < graph.CageCount; k++)
			{
				List<int> cage = graph.Cages[k].cage;
				for (int t = possibilitiesIndex[k]; t < possibilitiesIndex[k + 1]; t += cage.Count)
				{
					// Column k+1 is the cage itself; the column of digit d in group g follows the
					// cage columns.
					List<int> row = new List<int> { k + 1 };
					for (int i = 0; i < cage.Count; i++)
					{
						foreach (int g in graph.CliqueList(cage[i]))
						{
							row.Add(graph.CageCount + g * order + possibilities[t + i]);
						}
					}
					AddRow(row, k);
				}
			}

			Search();
			return mSolutions;
		}

		private void AddRow(List<int> columns, int cage)
		{
			int first = mLeft.Count;
			int rowIndex = mRowCage.Count;
			mRowCage.Add(cage);
			foreach (int c in columns)
			{
				int node = mLeft.Count;
				mLeft.Add(node == first ? node : mLeft[first]);
				mRight.Add(first);
				mRight[mLeft[node]] = node;
				mLeft[first] = node;
				mUp.Add(mUp[c]);
				mDown.Add(c);
				mDown[mUp[c]] = node;
				mUp[c] = node;
				mColumn.Add(c);
				mRow.Add(rowIndex);
				mSize[c]++;
			}
		}

		private void Search()
		{
			if (mRight[0] == 0)
			{
				mSolutions++;
				if (mSolutions == 1)
				{
					mSolutionMoves.Clear();
					foreach (int r in mChosenRows)
					{
						mSolutionMoves.AddRange(mGraph.Cages[mRowCage[r]].cage);
					}
				}
				return;
			}

			// The column with the fewest rows keeps the branching small.
			int column = mRight[0];
			for (int c = mRight[column]; c != 0; c = mRight[c])
			{
				if (mSize[c] < mSize[column]) column = c;
			}

			Cover(column);
			for (int r = mDown[column]; r != column && mSolutions < mSolutionLimit; r = mDown[r])
			{
				mChosenRows.Add(mRow[r]);
				for (int j = mRight[r]; j != r; j = mRight[j]) Cover(mColumn[j]);
				Search();
				for (int j = mLeft[r]; j != r; j = mLeft[j]) Uncover(mColumn[j]);
				mChosenRows.RemoveAt(mChosenRows.Count - 1);
			}
			Uncover(column);
		}

		private void Cover(int c)
		{
			mRight[mLeft[c]] = mRight[c];
			mLeft[mRight[c]] = mLeft[c];
			for (int i = mDown[c]; i != c; i = mDown[i])
			{
				for (int j = mRight[i]; j != i; j = mRight[j])
				{
					mDown[mUp[j]] = mDown[j];
					mUp[mDown[j]] = mUp[j];
					mSize[mColumn[j]]--;
				}
			}
		}

		private void Uncover(int c)
		{
			for (int i = mUp[c]; i != c; i = mUp[i])
			{
				for (int j = mLeft[i]; j != i; j = mLeft[j])
				{
					mSize[mColumn[j]]++;
					mDown[mUp[j]] = j;
					mUp[mDown[j]] = j;
				}
			}
			mRight[mLeft[c]] = c;
			mLeft[mRight[c]] = c;
		}
	}
}
