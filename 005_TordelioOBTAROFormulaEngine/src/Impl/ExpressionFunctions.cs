/*
 * Lists the formula functions the engine supports and implements some of them. The static
 * constructor runs once and fills the shared Functions table, which maps each function name to its
 * parameter count. Names come from System.Math's public methods, this class's own public methods
 * and the built-in "if". IsSupportedFunction checks a name against that table. Each handler takes
 * NCalc FunctionArgs, evaluates all argument expressions through EvaluateParameters and writes
 * args.Result.
 */
using NCalc;
using Tordelio.OBTARO.FormulaEngine.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Tordelio.OBTARO.FormulaEngine.Impl
{
    internal class ExpressionFunctions
    {
        public static Hashtable Functions { get; set; }
        static HashSet<string> SystemFunctions { get; set; }
        public static HashSet<string> SystemConstants { get; set; }


        static ExpressionFunctions()
        {
            Functions = new Hashtable();
            SystemFunctions = new HashSet<string>();
            SystemConstants = new HashSet<string>();

            // Holds Math's public fields with a "Math." prefix, for example "Math.PI".
            var systemConstants = typeof(System.Math).GetMembers().Where(x => x.MemberType == MemberTypes.Field).Select(x => "Math." + x.Name).ToList();
            foreach (var systemConstant in systemConstants)
            {
                SystemConstants.Add(systemConstant);
            }
            // Names of Object's public methods (ToString, Equals, GetHashCode, GetType), plus the
            // table's accessors and the lookup method, so that none of them is registered as a
            // formula function.
            var systemFunctions = typeof(Object).GetMethods().Select(x => x.Name).ToList();
            systemFunctions.Add("get_Functions");
            systemFunctions.Add("set_Functions");
            systemFunctions.Add("IsSupportedFunction");
            foreach (var systemFunction in systemFunctions)
            {
                SystemFunctions.Add(systemFunction);
            }

            // GetMethods with no binding flags returns only public methods, so the private
            // EvaluateParameters helper is never registered.
            var expressionFunctions = typeof(ExpressionFunctions).GetMethods()
                .Select(x => new { Name = x.Name, ParamsCount = x.GetParameters().ToList().Count() })
                .Where(y => !(SystemFunctions.Contains(y.Name)));
            var mathExpressionFunctions = typeof(System.Math).GetMethods()
                .Select(x => new { Name = x.Name, ParamsCount = x.GetParameters().ToList().Count() })
                .Where(y => !(SystemFunctions.Contains(y.Name)));

            // Math is scanned before this class, so Math's entry wins when a name appears in both.
            // Hashtable.Add throws on a duplicate key, hence the Contains check. For an overloaded
            // name such as Round, whichever overload GetMethods returns first sets the count.
            foreach (var methodInfo in mathExpressionFunctions)
            {
                if (!systemFunctions.Contains(methodInfo.Name) && !Functions.Contains(methodInfo.Name))
                {
                    Functions.Add(methodInfo.Name, methodInfo.ParamsCount);
                }
            }

            foreach (var methodInfo in expressionFunctions)
            {
                if (!systemFunctions.Contains(methodInfo.Name) && !Functions.Contains(methodInfo.Name))
                {
                    Functions.Add(methodInfo.Name, methodInfo.ParamsCount);
                }
            }

            // Registers "if" with three parameters: a condition, a value when true and a value
            // when false.
            Functions.Add("if", 3);
        }

        /// <summary>
        /// The lookup is case-sensitive, because Hashtable compares string keys with string
        /// equality: "Abs" is found, "abs" is not.
        /// </summary>
        public bool IsSupportedFunction(string name)
        {
            if (Functions != null && Functions.Contains(name))
            {
                return true;
            }
            return false;
        }

        #region OEE Metric functions

        public void OilGaugeVolume(FunctionArgs args)
        {
            const int paramCount = 2;

            var parameters = EvaluateParameters(args.Parameters);

            // Returns the first value minus the second, for example (120, 45) gives 75. Any other
            // argument count throws.
            if (parameters != null && parameters.Count() == paramCount)
            {
                args.Result = FunctionUtils.ConvertToDouble(parameters[0]) - FunctionUtils.ConvertToDouble(parameters[1]);
                return;
            }
            throw new Exception(StringUtils.InvalidParamFormatMsg);
        }

        public void AddHours(FunctionArgs args)
        {
            var parameters = EvaluateParameters(args.Parameters);

            if (parameters != null && parameters.Count() == 2)
            {
                var param = FunctionUtils.ConvertToDouble(parameters[1]);
                // Matches on the lower-cased runtime type name, so Int32, Int64, Double and
                // Decimal values take this branch. The number is treated as seconds:
                // AddHours(1000, 2) gives 1000 + 7200 = 8200.
                if (new List<string>() { "decimal", "long", "int64", "int32", "double" }.Exists(x => parameters[0].GetType().Name.ToLower().Contains(x)))
                {
                    args.Result = FunctionUtils.ConvertToDouble(parameters[0]) + param * 60 * 60;
                    return;
                }
                if (parameters[0].GetType().Name.ToLower().Contains("datetime"))
                {
                    // Hours are converted to seconds, so fractional hours work: 1.5 adds 5400
                    // seconds. If the first argument matches neither check, the method returns
                    // without setting a result.
                    args.Result = Convert.ToDateTime(parameters[0]).AddSeconds(param.Value * 60 * 60);
                    return;
                }
            }
            else
            {
                throw new Exception(StringUtils.InvalidParamFormatMsg);
            }
        }

        public void AddDays(FunctionArgs args)
        {
            var parameters = EvaluateParameters(args.Parameters);

            if (parameters != null && parameters.Count() == 2)
            {
                var param = FunctionUtils.ConvertToDouble(parameters[1]);
                // Only a DateTime first argument produces a result. The day count may be
                // fractional, so 0.5 adds twelve hours.
                if ((parameters[0].GetType().Name.ToLower().Contains("datetime")))
                {
                    args.Result = Convert.ToDateTime(parameters[0]).AddDays(param.Value);
                    return;
                }
            }
            else
            {
                throw new Exception(StringUtils.InvalidParamFormatMsg);
            }
        }

        public void DateDiff(FunctionArgs args)
        {
            var parameters = EvaluateParameters(args.Parameters);

            if (parameters != null && parameters.Count() == 2)
            {
                if ((parameters[0].GetType().Name.ToLower().Contains("datetime")) && (parameters[1].GetType().Name.ToLower().Contains("datetime")))
                {
                    // Date drops the time of day, so the result is a whole number of calendar
                    // days, first minus second. A time late on one day minus a time early on the
                    // previous day gives 1, not a fraction. The result is negative when the first
                    // date is earlier.
                    args.Result = (Convert.ToDateTime(parameters[0]).Date - Convert.ToDateTime(parameters[1]).Date).TotalDays;
                    return;
                }
            }
            else
            {
                throw new Exception(StringUtils.InvalidParamFormatMsg);
            }
        }

        public void WaterProduction(FunctionArgs args)
        {
            const int paramCount = 2;

            var parameters = EvaluateParameters(args.Parameters);

            if (parameters != null && parameters.Count() == paramCount)
            {
                args.Result = FunctionUtils.ConvertToDouble(parameters[0]) - FunctionUtils.ConvertToDouble(parameters[1]);
                return;
            }
            throw new Exception(StringUtils.InvalidParamFormatMsg);
        }

        public void Rollover(FunctionArgs args)
        {
            const int paramCount = 2;

            var parameters = EvaluateParameters(args.Parameters);

            if (parameters != null && parameters.Count() == paramCount)
            {
                var param1 = FunctionUtils.ConvertToDouble(parameters[0]);
                var param2 = FunctionUtils.ConvertToDouble(parameters[1]);

                // GetValueOrDefault turns a null first value into 0, which is not negative, so a
                // null first value falls through and is returned as is.
                if (param1.GetValueOrDefault() < 0)
                {
                    // A negative reading is added to the second value: (-30, 1000) gives 970.
                    args.Result = param2 + param1;
                    return;
                }

                args.Result = param1;
                return;
            }
            throw new Exception(StringUtils.InvalidParamFormatMsg);
        }

        public void IsNull(FunctionArgs args)
        {
            var parameters = EvaluateParameters(args.Parameters);

            if (parameters != null && parameters.Count() == 1)
            {
                // True for a null value or one whose text is empty or whitespace. With any other
                // argument count the result is left unset and nothing is thrown.
                args.Result = (parameters[0] == null || (string.IsNullOrWhiteSpace(parameters[0].ToString())));
            }
        }

        public void Downtime(FunctionArgs args)
        {
            const int paramCount = 2;

            var parameters = EvaluateParameters(args.Parameters);

            if (parameters != null && parameters.Count() == paramCount)
            {
                // True only when the first value converts to a number above zero and the second
                // converts to null. A null first value compares as false.
                args.Result = FunctionUtils.ConvertToDouble(parameters[0]) > 0 && FunctionUtils.ConvertToDouble(parameters[1]) == null;
                return;
            }
            throw new Exception(StringUtils.InvalidParamFormatMsg);
        }

        public void DowntimeReason(FunctionArgs args)
        {
            const int paramCount = 2;

            var parameters = EvaluateParameters(args.Parameters);

            if (parameters != null && parameters.Count() == paramCount)
            {
                // True only when the first value converts to exactly 6 and the second converts to
                // null.
                args.Result = FunctionUtils.ConvertToDouble(parameters[0]) == 6 && FunctionUtils.ConvertToDouble(parameters[1]) == null;
                return;
            }
            throw new Exception(StringUtils.InvalidParamFormatMsg);
        }

        #endregion
        #region Helper functions

        /// <summary>
        /// Evaluates every argument eagerly and in order, before the handler looks at any of them.
        /// A null array gives null, which the handlers treat like a wrong argument count.
        /// </summary>
        private object[] EvaluateParameters(Expression[] parameters)
        {
            if (parameters == null)
                return null;

            var parameterList = new object[parameters.Length];

            for (var i = 0; i < parameterList.Length; ++i)
            {
                parameterList[i] = parameters[i].Evaluate();
            }
            return parameterList;
        }
        #endregion
    }
}
