namespace TordeLio.OBTARO.Common.Utils
{
    /// <summary>
    /// Shared texts: the default result messages, and the pieces of the formula syntax
    /// ([Entity].[Attr] operands, "formula;message" validation entries).
    /// </summary>
    public static class StringUtils
    {
        public static readonly string MsgSucceeded = "Succeeded";

        public static readonly string MsgFailed = "Failed";

        public static readonly string UnderScoreStr = "_";

        public static readonly string DotStr = ".";

        public static readonly string PropertyBeginIndicator = "[";

        public static readonly string PropertyEndIndicator = "]";

        public static readonly string DoubleQuoteStr = "\"";

        /// <summary>
        /// Separates a custom validation formula from its message ("formula;message").
        /// </summary>
        public static readonly string FormulaAndMsgSeparatorStr = ";";
    }
}
