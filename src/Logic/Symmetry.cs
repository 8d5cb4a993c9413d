/*
 * Symmetry choices, with None first and End last, around seven named patterns.
 */
namespace SudokuGenerator.Logic
{
    public enum Symmetry
    {
        None, RandomSym, Diagonal1, Diagonal2, Central, LeftRight, Spiral, Fourway, End
    }
}
