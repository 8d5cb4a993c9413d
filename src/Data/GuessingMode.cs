/*
 * Two-value setting, Random or NotRandom, for the guessing mode.
 */
namespace SudokuGenerator.Data
{
    public enum GuessingMode
    {
        Random,
        NotRandom
    }
}
