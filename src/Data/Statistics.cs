namespace SudokuGenerator.Data {
    using Logic;
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// Counters and rating from one solver run, filled by SudokuBoard.GetStatistics.
    /// </summary>
    class Statistics
    {
        /// <summary>
        /// Multiplier on the singles count in the rating. It is lower for harder requests, so the
        /// same solve rates lower when a harder level is asked for. With Unlimited at 0 the rating
        /// reduces to nDeduces minus the fill ratio.
        /// </summary>
        private static readonly Dictionary<Difficulty, float> difficultyWages =
                        new Dictionary<Difficulty, float>
        {
            { Difficulty.VeryEasy, 3.0f },
            { Difficulty.Easy, 2.4f },
            { Difficulty.Medium, 1.8f },
            { Difficulty.Hard, 1.4f },
            { Difficulty.Diabolical, 1.0f },
            { Difficulty.Unlimited, 0.0f }
        };

        public string typeName;
        public SudokuType type;
        public Tuple<int, int> blockSize;
        public int order;
        public bool generated;
        public int seed;
        public int filledCellsCount;
        public int allCellsCount;
        public int emtyCellsCount => allCellsCount - filledCellsCount;
                
        public int nSingles;
        public int nSpots;
        public int nDeduces;
        public int nGuesses;
        public int firstGuessAt;
        public float rating;
        public Difficulty difficulty;


        public static float GetDifficultyWage(Difficulty difficulty)
        {
            // Throws KeyNotFoundException for a difficulty missing from the table.
            return difficultyWages[difficulty];
        }
    }
    /// <summary>
    /// The main class of logical data of the sudoku
    /// </summary>
    [Serializable]
    public class Sudoku
    {
        /// <summary>
        /// Seed number of current sudoku
        /// </summary>
        public int Seed;

        /// <summary>
        /// Solving complexity
        /// </summary>  
        public Difficulty Difficulty;
        /// <summary>
        /// Sudoku puzzle
        /// </summary>
        public int[] Puzzle;
        /// <summary>
        /// Sudoku solution
        /// </summary>
        public int[] Solution;
        /// <summary>
        /// Puzzle width size
        /// </summary>
        public int SizeX;
        /// <summary>
        /// Puzzle height size
        /// </summary>
        public int SizeY;
        /// <summary>
        /// Puzzle depth size
        /// </summary>
        public int SizeZ;
        /// <summary>
        /// Group size of the puzzle
        /// </summary>
        public int[] GroupSize;
        /// <summary>
        /// Puzzle sync group
        /// </summary>
        public List<Group> Groups;
        /// <summary>
        /// Empty cells, that has a possible value
        /// </summary>
        public List<Cell> Hints;
        /// <summary>
        /// Cages of a Killer Sudoku or Mathdoku puzzle
        /// </summary>
        public List<Cage> Cages;
        /// <summary>
        /// Puzzle symmetry type
        /// </summary>
        public Symmetry Symmetry { get; set; }
        /// <summary>
        /// Gets cell puzzly value by indices
        /// </summary>
        /// <param name="x">x coordinate</param>
        /// <param name="y">y coordinate</param>
        /// <param name="z">z coordinate</param>
        /// <returns>Cell value</returns>
        public int GetValueAt(int x, int y, int z = 0)
        {
            // The index is x-major, then y, then z. With SizeY 9 and SizeZ 1, x 2 and y 3 give 21.
            // SizeZ must be at least 1, or every cell maps to index z.
            return Puzzle[((x * SizeY) + y) * SizeZ + z];
        }


    }
    /// <summary>
    /// Group of cells
    /// </summary>
    [Serializable]
    public class Group
    {
        /// <summary>
        /// Indices for the cells
        /// </summary>
        public int[] Indices;

        /// <summary>
        /// Runs empty group declation
        /// </summary>
        public Group()
        {
            Indices = new int[0];
        }
        /// <summary>
        /// Runs defined group declaration
        /// </summary>
        /// <param name="indices">The array of group indices</param>
        public Group(int[] indices)
        {
            // Keeps the caller's array rather than a copy.
            Indices = indices;
        }
    }

    /// <summary>
    /// Represents generatid puzzle cell
    /// </summary>
    [Serializable]
    public class Cell
    {
        /// <summary>
        /// Cell index
        /// </summary>
        public int Index;
        /// <summary>
        /// Cell value
        /// </summary>
        public int Value;
        /// <summary>
        /// Runs empty cell declaration
        /// </summary>
        public Cell()
        {
            // Index -1 marks a cell with no position. SolutionFailed uses this as its
            // contradiction marker.
            Index = -1;
            Value = -1;
        }
        /// <summary>
        /// Runs defined cell declaration
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public Cell(int index, int value)
        {
            Index = index;
            Value = value;
        }
    }
}
