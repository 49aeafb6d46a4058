/*
 * Checks and normalises a formula, then passes it to ExpressionPipeline for evaluation through
 * NCalc. EvaluateToObject stores the context and calls IsValid. IsValid strips spaces and "Math.",
 * rewrites each "[obj].prop" reference into "[obj_prop]", then splits the text into tokens. Each
 * token must be a bracketed name, a number, a constant, "null" or a known function. The normalised
 * text kept in ExpressionWorkingCopy is what gets evaluated, not the caller's string. Subclasses
 * supply typed results by overriding EvaluateToBoolean or EvaluateToDecimal, and may first replace
 * null context values through HandleNulls according to Options.
 */
using NCalc;

using System;

using System.Collections.Generic;


using Tordelio.OBTARO.FormulaEngine.Interfaces;

using Tordelio.OBTARO.FormulaEngine.Impl;

using System.Linq;

using System.Text.RegularExpressions;

using Tordelio.OBTARO.FormulaEngine.Utils;



namespace Tordelio.OBTARO.FormulaEngine.Base

{
    internal class BaseFormulaEngine : IFormulaEngine

    {

        /// <summary>
        /// Characters that split a formula into tokens for validation. '&amp;' is in this list,
        /// so "&amp;&amp;" is split away from its neighbouring operands; IsValid still lets through
        /// tokens that start with "&amp;&amp;" or "||".
        /// </summary>
        private static char[] Operators = { '!', '%', '^', '&', '*', '(', ')', '-', '+', '=', '{', '}', '|', '/', ';', ':', '\"', '\'', '?', '<', '>', ',' };

        private Expression exp;

        /// <summary>
        /// One pipeline belongs to each engine instance and is reused for every evaluation it runs.
        /// </summary>
        private ExpressionPipeline bridge = new ExpressionPipeline();

        public NullHandlingOptions Options { get; set; }

        private static HashSet<char> FunctionNameViolaters { get; set; }

        /// <summary>
        /// Holds the raw text from the last IsValid call that had a non-empty expression, before
        /// any normalisation.
        /// </summary>
        protected string ExpressionBackupCopy { get; set; }

        /// <summary>
        /// Holds the normalised text from the last IsValid call. EvaluateToObject evaluates this
        /// instead of its own argument, so IsValid must run first within the same call.
        /// </summary>
        private string ExpressionWorkingCopy { get; set; }

        /// <summary>
        /// Holds the normalised text of the last expression taken as new; ComputationFormulaEngine
        /// sets it to empty after a failed evaluation.
        /// </summary>
        protected string PreviousExpression { get; set; }

        /// <summary>
        /// EvaluateToObject sets this before validation so that EncodeVariableName can add
        /// underscore-named aliases to it. A direct IsValid call uses whatever context the last
        /// evaluation stored, or none.
        /// </summary>
        private IDictionary<string, object> context { get; set; }

        /// <summary>
        /// Runs once, before the type is first used, and fills FunctionNameViolaters.
        /// </summary>
        static BaseFormulaEngine()

        {

            List<char> list = new List<char>();

            list.Add('!');

            list.Add('@');

            list.Add('#');

            list.Add('$');

            list.Add('%');

            list.Add('^');

            list.Add('*');

            list.Add('(');

            list.Add(')');

            list.Add('-');

            list.Add('+');

            list.Add('&');

            list.Add('=');

            list.Add('{');

            list.Add('}');

            list.Add('|');

            list.Add('\\');

            list.Add('/');

            list.Add(':');

            list.Add(',');

            list.Add('\"');

            list.Add('\'');

            list.Add('?');

            list.Add('<');

            list.Add('>');



            FunctionNameViolaters = new HashSet<char>();



            foreach (var item in list)

            {

                FunctionNameViolaters.Add(item);

            }

        }



        /// <summary>
        /// Returns true when every token is accepted. A token that is not a bracketed name, number,
        /// constant, "null" or the days_from_lastreading marker goes to ValidateFunctionName, which
        /// throws for unknown names, so an unknown identifier ends in an exception rather than
        /// false. For example, "Math.Abs([a])" becomes "Abs([a])" and splits into "Abs", "[a]" and
        /// "".
        /// </summary>
        public virtual bool IsValid(string expression)

        {

            if (!String.IsNullOrEmpty(expression))

            {

                ExpressionBackupCopy = expression;

                // Spaces are removed everywhere, including inside brackets and quoted text, so "[a
                // b]" becomes "[ab]".
                expression = expression.Replace(StringUtils.SingleSpaceStr, String.Empty);

                // Dropping the "Math." prefix means that "Math.Sqrt" is checked and evaluated as
                // the plain name "Sqrt".
                expression = expression.Replace("Math.", String.Empty);

                // Encoding must come after space removal, because the scan only encodes a ']' that
                // is immediately followed by '.'.
                expression = EncodeVariablesToNCalc(expression);

                ExpressionWorkingCopy = expression;

            }

            // Text in single quotes is a string literal, not a token to check.
            string[] argData = Regex.Replace(expression, "'[^']*'", "''").Split(Operators);

            for (int j = 0; j < argData.Length; j++)

            {

                // '[' and ']' are not separators, so an encoded name such as "[Well_Rate]" stays
                // one token. '.' is not a separator either, so "1.5" stays one number token. Empty
                // tokens come from adjacent separators such as ")*".
                if (!String.IsNullOrEmpty(argData[j]) && !argData[j].StartsWith("&&") && !argData[j].StartsWith("||") && !ValidateVariable(argData[j]) && !argData[j].ToLower().Contains("days_from_lastreading") && !ValidateFunctionName(argData[j]))

                {

                    return false;

                }

            }

            return true;

        }



        /// <summary>
        /// Scans left to right. On '[' it records the start and moves to the matching ']'; if that
        /// ']' is followed by '.', EncodeVariableName folds the property into the brackets. The
        /// rewrite keeps the string length (the dot becomes '_' and the ']' moves to the end of the
        /// name), so the length read once at the start stays valid. Example: "[Well].Rate*2"
        /// becomes "[Well_Rate]*2", while "[a]+[b]" is left unchanged.
        /// </summary>
        private string EncodeVariablesToNCalc(string exp)

        {

            int i = 0;

            int start = -1;

            int index = 0;

            int length = exp.Length;

            while (i < length)

            {

                if (exp[i] == StringUtils.SquareBracketOpenChar)

                {

                    start = i;

                    // Leaves i on the ']' so that the next pass takes the closing-bracket branch.
                    while (exp[i] != StringUtils.SquareBracketCloseChar)

                    {

                        i++;

                    }

                }

                else if (exp[i] == StringUtils.SquareBracketCloseChar)

                {

                    if ((i + 1) < length && exp[i + 1] == StringUtils.DotChar)

                    {

                        index = i;

                        exp = EncodeVariableName(exp, start, index);

                        // Resumes just past the new ']', which lies after the old one because the
                        // name only grew to its right, so the encoded name is not scanned again.
                        if (exp.IndexOf(StringUtils.SquareBracketCloseChar, index) != -1)

                        {

                            i = exp.IndexOf(StringUtils.SquareBracketCloseChar, index);

                            i++;

                        }

                        else

                        {

                            i++;

                        }

                    }

                    else

                    {

                        i++;

                    }

                }

                else

                {

                    i++;

                }

            }

            return exp;

        }



        /// <summary>
        /// Accepts a token wrapped in square brackets, anything decimal.TryParse reads under the
        /// current culture, a name in ExpressionFunctions.SystemConstants, or "null" in any case. A
        /// bare name such as "rate" is rejected here.
        /// </summary>
        private bool ValidateVariable(string name)

        {

            decimal x = -1M;

            try

            {

                if (!String.IsNullOrEmpty(name) && name[0] == StringUtils.SquareBracketOpenChar && name[name.Length - 1] == StringUtils.SquareBracketCloseChar)

                    return true;

                if (decimal.TryParse(name, out x))

                    return true;

                if (CheckIfMathConstant(name))

                    return true;

                if (name.ToLower().Equals("null"))

                    return true;

                return false;

            }

            catch

            {

                return false;

            }

        }



        private bool CheckIfMathConstant(string name)

        {

            try

            {

                if (ExpressionFunctions.SystemConstants.Contains(name))

                    return true;

                return false;

            }

            catch

            {

                return false;

            }

        }



        /// <summary>
        /// mid is the index of ']', and the property runs from the '.' after it for as long as
        /// ValidVariableCharater allows. Trace for "[Well].Rate*2": start is 0 and mid is 5; the
        /// loop stops at '*' with i at 11, giving objectName "Well", propertyName "Rate" and the
        /// result "[Well_Rate]*2". Further dots are kept, so "[a].b.c" gives "[a_b.c]".
        /// </summary>
        private string EncodeVariableName(string exp, int start, int mid)

        {

            string str = String.Empty;

            string objectName = String.Empty, propertyName = String.Empty;

            int i = mid + 1;

            while (i < exp.Length && ValidVariableCharater(exp[i], i)) i++;

            objectName = exp.Substring(start + 1, mid - start - 1);

            propertyName = exp.Substring(mid + 2, i - mid - 2);

            str = objectName + StringUtils.UnderScoreChar + propertyName;

            // Only this occurrence is rewritten; later references are reached by the scan.
            exp = exp.Substring(0, start) + StringUtils.SquareBracketOpenChar.ToString() + str + StringUtils.SquareBracketCloseChar.ToString() + exp.Substring(i);

            // When the context holds the value under its dotted key, the same value is also added
            // under the underscore name so that the rewritten reference can find it; an existing
            // entry with that name is kept. This writes into the dictionary the caller passed, or
            // into the copy HandleNulls made.
            if (context != null)

            {

                var key = StringUtils.SquareBracketOpenChar + objectName + StringUtils.SquareBracketCloseChar + StringUtils.DotChar + propertyName;

                if (context.ContainsKey(key))

                {

                    if (!context.ContainsKey(objectName + StringUtils.UnderScoreChar + propertyName))

                        context.Add(objectName + StringUtils.UnderScoreChar + propertyName, context[key]);

                }

            }



            return exp;

        }



        /// <summary>
        /// index is the position in the whole formula. EncodeVariableName always passes a position
        /// after ']', so only the second rule applies there: letters, digits, '_' and '.'.
        /// </summary>
        private bool ValidVariableCharater(char ch, int index)

        {

            if (index == 0)

            {

                if ((ch < 'A' || ch > 'Z') && (ch < 'a' || ch > 'z'))

                    return false;

            }

            if (index > 0)

            {

                if (ch == '_' || ch == '.' || (ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9'))

                    return true;

            }



            return false;

        }



        /// <summary>
        /// Compares the name case-insensitively against the ExpressionFunctions.Functions keys. For
        /// an unknown name it throws, appending the token to FunctionValidationMsg, instead of
        /// returning false, so the method yields true whenever it returns.
        /// </summary>
        private bool ValidateFunctionName(string FunctionName)

        {

            if (!ExpressionFunctions.Functions.Keys.Cast<string>().Select(x => x.ToLower()).Contains(FunctionName.ToLower()))

            {

                throw new Exception(StringUtils.FunctionValidationMsg + FunctionName);

            }

            return true;

        }



        /// <summary>
        /// The context must be stored before IsValid runs, because encoding adds aliases to it.
        /// After validation the argument is replaced by the normalised working copy, and that text,
        /// the context and isFromStoptotal are passed to the pipeline.
        /// </summary>
        public virtual object EvaluateToObject(string Expression, IDictionary<string, object> context, Boolean isFromStoptotal = true)

        {

            bool IsNewExpression = true;

            if (String.IsNullOrEmpty(Expression))

            {

                throw new Exception(StringUtils.EmptyExpressionMsg);

            }

            this.context = context;

            if (!IsValid(Expression))

            {

                throw new Exception(StringUtils.InvalidSyntaxMsg);

            }

            else

            {

                Expression = ExpressionWorkingCopy;

                if (exp != null && PreviousExpression.Equals(Expression))

                {

                    IsNewExpression = false;

                }

                else

                {

                    IsNewExpression = true;

                    PreviousExpression = Expression;

                }

            }



            return bridge.ExecuteExpression(Expression, context, IsNewExpression, exp, isFromStoptotal);

        }



        /// <summary>
        /// Throws here; ValidationFormulaEngine overrides this method.
        /// </summary>
        public virtual bool EvaluateToBoolean(string Expression, IDictionary<string, object> context, Boolean shouldHandleNulls = true)

        {

            throw new NotSupportedException(StringUtils.OperationNotSupportedMsg);

        }



        /// <summary>
        /// Throws here; ComputationFormulaEngine overrides this method.
        /// </summary>
        public virtual decimal EvaluateToDecimal(string Expression, IDictionary<string, object> context, Boolean isFromStoptotal = true)

        {

            throw new NotSupportedException(StringUtils.OperationNotSupportedMsg);

        }



        /// <summary>
        /// Returns a new dictionary in which each null value becomes 0 for NullAsZero or
        /// -2147483648 for Int32MinValue; the caller's dictionary is left untouched. For None, any
        /// other option, or a null or empty context, it returns the input as it is. Example: {a:
        /// null, b: 5} with NullAsZero gives {a: 0M, b: 5}. The copy uses the default key comparer,
        /// so a case-insensitive comparer on the input is not carried over.
        /// </summary>
        protected IDictionary<string, object> HandleNulls(IDictionary<string, object> context)

        {

            IDictionary<string, object> tempContext = null;

            int Int32MinValue = Int32.MinValue;

            if (Options != NullHandlingOptions.None)

            {

                decimal? NullValue = null;

                if (Options == NullHandlingOptions.NullAsZero)

                {

                    NullValue = new Decimal(0);

                }

                else if (Options == NullHandlingOptions.Int32MinValue)

                {

                    NullValue = (Decimal)Int32MinValue;

                }



                if (context != null && context.Keys.Count > 0 && NullValue.HasValue)

                {

                    tempContext = new Dictionary<string, object>();

                    foreach (var item in context)

                    {

                        if (item.Value != null)

                        {

                            tempContext.Add(item.Key, item.Value);

                        }

                        else

                        {

                            tempContext.Add(item.Key, NullValue);

                        }

                    }

                    context = tempContext;

                }

            }

            return context;

        }

    }

}
