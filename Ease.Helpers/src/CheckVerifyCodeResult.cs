namespace Ease.Helpers
{
	/// <summary>
	/// Result of checking verify code.
	/// </summary>
	public enum CheckVerifyCodeResult
	{
		Passed,
		EmptyNotAllowed,
		InvalidVC,
		SessionExpired,
		InvalidPass,
		/// <summary>
		/// Explicitly set to 9, so it stays fixed if more results are added after InvalidPass.
		/// </summary>
		Unknown = 9,
	}
}
