/*
 * Produces boolean results. When shouldHandleNulls is set, null context values are first replaced
 * according to Options. It then evaluates through the base engine with isFromStoptotal left true
 * and parses the result's text, so "True" or "False" succeed while a number such as 3 fails with
 * OperationNotSupportedMsg.
 */
using System;

using System.Collections.Generic;



using Tordelio.OBTARO.FormulaEngine.Base;

using Tordelio.OBTARO.FormulaEngine.Interfaces;

using Tordelio.OBTARO.FormulaEngine.Utils;



namespace Tordelio.OBTARO.FormulaEngine.Impl

{
    internal class ValidationFormulaEngine : BaseFormulaEngine, IFormulaEngine

    {

        public override bool EvaluateToBoolean(string Expression, IDictionary<string, object> context, Boolean shouldHandleNulls = true)

        {

            bool result = false;

            if (shouldHandleNulls)

            {

                context = HandleNulls(context);

            }

            try

            {

                if (Boolean.TryParse(EvaluateToObject(Expression, context).ToString(), out result))

                    return result;

                else

                    throw new Exception(StringUtils.OperationNotSupportedMsg);

            }

            catch

            {

                throw;

            }

        }

    }

}
