namespace ZALDATO.Bike
{
    /// <summary>
    /// Finds a byte pattern, such as the AD DA frame prefix, in a received chunk.
    /// </summary>
    public static class HeaderSearch
    {
        /// <summary>
        /// Index of the first occurrence of pattern in data, or -1 when it is absent.
        /// </summary>
        public static int Locate(byte[] data, byte[] pattern)
        {
            for (int i = 0; i + pattern.Length <= data.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
