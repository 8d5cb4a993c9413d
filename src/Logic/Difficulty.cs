/*
 * Six difficulty levels, declared from VeryEasy through Diabolical, then Unlimited.
 */
namespace SudokuGenerator.Logic
{
    public enum Difficulty
    {
        VeryEasy, Easy, Medium, Hard, Diabolical, Unlimited
    }
}
