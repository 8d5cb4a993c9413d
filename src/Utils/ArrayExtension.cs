/*
 * Overwrites every element of an array with one value, in place.
 */
namespace SudokuGenerator.Utils
{
	static class ArrayExtension
	{
		public static void Populate<T>(this T[] arr, T value)
		{
			for (int i = 0; i < arr.Length; i++)
			{
				arr[i] = value;
			}
		}
	}
}
