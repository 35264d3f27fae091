using System;

namespace Ease.Helpers.Threading
{
	///<summary>Represents a method that prepares a specific asynchronous operation, which will notify the 
	///task container when it is completed.
	///</summary>
	/// <param name="callback">The delegate which notifies the task container that this operation is completed.</param>
	/// <param name="ar">The asynchronous result of the operation.</param>
	/// <param name="daemonContext">The daemon context of the operation.</param>
	/// <param name="args">Other arguments.</param>
	public delegate void AsyncOperationDispatchDelegate(Action<SimpleAsyncResultBase> callback, SimpleAsyncResultBase ar, IDisposable daemonContext, object[] args);
}
