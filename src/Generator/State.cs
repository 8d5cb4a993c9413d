namespace SudokuGenerator.Generator
{
    using System.Collections.Generic;

    /// <summary>
    /// One branch point of the backtracking solver: the candidate moves still to try, and the
    /// board and move log as they were when the branch was made. The board and log are kept as
    /// copies and every read returns a new copy, so later branches cannot change a stored state.
    /// </summary>
    class State
    {
        private int[] m_values;
        private MoveList m_moves;
        private List<MoveType> m_moveTypes;

        public MoveList guesses { get; }
        public int guessNumber { get; set; }
        public int[] values => (int[])m_values.Clone();
        public MoveList moves => new MoveList(m_moves);
        public List<MoveType> moveTypes => new List<MoveType>(m_moveTypes);

        public State(SudokuBoard board, MoveList guesses, int guessNumber, int[] values, MoveList moves, List<MoveType> moveTypes)
        {
            this.guesses = new MoveList(guesses);
            this.guessNumber = guessNumber;
            m_values = (int[])values.Clone();
            m_moves = new MoveList(moves);
            m_moveTypes = new List<MoveType>(moveTypes);
        }
    }
}
