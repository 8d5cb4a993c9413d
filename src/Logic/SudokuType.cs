/*
 * Nine puzzle variants passed to the API, followed by EndSudokuTypes, which closes the list.
 */
namespace SudokuGenerator.Logic
{
    public enum SudokuType
    {
        Plain,
        Diagonal,
        Jigsaw,
        Samurai,
        TinySamurai,
        Roxdoku,
        Aztec,
        Mathdoku,
        KillerSudoku,
        EndSudokuTypes
    }
}
