/*
 * Three game kinds: Sudoku, Ruxdoku and SudokuCustom.
 */
namespace SudokuGenerator.Logic
{
    internal enum GameType
    {
        Sudoku, Ruxdoku, SudokuCustom
    }
}
