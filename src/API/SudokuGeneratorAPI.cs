/*
 * Public entry points that build a Sudoku through Puzzle, either unseeded or from a given seed,
 * and list the candidate values for each empty board cell. The missing values of each group in the
 * board's Groups are computed once, then intersected across every group that holds a cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SudokuGenerator.Data;
using SudokuGenerator.Logic;

namespace SudokuGenerator.API
{
    public static class SudokuGeneratorAPI
    {
        /// <summary>
        /// Passes the options straight to a new Puzzle and returns its unseeded Generate result.
        /// </summary>
        public static Sudoku CreateSudoku(SudokuType type, int size, Difficulty difficulty, Symmetry symmetry)
        {
            Puzzle puzzle = new Puzzle(type, size, difficulty, symmetry);

            Sudoku sudokuGenerated = puzzle.Generate();

            return sudokuGenerated;
        }

        /// <summary>
        /// Same as CreateSudoku, except the seed is handed to Generate.
        /// </summary>
        public static Sudoku CreateSudokuFromSeed(int seed, SudokuType type, int size, Difficulty difficulty, Symmetry symmetry)
        {
            Puzzle puzzle = new Puzzle(type, size, difficulty, symmetry);

            Sudoku sudokuGenerated = puzzle.Generate(seed);

            return sudokuGenerated;
        }

        /// <summary>
        /// Maps each cell whose value is 0 to the values 1..SizeX that no group containing it
        /// already uses, with boardValues indexed by the same cell indices the groups store.
        /// </summary>
        public static Dictionary<int, List<int>> GetValidCellValues(int[] boardValues, Sudoku sudokuBoard)
        {
            List<int> allValues = new List<int>();

            for (int i = 1; i <= sudokuBoard.SizeX; i++)
            {
                allValues.Add(i);
            }

            Dictionary<int, List<int>> validValuesByGroup = new Dictionary<int, List<int>>();
            int invalidCount = 0;
            List<int> validValues = new List<int>();

            for (int groupIndex = 0; groupIndex < sudokuBoard.Groups.Count; groupIndex++)
            {
                Group group = sudokuBoard.Groups[groupIndex];
                validValues = new List<int>();

                for (int cellIndex = 0; cellIndex < group.Indices.Length; cellIndex++)
                {
                    int value = boardValues[group.Indices[cellIndex]];
                    // Cells holding -1 are not counted as used, while a 0 is added but never
                    // matches 1..SizeX, so it removes nothing.
                    if (value != -1)
                        validValues.Add(value);
                    invalidCount++;
                }

                // For example, with SizeX 4 and group values 1, 0, 3, 0, the group's missing
                // values are 2 and 4.
                validValuesByGroup[groupIndex] = allValues.Except(validValues).ToList();
            }

            Dictionary<int, List<int>> Dict = new Dictionary<int, List<int>>();

            for (int cellIndex = 0; cellIndex < boardValues.Length; cellIndex++)
            {
                if (boardValues[cellIndex] == 0)
                {
                    List<int> validCellValues = new List<int>();
                    bool firstGroup = true;
                    for (int groupId = 0; groupId < sudokuBoard.Groups.Count; groupId++)
                    {
                        int[] groupIndices = sudokuBoard.Groups[groupId].Indices;
                        if (groupIndices.Contains(cellIndex))
                        {
                            // The first group seeds the set and later groups narrow it, so a cell
                            // in no group ends with an empty list.
                            if (firstGroup)
                            {
                                validCellValues = validValuesByGroup[groupId];
                                firstGroup = false;
                            }
                            else
                                validCellValues = validCellValues.Intersect(validValuesByGroup[groupId]).ToList();
                        }
                    }

                    // Copied because, with only one group, the list would otherwise be the shared
                    // per-group list itself.
                    Dict.Add(cellIndex, new List<int>(validCellValues));
                }
            }

            return Dict;
        }
    }
}
