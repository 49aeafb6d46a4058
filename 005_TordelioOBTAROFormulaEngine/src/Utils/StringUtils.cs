/*
 * Holds the exception texts the engines throw, each starting with "Engine:", and the characters
 * that the encoding scan depends on.
 */
using System;






namespace Tordelio.OBTARO.FormulaEngine.Utils

{
    public class StringUtils

    {

        #region ErrorMessages

        /// <summary>
        /// ValidateFunctionName appends the offending token to this text.
        /// </summary>
        public static readonly string FunctionValidationMsg = "Engine: Unsupported function: ";

        public static readonly string EmptyExpressionMsg = "Engine: Empty Expression Exception";

        public static readonly string InvalidSyntaxMsg = "Engine: Invalid syntax Exception";

        public static readonly string OperationNotSupportedMsg = "Engine: Unsupported operation Exception";

        public static readonly string InvalidParamFormatMsg = "Engine: Invalid Parameter Format Exception";

        public static readonly string InvalidParamCharacterMsg = "Engine: Invalid character in parameter name";

        public static readonly string MissingContextParamMsg = "Engine: Invalid/Missing Parameter in context";

        public static readonly string NumberFormatExceptionMsg = "Engine: Number Format Exception";


        /// <summary>
        /// BaseFormulaEngine.IsValid removes every occurrence of this from formulas before
        /// validation.
        /// </summary>
        public static readonly string SingleSpaceStr = " ";

        public static readonly char ReplacementChar = ';';

        /// <summary>
        /// The bracket, underscore and dot characters drive the rewrite of "[obj].prop" into
        /// "[obj_prop]", so changing them changes which references are encoded and which context
        /// aliases are added.
        /// </summary>
        public static readonly char SquareBracketOpenChar = '[';

        public static readonly char SquareBracketCloseChar = ']';

        public static readonly char UnderScoreChar = '_';

        public static readonly char DotChar = '.';

        #endregion
    }

}
