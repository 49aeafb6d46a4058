/*
 * Converts stored numbers to display text and back. "inch" shows a decimal as feet and inches with
 * an optional fraction, while "downtime" and "seconds" show a second count as zero-padded
 * hours:minutes. Both methods swallow every exception and fall back to an empty string or zero.
 */
using System;
using System.Linq;

namespace TordeLio.OBTAROModule.Workspace
{
    public class DisplayValueHelper
    {
        /// <summary>
        /// An unknown mode, a failed parse or a thrown exception, such as on a null val, all end at
        /// the empty string.
        /// </summary>
        public static string GetDisplayValue(object val, string mode, object stpObj = null)
        {
            string strValue = string.Empty;
            try
            {
                if (mode == "inch")
                {
                    decimal decValue;
                    decValue = 0;
                    if (decimal.TryParse(val.ToString(), out decValue))
                    {
                        // A third item of "0" drops the fraction, giving feet'inches" only.
                        Tuple<string, string, string, string> x = InchPopupHelper.toNearestSixteenth(decValue, stpObj);
                        if (x.Item3.Equals("0"))
                        {
                            return x.Item1 + "'" + x.Item2 + "\"";
                        }
                        else
                        {
                            return x.Item1 + "'" + x.Item2 + " " + x.Item3 + "/" + x.Item4 + "\"";
                        }
                    }
                }

                if (mode == "downtime")
                {
                    decimal decValue;
                    decValue = 0;
                    if (decimal.TryParse(val.ToString(), out decValue))
                    {
                        // Truncates to whole hours and minutes: 3725 gives 1 hour with 125 seconds
                        // left, so "01:02".
                        return ((int)(decValue / 3600)).ToString("D2") + ":" + ((int)(decValue % 3600 / 60)).ToString("D2");
                    }
                }

                if (mode == "seconds")
                {
                    // Text such as "3725.9" is cut to "3725" so Convert.ToInt64 accepts it.
                    if (val.GetType().Name.ToLower().Contains("string") && !string.IsNullOrWhiteSpace(val.ToString()) && val.ToString().Contains('.'))
                        val = val.ToString().Split('.')[0];
                    Int64 intValue = Convert.ToInt64(val);
                    return (intValue / 3600).ToString("D2") + ":" + (intValue % 3600 / 60).ToString("D2");
                }
            }
            catch (Exception) { }
            return strValue;
        }

        public static double ParseDisplayString(string val, string mode)
        {
            double actualValue = 0;
            try
            {
                if (mode == "inch")
                {
                    // Text with more than two space-separated parts matches neither branch and
                    // parses to 0.
                    string[] valSplit = val.Split(' ');
                    // First will have format ft'in" Second will have a/bc" format
                    double ft = 0, inch = 0, numr = 0, denom = 4;
                    if (valSplit.Count() == 2)
                    {
                        string firstPart = valSplit[0];
                        string secondPart = valSplit[1];
                        string[] ftIn = firstPart.Split('\'');
                        string[] nume = secondPart.Split('/');
                        double.TryParse(ftIn[0], out ft);
                        double.TryParse(ftIn[1], out inch);
                        double.TryParse(nume[0], out numr);
                        // The last character, the closing inch mark, is dropped: "5'3 1/2"" gives
                        // 5*12 + 3 + 1/2 = 63.5.
                        double.TryParse(nume[1].Substring(0, nume[1].Length - 1), out denom);
                    }
                    else if (valSplit.Count() == 1)
                    {
                        string[] ftIn = valSplit[0].Split('\'');
                        double.TryParse(ftIn[0], out ft);
                        double.TryParse(ftIn[1].Substring(0, ftIn[1].Length - 1), out inch);
                    }
                    actualValue = ft * 12 + inch * 1 + numr / denom;
                }
                else if (mode == "seconds")
                {
                    string[] valSplit = val.Split(':');
                    int hr = 0, min = 0, sec = 0;
                    int.TryParse(valSplit[0], out hr);
                    int.TryParse(valSplit[1], out min);
                    // "01:02" gives 3600 + 120 = 3720. Text without a colon throws on valSplit[1],
                    // and the method returns 0.
                    actualValue = hr * 60 * 60 + min * 60 + sec;
                }
            }
            catch (Exception) { }
            return actualValue;
        }
    }
}
