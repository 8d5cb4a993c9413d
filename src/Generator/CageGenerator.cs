using SudokuGenerator.Logic;
using SudokuGenerator.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SudokuGenerator.Generator
{
	/// <summary>
	/// Covers every cell of a solution grid with cages, then asks the DLX solver whether the cages
	/// allow exactly one grid.
	/// </summary>
	class CageGenerator
	{
		const int MAX_MATH_ORDER = 9;

		/// <summary>
		/// Drawn from ControlledRandom, so cage layouts follow the recorded seed.
		/// </summary>
		private Random rnd = ControlledRandom.Random;
		private int[] mSolution;//index cell, value

		private int mMinSingles;
		private int mMaxSingles;

		private DlxSolver mDLXSolver;

		private List<int> mPossibilities;
		private List<int> mPossibilitiesIndex;

		private int mMaxCombos;
		private int mOrder;

		private BoardModel mGraph;
		private int mBoardArea;//order*order
		private bool mKillerSudoku;
		private bool mHiddenOperators;

		private List<int> mUnusedCells = new List<int>();//index list
		private List<int> mNeighbourFlags = new List<int>();//cell flags

		public CageGenerator(int[] solution)
		{
			mSolution = solution;
			// The first two randomly placed seeds become single-cell cages.
			mMinSingles = 2;
			mMaxSingles = 4;
			mDLXSolver = new DlxSolver(this);
			mPossibilities = new List<int>();
			mPossibilitiesIndex = new List<int>();
		}

		private int mSingles;

		public void Deconstruct()
		{
			mPossibilities.Clear();
			mPossibilitiesIndex.Clear();
		}

		//return cage count
		public int makeCages(BoardModel graph, List<int> solutionMoves, int maxSize, int maxValue, bool hideOperators, int maxCombos)
		{
			mMaxCombos = maxCombos;
			Init(graph, hideOperators);
			graph.ClearCages();
			mPossibilities.Clear();
			mPossibilitiesIndex.Clear();
			// The leading 0 makes cage k's entries span [index[k], index[k+1]) in mPossibilities.
			mPossibilitiesIndex.Add(0);

			mSingles = 0;
			int failCount = 0;
			int maxFailCount = 20;

			while (mUnusedCells.Count > 0)
			{
				List<int> cage = new List<int>();
				CageOperator cageOperator = CageOperator.Add;
				int cageValue = 0;

				int cell = -1;
				int nDigits = 0;
				foreach (int i in mUnusedCells)
				{
					// Flag bits mark sides with no free neighbour. A value of 15 is boxed in on
					// all four sides and gets a one-cell cage. A value of 7, 11, 13 or 14 has one
					// open side and starts a larger cage before that side closes.
					switch (mNeighbourFlags[i])
					{
					case 7:
					case 11:
					case 13:
					case 14:
						cell = i;
						// Gives 2..maxSize cells. maxSize must be at least 2, since 1 makes the
						// modulus zero.
						nDigits = (rnd.Next() % (maxSize - 1)) + 2;
						break;
					case 15:
						cell = i;
						nDigits = 1;
						break;
					}
					// Stops at the first such cell in mUnusedCells order.
					if (cell >= 0)
					{
						break;
					}
				}
				if (cell < 0)
				{
					cell = mUnusedCells[rnd.Next() % mUnusedCells.Count];
					if (mSingles < mMinSingles)
					{
						nDigits = 1;
						mSingles++;
					}
					else
						nDigits = rnd.Next() % (maxSize - 1) + 2;
				}

				List<int> oldUnused = new List<int>(mUnusedCells);
				List<int> oldNeighbours = new List<int>(mNeighbourFlags);

				cage = MakeOneCage(cell, nDigits);
				setCageTarget(cage, ref cageOperator, ref cageValue);

				if (!cageIsOK(cage, cageOperator, cageValue))
				{
					mUnusedCells = oldUnused;
					mNeighbourFlags = oldNeighbours;
					failCount++;
					if (failCount >= maxFailCount)
					{
						Console.WriteLine(string.Format("makeOneCage() HAD {0} failures maximum is {1}", failCount, maxFailCount));
						// Returns 0 after 20 rejected cages and -1 when the placement is not
						// unique.
						return 0;
					}
					continue;
				}
				mGraph.AddCage(cage, cageOperator, cageValue);

				List<int> tempNeighbours = new List<int>();
				foreach (int i in mUnusedCells)
				{
					tempNeighbours.Add(mNeighbourFlags[i]);
				}
			}//while (mUnusedCells.Count > 0)

			int cages = mPossibilitiesIndex.Count - 1;
			int totalPossibilities = 0;
			for (int i = 0; i < cages; i++)
			{
				int nPossibilities = mPossibilitiesIndex[i + 1] - mPossibilitiesIndex[i];
				int nDigits = mGraph.Cages[i].cage.Count;
				// Entries are stored flat, nDigits per combination, so a 2-cell cage with 6
				// entries has 3 combinations.
				int combinations = nPossibilities / nDigits;
				totalPossibilities += combinations;
			}

			// A limit of 2 is enough to tell a unique placement from several.
			int n = mDLXSolver.SolveMathdoku(mGraph, solutionMoves, mPossibilities, mPossibilitiesIndex, 2);

			if (n == 0)
			{
				return -1; // "Cage Placement has no solutions";
			}
			else if (n > 1)
			{
				return -1; // "Cage Placement has multiple solutions";
			}

			return mGraph.CageCount;
		}

		private void Init(BoardModel graph, bool hideOperators)
		{
			mGraph = graph;
			mOrder = graph.Order;
			mBoardArea = mOrder * mOrder;
			mKillerSudoku = graph.Type == SudokuType.KillerSudoku;
			// Hidden operators never apply to killer puzzles.
			mHiddenOperators = !mKillerSudoku & hideOperators;

			mUnusedCells.Clear();
			mNeighbourFlags.Clear();

			for (int index = 0; index < mBoardArea; index++)
			{
				mUnusedCells.Add(index);

				int posX = graph.CellPosX(index);
				int posY = graph.CellPosY(index);

				int mx = mOrder - 1;
				int flags = 0;
				// Bit 1: CellPosY 0; bit 4: CellPosY last; bit 8: CellPosX 0; bit 2: CellPosX
				// last. Cell 0 therefore starts with 1|8 = 9.
				if (posY == 0) flags |= 1;
				if (posY == mx) flags |= 4;
				if (posX == 0) flags |= 8;
				if (posX == mx) flags |= 2;

				mNeighbourFlags.Add(flags);
			}
		}

		//args modified
		private List<int> MakeOneCage(int seedCell, int requiredSize)
		{
			List<int> cage = new List<int>();
			List<int> outerCells = new List<int>();

			//direction values for checking neighbours
			int[] dirs = { 0x1, 0x2, 0x4, 0x8 };
			// Bit 1 pairs with offset -1, bit 2 with +Order, bit 4 with +1 and bit 8 with -Order.
			// opp is the bit set on the neighbour facing back; for example, stepping +1 sets bit 1
			// there.
			int[] els = { -1, mOrder, 1, -mOrder };
			int[] opp = { 4, 8, 1, 2 };

			int index = seedCell;
			cage.Clear();
			outerCells.Clear();
			outerCells.Add(index);

			while (true)
			{
				//flags show directions in which neighbour is not present
				int flags = mNeighbourFlags[index];
				for (int j = 0; j < 4; j++)
				{
					if ((flags & dirs[j]) != 0)
					{
						//no neighbour in this direction
						continue;
					}
					int nbIndex = index + els[j];
					mNeighbourFlags[nbIndex] |= opp[j];
					// Only still-free neighbours become candidates. The same cell can be listed
					// more than once.
					if (mUnusedCells.IndexOf(nbIndex) >= 0)
					{
						outerCells.Add(nbIndex);
					}
				}
				mUnusedCells.RemoveAt(mUnusedCells.IndexOf(index));
				// Marks a taken cell as blocked on every side.
				mNeighbourFlags[index] = 0xf;//block full neighbour
				cage.Add(index);
				// The cage can also end smaller than requested when no candidates remain.
				if (cage.Count >= requiredSize)
				{
					break;
				}

				//remove added cell from outCells 
				//and mark indescriminately for later removal
				int outIndex = outerCells.IndexOf(index);
				// Removes every copy of the cell just taken.
				while (outIndex >= 0)
				{
					outerCells.RemoveAt(outIndex);
					outIndex = outerCells.IndexOf(index);
				}
				if (outerCells.Count == 0)
				{
					break;
				}

				//now find an outerCell with full neighbours
				index = -1;
				foreach (int i in outerCells)
				{
					flags = mNeighbourFlags[i];
					// A candidate boxed in on all sides would be left isolated, so it is absorbed
					// first.
					if (flags == 0xf)
					{
						index = i;
						break;
					}
				}
				if (index < 0)
				{
					//randomish cell because it will be removed anyway
					//next time through
					outIndex = rnd.Next() % (outerCells.Count);
					index = outerCells[outIndex];
				}

			}//end while

			return cage;
		}

		private void setCageTarget(List<int> cage, ref CageOperator cageOperator, ref int cageValue)
		{
			CageOperator CgOp;
			int CgVal = 0;
			int n = cage.Count;
			int[] digits = new int[n];
			digits.Populate(0);
			for (int i = 0; i < n; i++)
			{
				int index = cage[i];
				int digit = mSolution[index];
				digits[i] = digit;
			}

			// A single cell carries its own digit with no operator.
			if (n == 1)
			{
				cageOperator = CageOperator.NoOperator;
				cageValue = digits[0];
				return;
			}

			int smallest = 0;
			int largest = 0;

			//Cages of any size may have any operator to be decided randomly EXCEPT
			//that 2-cages may not be an add or a multiply if hidden ops is wanted
			if (mKillerSudoku)
			{
				CgOp = CageOperator.Add;
			}
			else
			{
				// Weights are relative, not percentages. Cages other than 2 cells get multiply or
				// add at 15:15. A 2-cell cage allows divide only when the larger digit is a
				// multiple of the smaller.
				int[] opProbability = { 50, 30, 15, 15 }; //% for {div, sub, mul, add}
				CageOperator[] opTries = { CageOperator.Divide, CageOperator.Subtract, CageOperator.Multiply, CageOperator.Add };

				if (n != 2)
				{
					opProbability[0] = opProbability[1] = 0;
				}
				else
				{
					smallest = Math.Min(digits[0], digits[1]);
					largest = Math.Max(digits[0], digits[1]);
					opProbability[0] = (largest % smallest == 0) ? 50 : 0;
				}
				// Subtracts weights until the pick goes negative. With weights 50,30,15,15, a pick
				// of 60 leaves 10, then -20, so Subtract is chosen.
				int opPick = rnd.Next() % (opProbability[0]
					+ opProbability[1] + opProbability[2] + opProbability[3]);
				int opIndex;
				for (opIndex = 0; opIndex < 4; opIndex++)
				{
					opPick -= opProbability[opIndex];
					if (opPick < 0)
					{
						break;
					}
				}
				CgOp = opTries[opIndex];
			}

			switch (CgOp)
			{
			case CageOperator.Divide:
				// For example, digits 2 and 6 give 3.
				CgVal = largest / smallest;
				break;
			case CageOperator.Subtract:
				CgVal = (largest - smallest);
				break;
			case CageOperator.Multiply:
				CgVal = 1;
				for (int j = 0; j < n; j++)
				{
					CgVal *= digits[j];
				}
				break;
			case CageOperator.Add:
				CgVal = 0;
				for (int i = 0; i < n; i++)
				{
					CgVal += digits[i];
				}
				break;
			}

			cageOperator = CgOp;
			cageValue = CgVal;
		}

		private bool cageIsOK(List<int> cage, CageOperator cageOperator, int cageValue)
		{
			int nDigits = cage.Count;
			if (mKillerSudoku)
			{
				//no repeats
				bool[] usedDigit = new bool[mOrder + 1];
				usedDigit.Populate(false);

				for (int i = 0; i < nDigits; i++)
				{
					int digit = mSolution[cage[i]];
					if (usedDigit[digit])
					{
						return false;
					}
					usedDigit[digit] = true;
				}
			}

			bool cageIsOK = true;

			setAllPossibilities(cage, nDigits, cageOperator, cageValue);

			// Counts only what setAllPossibilities just appended after the last recorded boundary.
			int newPossibilityCount = mPossibilities.Count - mPossibilitiesIndex.Last();
			//if there a possibilities for this cage?
			cageIsOK &= newPossibilityCount > 0;

			//limit # combons to taste
			cageIsOK &= (newPossibilityCount / nDigits <= mMaxCombos);

			if (cageIsOK)
			{
				mPossibilitiesIndex.Add(mPossibilities.Count);
			}
			else
			{
				// Pops the rejected cage's entries so the flat list matches the index list again.
				while (newPossibilityCount > 0)
				{
					mPossibilities.RemoveAt(mPossibilities.Count - 1);
					newPossibilityCount--;
				}
			}
			return cageIsOK;
		}

		private void setAllPossibilities(List<int> cage, int nDigits, CageOperator cageOperator, int cageValue)
		{
			// With operators hidden, every operator the cage could have is listed. Only 2-cell
			// cages can be divide or subtract.
			if (nDigits > 1 && mHiddenOperators && !mKillerSudoku)
			{
				//higher orders have more
				if (nDigits == 2)
				{
					setPossibilities(cage, CageOperator.Divide, cageValue);
					setPossibilities(cage, CageOperator.Subtract, cageValue);
				}
				setPossibilities(cage, CageOperator.Add, cageValue);
				setPossibilities(cage, CageOperator.Multiply, cageValue);
			}
			else
			{
				setPossibilities(cage, cageOperator, cageValue);
			}
		}

		private void setPossibilities(List<int> cage, CageOperator cageOperator, int cageValue)
		{
			switch (cageOperator)
			{
			case CageOperator.NoOperator:
				//single cell, possibility is cage value
				mPossibilities.Add(cageValue);
				break;
			case CageOperator.Multiply:
			case CageOperator.Add:
				setPossibleAddsOrMultiplies(cage, cageOperator, cageValue);
				break;
			case CageOperator.Divide:
				for (int i = 1; i <= mOrder; i++)
				{
					for (int j = 1; j <= mOrder; j++)
					{
						// Both orders are stored. Value 3 on order 6 gives (1,3), (2,6), (3,1),
						// (6,2).
						if (i == (j * cageValue) || j == (i * cageValue))
						{
							mPossibilities.Add(i);
							mPossibilities.Add(j);
						}
					}
				}
				break;
			case CageOperator.Subtract:
				for (int i = 1; i <= mOrder; i++)
				{
					for (int j = 1; j <= mOrder; j++)
					{
						// Value 4 on order 6 gives (1,5), (2,6), (5,1), (6,2).
						if ((i - j == cageValue) || (j - i == cageValue))
						{
							mPossibilities.Add(i);
							mPossibilities.Add(j);
						}
					}
				}
				break;
			}
		}

		private void setPossibleAddsOrMultiplies(List<int> cage, CageOperator cageOperator, int requiredValue)
		{
			// Fixed at 9 entries, so a cage must have at most 9 cells.
			int[] digits = new int[9];
			int n = mOrder;
			int nDigits = cage.Count;
			int actualValue = 0;
			int fullCount = 0;
			int found = 0;
			int mask = 1;

			//mask is the number of possibles chosen from n objects with repetition
			for (int i = 0; i < nDigits; i++)
			{
				// Enumerates all Order^nDigits tuples; order 6 with 3 cells gives 216.
				mask *= n;
				//start at the origin ( all digits = 1 ) and on each
				//pass increment the last digit until it wraps back
				//to 1 ... when it does so increment the next last
				//digit and repeat, and so on...
				digits[i] = 1;
			}

			//compute the initial value
			actualValue = (cageOperator == CageOperator.Add) ? nDigits : 1;

			//initialisation for the algorithm

			for (int j = 0; j < mask; j++)
			{
				//test if the combination provides the required value
				if (actualValue == requiredValue)
				{
					//count the number of correct combos
					fullCount++;

					//for addition no combination can have repeated
					//digits since if it did the digits - being all
					//different to start with - would have had to have
					//appeared before and it can't produce the
					//required value.  For
					//multiplication repeated digits are all right but
					//we still need to check that each digit is
					//used by a different cell - we do this
					//by counting the number each digit is used...
					//if any is greater than 1 then we need to throw
					//out the combination altogether.

					bool possibleFound = false;

					if (mKillerSudoku)
					{
						// Killer cages: no digit may repeat within the cage.
						possibleFound = !hasDuplicates(nDigits, digits);
					}
					else
					{
						// Elsewhere a repeat is allowed only if the two cells share no group.
						possibleFound = isSelfConsistent(cage, nDigits, digits);
					}

					if (possibleFound)
					{
						for (int i = 0; i < nDigits; i++)
						{
							mPossibilities.Add(digits[i]);
						}
						found++;
					}

				}//if (actualValue == requiredValue)

				//generate the next combination...
				//For (1,1,1,1) ... (2,1,1,1) ... (3,1,1,1) ...
				//... up to (2,2,2,2) ... (3,3,3,3) ...
				//Each number represents the digits used in a cell.

				for (int i = 0; i < nDigits; i++)
				{
					digits[i]++;
					// Keeps the running sum: +1 per increment and -n on wrap. A product is
					// recomputed below instead.
					actualValue++;

					//if it's not gone over 9 yet then we're finished
					//but if it is then back to 1 and carry on
					if (digits[i] > n)
					{
						digits[i] -= n;
						actualValue -= n;
					}
					else
						break;
				}
				if (cageOperator == CageOperator.Multiply)
				{
					actualValue = 1;
					for (int i = 0; i < nDigits; i++)
					{
						actualValue *= digits[i];
					}
				}
			}//end for ( j = 0; j < mask; j++)
		}

		private bool hasDuplicates(int nDigits, int[] digits)
		{
			int mask = 0;
			int bit = 0;

			for (int i = 0; i < nDigits; i++)
			{
				// One bit per digit, which fits an int for digits below 31.
				bit = 1 << digits[i];
				if ((mask & bit) != 0)
				{
					return true;
				}
				mask |= bit;
			}
			return false;
		}

		private bool isSelfConsistent(List<int> cage, int nDigits, int[] digits)
		{
			// One digit mask per group; among cage cells, a digit may appear only once per group.
			int[] cliqueForbiddenBits = new int[mGraph.GroupsCount];
			int digitMask = 0;
			int cell = 0;
			cliqueForbiddenBits.Populate(0);

			//Takes each digit of the combination in turn and checks
			//whether it conflicts with a digit already placed in any
			//group of its cell, using the `use each digit for one cell' rule.
			for (int i = 0; i < nDigits; i++)
			{
				cell = cage[i];
				digitMask = 1 << digits[i];
				var groups = mGraph.CliqueList(cell);
				foreach (int j in groups)
				{
					if ((digitMask & cliqueForbiddenBits[j]) != 0)
					{
						return false;
					}
					cliqueForbiddenBits[j] |= digitMask;
				}
			}
			return true;
		}

	}
}
