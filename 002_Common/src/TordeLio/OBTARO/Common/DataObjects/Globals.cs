/*
 * Holds process-wide static values: a service address read from the application settings when the
 * class initializes, and two shared lock objects.
 */
using System;
using System.Configuration;
using System.Runtime.CompilerServices;

namespace TordeLio.OBTARO.Common.DataObjects
{
	public static class Globals
	{

		#region Application Utils

		public static string LoginServiceURL = ConfigurationManager.AppSettings["LoginServiceURL"];


		#endregion Application Utils


		#region Locks

		/// <summary>
		/// Readonly, so the reference can't be replaced and every lock on it uses the same
		/// instance.
		/// </summary>
		public readonly static Object stopTotalLockObj = new object();
		public readonly static Object stopTotalDateLockObj = new object();


		#endregion Locks

	}
}
