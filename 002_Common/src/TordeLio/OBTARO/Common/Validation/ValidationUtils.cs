/*
 * Checks ID lists before deletion and maps entity names to the names of their ID fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TordeLio.OBTARO.Common.Validation
{
	public class ValidationUtils
	{
		public static ValidationDetailedInfo ValidateDeleteInput(IEnumerable<int> objs)
		{
			ValidationDetailedInfo validationDetailedInfo = new ValidationDetailedInfo();
			// A null sequence returns Result false with no messages, because Result keeps its
			// default.
			if (objs != null)
			{
				validationDetailedInfo.Result = true;
				List<string> lErrorMsg = new List<string>();
				int iIdx = 0;
				// Negative IDs are reported by their zero-based position, while zero is accepted;
				// LErrorMsg stays null when all IDs pass.
				foreach (int intID in objs)
				{
					if (intID < 0)
					{
						lErrorMsg.Add("Invalid ID at index: " + iIdx);
					}
					iIdx++;
				}

				if (lErrorMsg.Count > 0)
				{
					validationDetailedInfo.Result = false;
					validationDetailedInfo.LErrorMsg = lErrorMsg;
				}

			}
			return validationDetailedInfo;
		}

		public static String GetEntityIDName(String EntityRealName)
		{
			if (String.IsNullOrEmpty(EntityRealName))
			{
				return String.Empty;
			}
			// Checks run in this order and match substrings, so a name containing both Tank and
			// Well yields TankID.
			if (EntityRealName.Contains("Tank"))
			{
				return "TankID";
			}
			if (EntityRealName.Contains("Well"))
			{
				return "WellID";
			}
			if (EntityRealName.Contains("Meter"))
			{
				return "MeterID";
			}
			return String.Empty;
		}
	}
}
