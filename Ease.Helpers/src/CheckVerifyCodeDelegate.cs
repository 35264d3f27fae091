namespace Ease.Helpers
{

	///<summary>Represents a method that checks the input verify code is valid or not.
	///Returns Passed if it's valid.</summary>
	public delegate CheckVerifyCodeResult CheckVerifyCodeDelegate(string vc);
}
