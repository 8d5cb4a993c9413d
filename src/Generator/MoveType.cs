/*
 * Seven labels, from Single to Result, naming kinds of move.
 */
namespace SudokuGenerator.Generator
{
    internal enum MoveType
    {
        Single, HiddenSingle, Spot, Guess, Wrong, Deduce, Result
    }
}
