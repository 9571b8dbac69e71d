namespace Map
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// The element at the index, or the last one when the index is past the end; default for a
        /// null or empty array.
        /// </summary>
        public static T GetFromLengthSafeIndex<T>(this T[] array, int index)
        {
            if (array == null || array.Length == 0)
            {
                return default;
            }
            return array[System.Math.Min(System.Math.Max(index, 0), array.Length - 1)];
        }
    }
}
