/*
 * Produces decimal results. When isFromStoptotal is set, null context values are first replaced
 * according to Options. It then evaluates through the base engine and parses the result's text as
 * a decimal, so 12.5 becomes 12.5M, while a true result fails with OperationNotSupportedMsg.
 */
using System;

using System.Collections.Generic;



using Tordelio.OBTARO.FormulaEngine.Base;

using Tordelio.OBTARO.FormulaEngine.Interfaces;

using Tordelio.OBTARO.FormulaEngine.Utils;



namespace Tordelio.OBTARO.FormulaEngine.Impl

{
    internal class ComputationFormulaEngine : BaseFormulaEngine, IFormulaEngine

    {

        public override decimal EvaluateToDecimal(string Expression, IDictionary<string, object> context, Boolean isFromStoptotal = true)

        {

            decimal result = -1;

            if (isFromStoptotal)

            {

                context = HandleNulls(context);

            }

            try

            {

                    if (Decimal.TryParse(EvaluateToObject(Expression, context, isFromStoptotal).ToString(), out result))

                        return result;

                    else

                        throw new Exception(StringUtils.OperationNotSupportedMsg);

                

            }

            catch (Exception ex)

            {

                // Clearing PreviousExpression makes the next call treat its formula as new, and
                // then the error is rethrown.
                PreviousExpression = String.Empty;

                throw ex;

            }

        }

    }

}
