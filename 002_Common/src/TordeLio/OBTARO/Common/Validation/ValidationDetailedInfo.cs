/*
 * Carries a validation outcome with a list of error messages.
 */
using System.Collections.Generic;

namespace TordeLio.OBTARO.Common.Validation
{
	public class ValidationDetailedInfo
	{
		public bool Result
		{
			get;
			set;
		}

		public List<string> LErrorMsg
		{
			get;
			set;
		}

	}
}
