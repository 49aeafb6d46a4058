namespace TordeLio.OBTARO.Windows.Utils
{
	/// <summary>
	/// The Amazon S3 Meta data
	/// </summary>
	public static class S3Meta
	{
		/// <summary>
		/// The S3 Development pool identifier
		/// </summary>
		public const string PoolID_Dev = "<DEV_IDENTITY_POOL_ID>";

		/// <summary>
		/// The S3 Development bucket identifier
		/// </summary>
		public const string BucketName_Dev = "example-app-logs-dev";

		/// <summary>
		/// The S3 Staging bucket identifier
		/// </summary>
		public const string BucketName_Stage = "example-app-logs-stage";

		/// <summary>
		/// The S3 Staging pool identifier
		/// </summary>
		public const string PoolID_StageQA = "<STAGE_IDENTITY_POOL_ID>";

		/// <summary>
		/// The S3 Production bucket identifier
		/// </summary>
		public const string BucketName_Prod = "example-app-logs-production";

		/// <summary>
		/// The S3 Production pool identifier
		/// </summary>
		public const string PoolID_Prod = "<PROD_IDENTITY_POOL_ID>";
	}
}
