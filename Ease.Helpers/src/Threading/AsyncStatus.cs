/*
 * States of an asynchronous operation: None, Queued, Executing, Completed, Aborting and Aborted.
 */
namespace Ease.Helpers.Threading
{
	public enum AsyncStatus
	{
		None,
		Queued,
		Executing,
		Completed,
		Aborting,
		Aborted,
	}
}
