/*
 * Five cage operators: NoOperator plus the four arithmetic operations.
 */
namespace SudokuGenerator.Logic
{
    public enum CageOperator
    {
        NoOperator,
        Divide,
        Subtract,
        Multiply,
        Add
    }
}
