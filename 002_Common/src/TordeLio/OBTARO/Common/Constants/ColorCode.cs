namespace TordeLio.OBTARO.Common.Constants
{
    /// <summary>
    /// Colour of an attribute value as kept in a reading's ColorCodeDict (as a byte); the grid
    /// shows 4 orange, 5 blue, 6 green and 7 brown.
    /// </summary>
    public enum ColorCode : byte
    {
        COLOR_RULE_BASED = 4,
        BLUE = 5,
        COLOR_CF = 6,
        COLOR_INTERPOLATION = 7
    }

    public static class ReadingTimeConstants
    {
        /// <summary>
        /// ReadingTime of a reading taken in the field ("black ink").
        /// </summary>
        public const string BLACK_INK = "B";
    }
}
