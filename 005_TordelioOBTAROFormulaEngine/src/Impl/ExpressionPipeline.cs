/*
 * Turns a normalised formula and its context into an NCalc evaluation. ExecuteExpression
 * lowercases the formula and every context key and substitutes the days_from_lastreading() value
 * as text. It builds the NCalc Expression when asked, loads the parameters and attaches
 * exp_EvaluateFunction, which routes the listed custom function names to one shared
 * ExpressionFunctions instance. LoadParameters decides how each value is typed, turning numbers
 * into doubles and nulls into 0 or null.
 */
using NCalc;

using System;

using System.Collections.Generic;

using System.Linq;


using Tordelio.OBTARO.FormulaEngine.Utils;



namespace Tordelio.OBTARO.FormulaEngine.Impl

{
    internal class ExpressionPipeline

    {

        #region Methods



        /// <summary>
        /// Shared by every evaluation this pipeline runs.
        /// </summary>
        private ExpressionFunctions functions = new ExpressionFunctions();

        public object ExecuteExpression(string expression, IDictionary<string, object> context, Boolean IsNewExpression, Expression exp, bool isFromStoptotal = true)

        {

            // The formula, string literals included, is lowercased together with the keys below,
            // so parameter names match whatever case callers used. Keys that differ only in case
            // overwrite each other, and the later one is kept.
            expression = expression.ToLower();

            IDictionary<string, object> newContext = new Dictionary<string, Object>();

            foreach (KeyValuePair<string, object> kvp in context)

            {

                string key = kvp.Key.ToLower();

                object value = kvp.Value;

                if (kvp.Value != null && kvp.Value.GetType().Name.ToLower().Contains("string") && !string.IsNullOrWhiteSpace(kvp.Value.ToString()))

                {

                    value = (kvp.Value.ToString());

                }

                newContext[key] = value;

            }



            if (expression.ToLower().Contains("days_from_lastreading()"))

            {

                // The lookup uses the caller's original context, so the key must be exactly
                // "days_from_lastreading()". The value's text replaces the call; for example, 7
                // turns "days_from_lastreading()*2" into "7*2".
                if (context.ContainsKey("days_from_lastreading()"))

                {

                    expression = expression.Replace("days_from_lastreading()", context["days_from_lastreading()"].ToString());

                    expression = expression.Replace("Days_From_Lastreading()", context["days_from_lastreading()"].ToString());

                    expression = expression.Replace("Days_From_LastReading()", context["days_from_lastreading()"].ToString());

                    expression = expression.Replace("days_From_LastReading()", context["days_from_lastreading()"].ToString());

                }

            }

            if (IsNewExpression)

            {

                // IgnoreCase tells NCalc to match names without regard to case.
                exp = new Expression(expression, EvaluateOptions.IgnoreCase);

            }            

            LoadParameters(exp, newContext, expression, isFromStoptotal);

            // A handler left by an earlier call is removed first, so it is attached once, also
            // when an existing expression is passed in.
            exp.EvaluateFunction -= new EvaluateFunctionHandler(exp_EvaluateFunction);

            exp.EvaluateFunction += new EvaluateFunctionHandler(exp_EvaluateFunction);

            return exp.Evaluate();

        }



        /// <summary>
        /// The listed names are matched case-insensitively and handled by ExpressionFunctions.
        /// Names not listed get no result from this handler and are left to NCalc's own functions.
        /// </summary>
        private void exp_EvaluateFunction(string name, FunctionArgs args)

        {

            switch (name.ToLower())

            {

                case "rollover":

                    functions.Rollover(args);

                    break;

                case "isnull":

                    functions.IsNull(args);

                    break;

                case "addhours":

                    functions.AddHours(args);

                    break;

                case "adddays":

                    functions.AddDays(args);

                    break;

                case "datediff":

                    functions.DateDiff(args);

                    break;

                case "oilgaugevolume":

                    functions.OilGaugeVolume(args);

                    break;

                case "waterproduction":

                    functions.WaterProduction(args);

                    break;

                case "downtime":

                    functions.Downtime(args);

                    break;

                case "downtimereason":

                    functions.DowntimeReason(args);

                    break;

            }

        }



        /// <summary>
        /// Types each value. A non-null value becomes a double when its text parses, so "12.5"
        /// becomes 12.5; otherwise it stays as given, as a date does. A null becomes 0 only when
        /// isFromStoptotal is set and the formula has no "isnull"; otherwise it stays null so that
        /// isnull can see it.
        /// </summary>
        private void LoadParameters(Expression exp, IDictionary<string, object> context, string originalExp = "", bool isFromStoptotal = true)

        {

            if (context == null)

                return;

            ICollection<string> keys = context.Keys;

            try

            {

                foreach (string key in keys)

                {

                    // The exception thrown for a dotted key is caught below and replaced, so
                    // callers see MissingContextParamMsg.
                    if (key.Contains("."))

                    {

                        throw new Exception(StringUtils.InvalidParamCharacterMsg);

                    }

                    try

                    {

                        if (context[key] == null && originalExp.IndexOf("isnull") >= 0)

                        {

                            exp.Parameters[key] = FunctionUtils.ConvertToDouble(context[key]);

                        }

                        else if (context[key] == null)

                        {

                            if (originalExp.IndexOf("isnull") < 0)

                            {

                                if (isFromStoptotal)

                                {

                                    exp.Parameters[key] = 0;

                                }

                                else

                                {

                                    exp.Parameters[key] = context[key];

                                }

                            }

                            else

                            {

                                exp.Parameters[key] = context[key];

                            }

                        }

                        else

                        {

                            exp.Parameters[key] = FunctionUtils.ConvertToDouble(context[key]);

                        }

                    }

                    catch (Exception)

                    {

                        // ConvertToDouble throws for text that is not a number, and the raw value
                        // is then used instead.
                        exp.Parameters[key] = context[key];

                    }

                }

                // These are set after the context, so the names always exist and replace any
                // context entry with the same key.
                exp.Parameters["null"] = null;

                exp.Parameters["PI"] = Math.PI;

                exp.Parameters["E"] = Math.E;

            }

            catch

            {

                throw new Exception(StringUtils.MissingContextParamMsg);

            }

        }

        #endregion

    }

}
