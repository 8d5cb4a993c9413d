/*
 * Bit flags for four sides; TAKEN combines all four (15), ALONE none.
 */
namespace SudokuGenerator.Data
{
    internal enum Direction
    {
        ALONE = 0,
        N = 1, E = 2, S = 4, W = 8,
        TAKEN = N | E | S | W,
    }
}
