/*
 * Array helpers that treat a null array the same as an empty one.
 */
namespace Daldevel.Utils
{
    public static class ArrayUtils
    {
        public static string[] Empty => [];

        public static bool IsNullOrEmpty<T>(T[] array)
        {
            return array == null || array.Length == 0;
        }
    }
}
