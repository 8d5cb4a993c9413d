/*
 * Makes Sudoku-family puzzles by first completing a random grid with a candidate-tracking solver
 * and then choosing clues, with the requested symmetry, until the solver rates the puzzle at or
 * below the target difficulty; Killer Sudoku and Mathdoku grids are passed on to MathdokuGenerator
 * instead. The solver keeps per-group lists of digits still needed and per-cell candidate lists,
 * places naked and hidden singles, and when stuck pushes a State holding a set of guesses onto a
 * backtracking stack. Solving and rating share instance fields (the move log, the candidate
 * dictionaries, the stack and the cell counts in statistics), so GetStatistics only describes the
 * most recent SolveBoard run, and these calls must not interleave.
 */
namespace SudokuGenerator.Generator
{
    using Data;
    using Logic;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Utils;

    class SudokuBoard
    {
        /// <summary>
        /// In the plain path Puzzle holds 0 for every cell that is not a clue; Solution is the
        /// completed grid it was cut from.
        /// </summary>
        public int[] Puzzle { get; private set; }
        public int[] Solution { get; private set; }
        private int order;
        private SudokuType type;
        private Tuple<int, int> boxSize = new Tuple<int, int>(-1, -1);

        private int boardArea;
        private int m_vacant;
        private int m_unusable;

        private int[] m_currentValues;

        /// <summary>
        /// Only its cell counts matter between calls: SolveBoard writes them and GetStatistics
        /// copies them into the record it builds.
        /// </summary>
        Statistics statistics = new Statistics();
        Statistics m_accum = new Statistics();

        private Sudoku sudoku;

        /// <summary>
        /// Backtracking stack used by SolveBoard and TryGuesses; each entry holds a board, its
        /// candidate guesses and how many of them were tried.
        /// </summary>
        private List<State> solverStateHistory = new List<State>();
        /// <summary>
        /// allMoves and moveTypes are parallel lists written together by ProceedMove, so index i of
        /// one always describes index i of the other; GetStatistics depends on that pairing.
        /// </summary>
        private MoveList allMoves = new MoveList();
        private List<MoveType> moveTypes = new List<MoveType>();
        private Difficulty difficultyRequired;
        private int overlap;
        private int groupsCount;
        private int groupSize;
        private Symmetry symmetry;
        private List<int[]> groups;
        private BoardModel boardModel;

        /// <summary>
        /// Keyed by group index: the digits not yet present in that group.
        /// </summary>
        private Dictionary<int, List<int>> requiredGroupValues = new Dictionary<int, List<int>>();
        /// <summary>
        /// Keyed by cell index: the digits still allowed in that cell, empty for filled cells.
        /// </summary>
        private Dictionary<int, List<int>> validCellValues = new Dictionary<int, List<int>>();
        /// <summary>
        /// Refilled by each GetStatistics call with the positions of cells filled by singles,
        /// hidden singles or guesses; Hints are built from it.
        /// </summary>
        public List<int> m_KSudokuMoves = new List<int>();

        public List<Cell> Hints { get; private set; }

        public Difficulty Difficulty => difficultyRequired;

        public Symmetry Symmetry { get; private set; }

        public int Seed { get; private set; }

        private Dictionary<MoveType, float> MovesDifficulty = new Dictionary<MoveType, float>
        {
            { MoveType.Single, 1f },
            { MoveType.HiddenSingle, 1.5f }
        };

        /// <summary>
        /// Sets up the board from the values of the given board model
        /// </summary>
        /// <param name="boardModel">the board model holding the layout of the board</param>
        public SudokuBoard(BoardModel boardModel)
        {

            this.boardModel = boardModel;
            type = boardModel.Type;
            order = boardModel.Order;
            boxSize = boardModel.BoxSize;
            boardArea = boardModel.Size;
            groupsCount = boardModel.GroupsCount;
            // Every group is read as holding exactly order cells, so the loops over groups index
            // only their first order entries.
            groupSize = boardModel.Order;
            groups = boardModel.Groups;
            overlap = 0;

            Console.WriteLine(String.Format("Sudoku Board: type {0}, name {1}, blockSize {2}, order {3}, BoardArea {4}",
                type, boardModel.Name, boxSize, order, boardArea));
        }


        /// <summary>
        /// Killer Sudoku and Mathdoku go to GenerateMathdokuKillerSudoku, whose result is returned;
        /// for every other type GeneratePlainSudoku runs and true is returned.
        /// </summary>
        public bool GeneratePuzzle(Difficulty difficultyRequired, Symmetry symmetry)
        {
            Console.WriteLine(String.Format("Entered generatePuzzle(): difficulty {0}, symmetry {1}", difficultyRequired, symmetry));

            this.difficultyRequired = difficultyRequired;
            this.symmetry = symmetry;

            // The public property keeps the requested value, while the private field may later be
            // replaced by a random pick in GeneratePlainSudoku.
            this.Symmetry = symmetry;

            // Start generating the puzzle based on the type
            if (type == SudokuType.KillerSudoku || type == SudokuType.Mathdoku)
                return GenerateMathdokuKillerSudoku();
            GeneratePlainSudoku();
            return true;
        }

        /// <summary>
        /// Makes up to ten attempts, each with a fresh MathdokuGenerator and a newly filled grid,
        /// and returns false once the tenth attempt is rejected.
        /// </summary>
        private bool GenerateMathdokuKillerSudoku()
        {
            int max_attempts = 10;
            int attempts = 0;
            // Allocated once and handed to every attempt; when an attempt succeeds this same array
            // becomes Puzzle.
            int[] failures = new int[boardArea];
            bool gen = false;

            while (true)
            {
                MathdokuGenerator mathdoku = new MathdokuGenerator(boardModel);

                int[] solution = FillBoard();
                attempts++;

                gen = mathdoku.generateMathdokuTypes(failures, solution, m_KSudokuMoves, difficultyRequired);
                if (gen)
                {
                    Puzzle = failures;
                    Solution = solution;
                    // Hints pair each index in m_KSudokuMoves, as it stands after
                    // generateMathdokuTypes, with its value from the solution.
                    Hints = m_KSudokuMoves.Select(i => new Data.Cell(i, Solution[i])).ToList();
                    return true;
                }

                if (attempts >= max_attempts)
                {
                    Console.WriteLine(String.Format("Attempts to generate a puzzle failed after {0} tries.", attempts));
                    return false;
                }
            }
        }

        /// <summary>
        /// Tries up to 20 fresh grids. A grid is kept only if its rated difficulty equals the
        /// requested one and CheckPuzzle accepts it. Otherwise the last grid stays, with its hints,
        /// and false is returned.
        /// </summary>
        private bool GeneratePlainSudoku()
        {
            // Set parameter to avoid too many iterations
            int max_attempts = 20;
            int attempts = 0;

            bool gen = false;

            // Check symmetry of board and override if random
            if (symmetry == Symmetry.RandomSym)
            {
                // Next(1, 8) yields 1 through 7, so the value cast to Symmetry is never 0.
                symmetry = (Symmetry)ControlledRandom.Random.Next(1, 8);
            }

            Console.WriteLine("SYMMETRY IS" + symmetry);

            // do while loop for the overall process
            while (true)
            {
                attempts++;

                // Generate a valid solution for the given puzzle
                Solution = FillBoard();
                // FillBoard returns null when the random solve finds no completion.
                if (Solution == null)
                {
                    continue;
                }

                // Generate a puzzle based off the puzzle from the solution and adding the symmetry
                Puzzle = InsertValues(Solution, difficultyRequired, symmetry);

                // This reads the last SolveBoard run, which is the final solve of Puzzle inside
                // InsertValues; InsertValues stops at any difficulty up to the target, so easier
                // results are rejected here and a new grid is tried.
                if (GetStatistics().difficulty == difficultyRequired)
                {
                    gen = CheckPuzzle(Puzzle, Solution);
                    if (gen) break;
                }

                // Check if max attempts has been reached to call off trying 
                // to solve the puzzle with the difficulty supplied
                if (attempts >= max_attempts)
                {
                    Console.WriteLine("Max iterations reached. Try again with different parameters!");
                    break;
                }
            }

            // Built from the most recent GetStatistics call, which is the one inside CheckPuzzle
            // whenever CheckPuzzle ran on the last attempt.
            Hints = m_KSudokuMoves.Select(i => new Data.Cell(i, Solution[i])).ToList();
            return gen;
        }

        private int[] RemoveValues(int[] solution, Difficulty required, Symmetry symmetry)
        {
            return solution;
        }

        /// <summary>
        /// Copies the clues for a cell and its symmetric cells from one board to another
        /// </summary>
        /// <param name="cell">the index to change in the board</param>        
        private int[] ChangeClues(int[] to, int cell, Symmetry type, int[] from)
        {
            int n = 1;
            // Eight slots cover the largest case, Fourway, which can return eight distinct cells.
            int[] idx = new int[8];

            n = GetSymmetricIndices(order, type, cell, idx);

            for (int i = 0; i < n; i++)
            {

                cell = idx[i];
                to[cell] = from[cell];
            }
            return to;
        }

        #region Symmetry check

        /// <summary>
        /// Writes the cell and its images under the symmetry into outer, with the cell itself
        /// first, and returns how many entries are valid; size is the side length and is also used
        /// as size * size for the cell count.
        /// </summary>
        private int GetSymmetricIndices(int size, Symmetry type, int index, int[] outer)
        {
            int len = 1;
            outer[0] = index;

            if (type == Symmetry.None)
            {
                return len;
            }

            int Y = boardModel.CellPosY(index);
            int X = boardModel.CellPosX(index);
            // On a 9-wide board, X = 2 gives X1 = 6 and X = 4 gives X1 = 4, so the middle column
            // mirrors onto itself.
            int X1 = size - X - 1; // Longitude Mirror                
            int Y1 = size - Y - 1; // Latitude Mirror

            switch (type)
            {               
                case Symmetry.Diagonal1:                   
                    Y = Y1;
                    X = X1;
                    outer[1] = boardModel.GetCellIndex(Y, X);
                    // When the image is the cell itself only one entry is reported, so callers
                    // never handle the same index twice.
                    len = outer[1] == outer[0] ? 1 : 2;
                    break;
                case Symmetry.Diagonal2:
                    outer[1] = boardModel.GetCellIndex(Y, X);
                    len = outer[1] == outer[0] ? 1 : 2;
                    break;
                case Symmetry.Central:
                    // Point reflection by index: on a 9x9 board index 0 maps to 80 and index 10 to
                    // 70, while index 40 maps to itself and len stays 1.
                    outer[1] = size * size - index - 1;
                    len = outer[1] == outer[0] ? 1 : 2;
                    break;
                case Symmetry.Spiral:
                    // On an odd board the centre cell, for example (4, 4) when size is 9, is its
                    // own image, so it alone is returned.
                    if (size % 2 == 1 && Y == X && X == (size - 1) / 2)
                    {
                        break;
                    }

                    len = 4;
                    outer[1] = boardModel.GetCellIndex(X1, Y1);
                    outer[2] = boardModel.GetCellIndex(Y, X1);
                    outer[3] = boardModel.GetCellIndex(Y1, X);
                    break;
                // All seven images are written first; the loop below then drops repeats.
                case Symmetry.Fourway:
                    outer[1] = boardModel.GetCellIndex(Y, X);
                    outer[2] = boardModel.GetCellIndex(X1, Y);
                    outer[3] = boardModel.GetCellIndex(Y, X1);
                    outer[4] = boardModel.GetCellIndex(X, Y1);
                    outer[5] = boardModel.GetCellIndex(Y1, X);
                    outer[6] = boardModel.GetCellIndex(X1, Y1);
                    outer[7] = boardModel.GetCellIndex(Y1, X1);

                    int j;
                    // Compacts unique indices to the front: outer[i] is kept only if it differs
                    // from all len entries kept so far, and since len never exceeds i no unread
                    // entry is overwritten. If outer[1] equals outer[0], len stays 1 and outer[2]
                    // is next compared only with outer[0].
                    for (int i = 1; i < 8; i++)
                    {
                        for (j = 0; j < len; j++)
                        {
                            if (outer[i] == outer[j])
                            {
                                break;
                            }
                        }
                        if (j >= len)
                        {
                            outer[len] = outer[i];
                            len++;
                        }
                    }
                    break;
                case Symmetry.LeftRight:
                    outer[1] = boardModel.GetCellIndex(X1, Y);
                    len = outer[1] == outer[0] ? 1 : 2;

                    break;
                // Any other symmetry value returns just the cell itself.
                default:
                    break;
            }

            return len;
        }
        #endregion

        #region Puzzle Solutions and inserting values

        /// <summary>
        /// Chooses clues in two passes over one random cell order: the first adds a clue group only
        /// where the partly deduced board is still blank, and the second adds further clue groups
        /// until the rated difficulty is at or below the requested one.
        /// </summary>
        private int[] InsertValues(int[] solution, Difficulty required, Symmetry symmetry)
        {
            int lastIndex = 0;
            int[] puzzle = new int[boardArea];
            int[] to = new int[boardArea];
            int[] seq = RandomSequence(boardArea);
            int i, cell;


            for (i = 0; i < boardArea; i++)
            {
                cell = seq[i];
                // Cells already settled in to, whether they are clues or were deduced from earlier
                // clues, are skipped.
                if (to[cell] == 0)
                {
                    // Remembers where in seq the last clue went, so the second pass continues from
                    // there and wraps round to the cells skipped before it.
                    lastIndex = i;
                    puzzle = ChangeClues(puzzle, cell, symmetry, solution);
                    to = ChangeClues(to, cell, symmetry, solution);
                    // DeduceValues fills into to every cell reachable by singles and hidden
                    // singles, so those cells do not become clues later in this pass.
                    DeduceValues(to); // Generate moves again to update board
                }
            }
            // Each round solves a copy of the current puzzle and rates it; if it is still too
            // hard, one more clue group is added and the round repeats.
            while (true)
            {
                SolveBoard(puzzle);
                statistics = GetStatistics();

                // Check if the difficulty changes with the new number of clues
                if (statistics.difficulty <= required)
                {
                    break;
                }
                // The scan starts at lastIndex and wraps with the modulo; with 81 cells and
                // lastIndex 70 it looks at seq[70..80] and then seq[0..69], taking the first
                // position whose cell is still blank.
                for (int i2 = lastIndex; i2 < lastIndex + boardArea; i2++)
                {
                    cell = seq[i2 % boardArea];
                    if (puzzle[cell] == 0)
                    {
                        puzzle = ChangeClues(puzzle, cell, symmetry, solution);
                        lastIndex = i2 % boardArea;
                        break;
                    }
                }
            }

            return puzzle;

        }

        /// <summary>
        /// Places a random permutation of 1..order into one group and lets the randomized solver
        /// complete the rest; the result is null when no completion is found.
        /// </summary>
        private int[] FillBoard()
        {
            // Set initial parameters
            m_currentValues = new int[boardArea];
            m_currentValues.Populate(0);
            int[] group;
            List<int> indices;

            group = GetRandomSequence();

            // The middle group of the list is used: with 27 groups that is index 13.
            indices = new List<int>(groups[groupsCount / 2]);

            for (int i = 0; i < order; i++)
            {
                m_currentValues[indices[i]] = group[i];
            }
            m_currentValues = SolveBoard(m_currentValues);
            return m_currentValues;
        }

        /// <summary>
        /// Returns 1..order in random order by a Fisher-Yates style shuffle: each step picks j
        /// below n, shrinks n and swaps positions j and n, so the last open slot is fixed every
        /// round.
        /// </summary>
        private int[] GetRandomSequence()
        {
            int size = this.order;
            int[] squence = new int[size];
            int len = squence.Length;

            for (int i = 1; i <= len; i++)
            {
                squence[i - 1] = i;
            }

            if (len == 1)
                return squence;

            int n = len, j = 0, temp = 0;

            for (int i = 0; i < len; i++)
            {
                j = ControlledRandom.Random.Next() % n;
                n--;
                temp = squence[j];
                squence[j] = squence[n];
                squence[n] = temp;
            }

            return squence;
        }

        /// <summary>
        /// Solves a copy of the board by deduction and, if needed, guessing with backtracking;
        /// returns the solved copy, or null when every guess path fails.
        /// </summary>
        private int[] SolveBoard(int[] boardValues, GuessingMode gMode = GuessingMode.Random)
        {
            // Working on a copy leaves the caller's array unchanged, which InsertValues relies on
            // when it solves its puzzle repeatedly.
            int[] vismonk = new int[boardValues.Length];

            for (int i = 0; i < boardValues.Length; i++)
            {
                var currentValue = boardValues[i];
                vismonk[i] = currentValue;
            }

            // Clears the previous run so the move log and stack describe only this solve.
            solverStateHistory.Clear();
            allMoves.Moves.Clear();
            moveTypes.Clear();

            // GetStatistics reads these two counts to rate this solve.
            statistics.filledCellsCount = boardValues.Count(x => x != 0);
            statistics.allCellsCount = boardValues.Length;

            MoveList deduced = DeduceValues(vismonk, gMode);

            // An empty list means deduction alone filled the board; the failure marker has one
            // entry, so it goes on to the stack and is popped there.
            if (deduced.Moves.Count == 0)
            {
                return vismonk;
            }
            
            solverStateHistory.Add(new State(this, deduced, 0, vismonk, allMoves, moveTypes));
            
            return TryGuesses(vismonk, gMode);            
        }


        private bool CheckPuzzle(int[] puzzle, int[] solution)
        {
            // A puzzle is rejected when no solution is found, when a supplied non-empty solution
            // differs from the solved board, or when solving needed any guess.
            int[] solved = SolveBoard(puzzle);

            if (solved == null)
            {
                Console.WriteLine("checkPuzzle: There is NO SOLUTION.\n");
                return false;
            }
            else if (solution.Length != 0 && !solved.SequenceEqual(solution))
            {
                Console.WriteLine("checkPuzzle: The SOLUTION DIFFERS from the one supplied.\n");
                return false;
            }

            statistics = GetStatistics();

            // The puzzle is accepted only if the solve used no guess, so accepted puzzles are
            // solved by singles and hidden singles alone.
            if (statistics.nGuesses > 0)
            {
                Console.WriteLine("checkPuzzle: There is MORE THAN ONE SOLUTION.\n");
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Builds a new Statistics from the current move log: it counts move types, refills
        /// m_KSudokuMoves, then computes a rating and the difficulty band for it.
        /// </summary>
        private Statistics GetStatistics()
        {
            Statistics stat = new Statistics();
            stat.order = order;
            stat.allCellsCount = statistics.allCellsCount;
            stat.filledCellsCount = statistics.filledCellsCount;
            // Without a guess this stays at the number of empty cells plus one.
            stat.firstGuessAt = stat.allCellsCount - stat.filledCellsCount + 1;
            stat.nGuesses = stat.nDeduces = stat.nSpots = stat.nSingles = 0;

            m_KSudokuMoves.Clear();

            for (int i = 0; i < allMoves.Moves.Count; i++)
            {
                Data.Cell p = allMoves.Moves[i];
                MoveType t = moveTypes[i];
                int pos = pairPos(p);
                switch (t)
                {
                    case MoveType.Single:
                        m_KSudokuMoves.Add(pos);
                        stat.nSingles++;
                        break;
                    case MoveType.HiddenSingle:
                        m_KSudokuMoves.Add(pos);
                        stat.nSpots++;
                        break;
                    case MoveType.Deduce:
                        stat.nDeduces++;
                        break;
                    case MoveType.Guess:
                        m_KSudokuMoves.Add(pos);
                        // Records how many single and hidden-single moves came before the first
                        // guess, plus one.
                        if (stat.nGuesses < 1) stat.firstGuessAt = stat.nSingles + stat.nSpots + 1;
                        stat.nGuesses++;
                        break;
                    case MoveType.Wrong:
                        break;
                    case MoveType.Result:
                        break;
                }
            }

            // Any guess gives float.MaxValue and thus Unlimited; otherwise the rating is nDeduces
            // plus the wage of the requested difficulty divided by order times the single moves,
            // minus the filled share. For order 9, Medium (1.8), 50 single moves and 31 of 81
            // cells filled: 1.8 / 9 * 50 - 0.383 is about 9.62, which is Hard; no call in this
            // class records Deduce moves.
            stat.rating = stat.nGuesses > 0 ? float.MaxValue : stat.nDeduces + Statistics.GetDifficultyWage(difficultyRequired) / stat.order * (stat.nSingles + stat.nSpots) - (float)stat.filledCellsCount / (float)stat.allCellsCount;
            stat.difficulty = CaluclateDifficulty(stat.rating);
            return stat;
        }

        /// <summary>
        /// Bands are checked in rising order: below 1.7 VeryEasy, below 2.7 Easy, below 4.6 Medium,
        /// below 10 Hard, below 20 Diabolical, anything else, float.MaxValue included, Unlimited.
        /// </summary>
        private Difficulty CaluclateDifficulty(float rating)
        {
            Difficulty difficulty = Difficulty.Unlimited;

            if (rating < 1.7)
            {
                difficulty = Difficulty.VeryEasy;
            }
            else if (rating < 2.7)
            {
                difficulty = Difficulty.Easy;
            }
            else if (rating < 4.6)
            {
                difficulty = Difficulty.Medium;
            }
            else if (rating < 10)
            {
                difficulty = Difficulty.Hard;
            }
            else if (rating < 20)
            {
                difficulty = Difficulty.Diabolical;
            }
            return difficulty;
        }

        /// <summary>
        /// Depth-first search over the stack: the top State's next untried guess is applied and the
        /// board deduced again; a dead end pops the state so the next guess of the state below is
        /// tried.
        /// </summary>
        private int[] TryGuesses(int[] currentBoard, GuessingMode gMode = GuessingMode.Random)
        {
            while (solverStateHistory.Count > 0)
            {
                var currentMoveList =
                    new MoveList(solverStateHistory.Last().guesses);
                var currentGuessIndex =
                    solverStateHistory.Last().guessNumber;

                // A state is finished when all its guesses were tried or it holds only the failure
                // marker whose Index is -1.
                if (currentGuessIndex >= currentMoveList.Moves.Count
                    ||
                        currentMoveList.Moves[0].Index == -1)
                {
                    solverStateHistory.RemoveAt(solverStateHistory.Count - 1);
                    if (solverStateHistory.Count != 0)
                    {
                        // After popping, the move log and its types are taken back from the new
                        // top state so statistics describe the surviving path.
                        allMoves.Moves.Clear();
                        moveTypes.Clear();
                        allMoves =
                            solverStateHistory.Last().moves;
                        moveTypes =
                            solverStateHistory.Last().moveTypes;
                    }


                    continue;
                }

                // The counter is advanced before the guess is applied, so a later return to this
                // state resumes with the following guess.
                solverStateHistory
                    .Last()
                    .guessNumber = currentGuessIndex + 1;

                currentBoard = solverStateHistory.Last().values;

                Data.Cell p =
                    currentMoveList.Moves[currentGuessIndex];

                ProceedMove(currentBoard, p, MoveType.Guess);

                currentMoveList = DeduceValues(currentBoard, gMode);

                if (currentMoveList.Moves.Count == 0)
                {
                    // No further guesses needed means this board was filled completely.
                    return currentBoard;
                }

                // Pushed even when deduction failed; the failure marker is then popped on the next
                // pass.
                solverStateHistory.Add(new State(this,
                    currentMoveList, 0,
                    currentBoard, allMoves, moveTypes));
            }
            // The stack ran empty, so no guess path reached a full board.
            return null;
        }
        #endregion

        #region Move logic
        /// <summary>
        /// Places the first empty cell, by index, that has a single candidate and reports whether a
        /// move was made; validCellValues must already describe boardValues.
        /// </summary>
        private bool NakedSingle(int[] boardValues)
        {
            for (int i = 0; i < boardArea; i++)
            {
                if (boardValues[i] != 0)
                    continue;

                List<int> val = validCellValues[i];

                if (val.Count == 1)
                {
                    ProceedMove(boardValues, new Data.Cell(i, val.First()), MoveType.Single);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks in each group for a still-needed digit that only one cell of the group can take,
        /// places the first one found and returns true.
        /// </summary>
        private bool HiddenSingle(int[] boardValues)
        {
            for (int i = 0; i < groupsCount; i++)
            {
                int[] indices = groups[i];
                List<int> required_values = requiredGroupValues[i];
                if (required_values.Count == 0)
                    continue;

                foreach (int val in required_values)
                {
                    MoveList moves = new MoveList{};
                    for (int j = 0, index = 0; j < groupSize; j++)
                    {
                        index = indices[j];
                        if (validCellValues[index].Contains(val))
                        {
                            moves.Moves.Add(new Data.Cell(index, val));
                        }
                    }
                    if (moves.Moves.Count != 1)
                        continue;
                    Data.Cell p = moves.Moves.First();

                    ProceedMove(boardValues, p, MoveType.HiddenSingle);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds candidates and repeats passes that place naked and hidden singles; when a pass
        /// places no hidden single it returns the smallest set of guesses found, the failure marker
        /// on a contradiction, or an empty list.
        /// </summary>
        private MoveList DeduceValues(int[] boardValues, GuessingMode gMode = GuessingMode.Random)
        {
            SetUpValueRequirements(boardValues, order);

            while (true)
            {
                bool stop = true;
                int max = 0;
                MoveList bestMoves = new MoveList(){};

                // Loop through the cells that have no value
                for (int i = 0; i < boardArea; i++)
                {
                    if (boardValues[i] != 0)
                        continue;

                    List<int> valIntersection = validCellValues[i];

                    MoveList poss = new MoveList();
                    // A blank cell with no candidates is a contradiction, reported through the
                    // marker from SolutionFailed.
                    if (valIntersection.Count == 0)
                    {
                        MoveList l05 = SolutionFailed();
                        return l05;
                    }
                    if (valIntersection.Count == 1)
                    {
                        // ProceedMove updates the candidates at once, so later cells in this loop
                        // already see this placement.
                        ProceedMove(boardValues, new Data.Cell(i, valIntersection.First()), MoveType.Single);
                        continue;
                    }

                    // if there are any cells with more intersections, add to the list and increment cell
                    if (valIntersection.Count > 1)
                    {
                        foreach (int val in valIntersection)
                        {
                            poss.Moves.Add(setPair(i, val));
                        }
                        // Keeps the cell with the fewest candidates as the guess set, since fewer
                        // branches mean less backtracking.
                        if (bestMoves.Moves.Count == 0 || poss.Moves.Count < bestMoves.Moves.Count)
                        {
                            bestMoves = new MoveList(poss);
                            max = 1;
                        }
                        else
                        if (poss.Moves.Count == bestMoves.Moves.Count)
                        {
                            // Ties are broken randomly in Random mode; max is reset to 1 on each
                            // new best, so the first tie always replaces it (Next() % 1 is 0), the
                            // second does with chance 1/2, the third 1/3.
                            if (gMode == GuessingMode.Random)
                            {
                                if (ControlledRandom.Random.Next() % max == 0)
                                {
                                    bestMoves = poss;
                                }
                                max++;
                            }
                        }
                    }
                }
                
                // Group pass: a needed digit with no possible cell is a contradiction, and one
                // with a single possible cell is a hidden single.
                for (int g = 0; g < groupsCount; g++)
                {
                    int[] group;
                    group = groups[g];

                    List<int> requiredValues = requiredGroupValues[g];
                    if (requiredValues.Count == 0)
                        continue;

                    int idx;
                    foreach (int requiredValue in requiredValues)
                    {
                        MoveList moves = new MoveList(){};
                        for (int j = 0; j < groupSize; j++)
                        {
                            idx = group[j];
                            if (validCellValues[idx].Contains(requiredValue))
                            {
                                moves.Moves.Add(new Data.Cell(idx, requiredValue));
                            }
                        }
                        if (moves.Moves.Count == 0)
                        {
                            MoveList l06 = SolutionFailed();
                            return l06;
                        }

                        if (moves.Moves.Count == 1)
                        {
                            Data.Cell only_move = moves.Moves.First();

                            ProceedMove(boardValues, only_move, MoveType.HiddenSingle);
                            // A hidden single may create new singles, so another full pass is run.
                            stop = false;

                        }
                        else if (stop)
                        {
                            // Only while no hidden single has been found in this pass may a
                            // group's possible cells for a digit compete as the guess set.
                            if (bestMoves.Moves.Count == 0 || moves.Moves.Count < bestMoves.Moves.Count)
                            {
                                bestMoves = new MoveList(moves);
                                max = 1;

                            }
                            else
                            if (moves.Moves.Count == bestMoves.Moves.Count)
                            {
                                if (gMode == GuessingMode.Random)
                                {
                                    if (ControlledRandom.Random.Next() % max == 0)
                                    {
                                        bestMoves = new MoveList(moves);
                                    
                                    }
                                    max++;
                                }

                            }
                        }
                    }
                }

                // Nothing was placed in the group pass; an empty bestMoves means no blank cell had
                // several candidates, which SolveBoard and TryGuesses treat as solved.
                if (stop)
                {
                    MoveList movesBest = new MoveList(bestMoves);

                    if (gMode == GuessingMode.Random)
                    {
                        // Shuffles the guess order so TryGuesses tries the candidates in random
                        // order.
                        int[] modeAccum = RandomSequence(bestMoves.Moves.Count);
                        bestMoves.Moves.Clear();
                        for (int i = 0; i < movesBest.Moves.Count; i++)
                        {
                            bestMoves.Moves.Add(movesBest.Moves[(modeAccum[i])]);
                        }
                    }

                    return bestMoves;
                }
            }
        }

        /// <summary>
        /// The third argument is the move type logged next to the move; the value is written and
        /// the candidate lists updated.
        /// </summary>
        private void ProceedMove(int[] boardValues, Data.Cell move, MoveType hiddenSingle)
        {
            allMoves.Moves.Add(move);
            moveTypes.Add(hiddenSingle);

            boardValues[move.Index] = move.Value;

            UpdateValueRequirements(boardValues, move);
        }

        /// <summary>
        /// Returns 0..size-1 shuffled the same way as GetRandomSequence; for size 0 or 1 the
        /// unshuffled array is returned.
        /// </summary>
        private int[] RandomSequence(int size)
        {
            int[] sequence = new int[size];
            int n;
            int j;
            int tmp;

            if (sequence.Length == 0)
                return sequence;

            for (int i = 0; i < size; i++)
            {
                sequence[i] = i;
            }

            if (size == 1)
                return sequence;


            n = size;
            j = 0;
            tmp = 0;

            for (int i = 0; i < size; i++)
            {
                j = ControlledRandom.Random.Next() % n;
                n--;
                tmp = sequence[j];
                sequence[j] = sequence[n];
                sequence[n] = tmp;
            }
            return sequence;
        }

        /// <summary>
        /// A one-entry list whose Cell has Index -1 marks failure: its count keeps SolveBoard from
        /// taking it as solved, and TryGuesses pops it on sight.
        /// </summary>
        private MoveList SolutionFailed()
        {
            MoveList moves = new MoveList();
            moves.Moves.Add(new Data.Cell());
            return moves;
        }

        private Data.Cell setPair(int p, int v)
        {
            return new Data.Cell(p, v);
        }

        private int pairPos(Data.Cell x)
        {
            return x.Index;
        }
        private int pairVal(Data.Cell x)
        {
            return x.Value;
        }


        /// <summary>
        /// Clears the placed cell's candidates and drops its value from the required list and from
        /// the candidates of every cell of each group containing it. Each list holds a digit at most
        /// once, since it comes from Except, so one Remove is enough.
        /// </summary>
        private void UpdateValueRequirements(int[] boardValues, Data.Cell cell)
        {
            // Set required possible values for a Cell
            validCellValues[cell.Index] = new List<int>();
            
            for (int i = 0; i < groupsCount; i++)  // Loop through all groups of rows, columns and boxes
            {
                // Gets the required values for the row, column or box
                var indexes = new List<int>(requiredGroupValues[i]);
                // Gets the cell indexes of the row, column or box
                int[] k = groups[i];
                // Change the required values if the source index is within the indexes
                if (k.Contains(cell.Index))
                {
                    indexes.Remove(boardValues[cell.Index]);
                    foreach (int j in k) validCellValues[j].Remove(boardValues[cell.Index]);
                }                
                // A new list is stored rather than the old one edited, so DeduceValues can keep
                // enumerating the list it read while ProceedMove runs inside that loop.
                requiredGroupValues[i] = new List<int>(indexes);
            }
        }

        /// <summary>
        /// Initializes the required group values based on values that are not selected
        /// and the possible values of each empty cell.
        /// Generates a dictionary that contains the group and list of required values 
        /// for each group.
        /// </summary>
        private void SetUpValueRequirements(int[] boardValues, int order)
        {
            // Digits run from 1 to order.
            List<int> validDigits = new List<int>();

            for (int i = 1; i <= order; i++)
            {
                validDigits.Add(i);
            }

            requiredGroupValues = new Dictionary<int, List<int>>(groupsCount);
            for (int i = 0; i < groupsCount; i++)  // Loop through all groups of rows, columns and boxes
            {
                int[] k = groups[i];
                List<int> usedValues = new List<int>();
                for (int j = 0; j < groupSize; j++)  // Loop through all indexes in the group
                {
                    int index = k[j];
                    int val = boardValues[index];
                    // Both 0 and -1 count as empty, so neither is treated as a used digit.
                    if (val != -1 && val != 0)
                        usedValues.Add(val);
                }
                // A row holding 3, 5 and 8 on a 9-order board still needs 1, 2, 4, 6, 7 and 9.
                requiredGroupValues[i] = validDigits.Except(usedValues).ToList();
            }

            validCellValues = new Dictionary<int, List<int>>(order);
            for (int c = 0; c < boardArea; c++)
            {
                if (boardValues[c] == -1 || boardValues[c] != 0)
                {
                    validCellValues[c] = new List<int>();
                    continue;
                }

                List<int> intersections = null;

                for (int i = 0; i < groupsCount; i++)
                {
                    int[] k = groups[i];
                    // Candidates are the digits needed by every group containing the cell: row
                    // needs {1,4,7}, column {4,7,9}, box {2,4,7} give {4,7}; a cell in no group
                    // gets an empty list.
                    if (k.Contains(c))
                    {
                        if (intersections == null)
                            intersections = requiredGroupValues[i];
                        else
                            intersections = intersections.Intersect(requiredGroupValues[i]).ToList();
                    }
                }

                // A copy is stored so that removing candidates from one cell cannot change a
                // group's list of needed digits.
                validCellValues[c] = intersections == null ? new List<int>() : new List<int>(intersections);
            }
        }

        #endregion
    }

    /// <summary>
    /// An ordered list of candidate placements, used both as guess sets and as the solver's move
    /// log.
    /// </summary>
    public class MoveList
    {
        public List<Data.Cell> Moves = new List<Data.Cell>();

        /// <summary>
        /// The new list holds the same Cell objects as the source, so only the list itself is
        /// separate.
        /// </summary>
        public MoveList(MoveList guesses)
        {
            this.Moves = new List<Data.Cell>(guesses.Moves);
        }

        public MoveList()
        {
            this.Moves = new List<Data.Cell>();
        }
    }
}
