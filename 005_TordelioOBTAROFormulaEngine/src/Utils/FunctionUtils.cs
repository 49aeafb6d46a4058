/*
 * Converts a value to a nullable double by parsing its text under the current culture. Null gives
 * null, 5M gives 5.0, and unparseable text such as "abc" throws NumberFormatExceptionMsg.
 */
using System;






namespace Tordelio.OBTARO.FormulaEngine.Utils

{
    internal class FunctionUtils

    {

        public static double? ConvertToDouble(object obj)

        {

            double? value = null;

            double tempDouble = double.MinValue;



            if (obj == null)

            {

                return value;

            }



            if (double.TryParse(obj.ToString(), out tempDouble))

            {

                value = tempDouble;

            }

            else

            {

                throw new Exception(StringUtils.NumberFormatExceptionMsg);
            }



            return value;

        }

    }

}
