using System;

namespace Ease.Helpers.Threading
{
	/// <summary>
	/// Represents a method delegate which will create a daemon context.
	/// </summary>
	/// <returns>returns the daemon context, represented by an IDisposable instance.
	/// </returns>
	public delegate IDisposable CreateDaemonContextDelegate();
}
