/*
 * Holds a pass or fail validation result with one error message, created only through the two
 * factories because the constructor is private.
 */
using System;

namespace TordeLio.OBTARO.Common.Validation
{
	public class ValidationInfo
	{
		public bool Result
		{
			get;
			set;
		}

		public String ErrorMsg
		{
			get;
			set;
		}

		public static ValidationInfo CreateSuccessValidation()
		{
			return new ValidationInfo { Result = true };
		}
		public static ValidationInfo CreateFailureValidation()
		{
			return new ValidationInfo { Result = false };
		}

		private ValidationInfo() { }

	}
}
