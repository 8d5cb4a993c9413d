/*
 * Three structure kinds: Sudoku groups, Roxdoku groups and Clique.
 */
namespace SudokuGenerator.Logic
{
    internal enum StructureType
    {
        SudokuGroups, RoxdokuGroups, Clique
    }
}
