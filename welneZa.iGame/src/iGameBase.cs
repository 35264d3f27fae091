/*
 * Defines the shared enums, an HTTP session interface and HTTP header name constants for the game
 * code, with explicit numbers on every enum member.
 */
using System;
using System.Net;
using System.Windows.Forms;
using System.Text;
using Ease.Helpers;


namespace welneZa.iGame
{
	#region AccountMode

	/// <summary>
	/// <para> Unknown </para>
	/// <para> Master : Growup account </para>
	/// <para> Slave : Hook account </para>
	/// <para> Normal : Game account </para>
	/// </summary>
	public enum AccountMode
	{
		/// <summary>
		/// Being zero, Unknown is the value an unassigned AccountMode field holds.
		/// </summary>
		Unknown = 0,
		Master = 1,
		Slave = 2,
		Normal = 3
	}
	#endregion

	#region Http Utility

	#region interface
	/// <summary>
	/// Adds the request reader and a response event to the base session contract.
	/// </summary>
	public interface IHttpSession : ISession
	{
		HttpRequestReader Request { get; }
		event SendingHttpResponseDelegate BeforeSendingResponse;
	}
	#endregion

	public static class HttpHeader
	{
		/// <summary>
		/// Exact header names kept as string constants.
		/// </summary>
		public const string Host = "Host";
		public const string Referer = "Referer";
		public const string Connection = "Connection";
		public const string AcceptEncoding = "Accept-Encoding";

		public const string ContentLength = "Content-Length";
		public const string ContentEncoding = "Content-Encoding";
		public const string ContentType = "Content-Type";

		public const string TransferEncoding = "Transfer-Encoding";

		public const string Cookie = "Cookie";
		public const string SetCookie = "Set-Cookie";
	}
	#endregion

	#region HandlerStateInfoChangedTypes
	/// <summary>
	/// Members are bit values meant to be OR-ed together, e.g. State | Setting gives 0x5.
	/// </summary>
	[Flags]
	public enum GameHandlerInfoChangedTypes
	{
		None = 0x0,
		State = 0x1,
		AccountInfo = 0x2,
		Setting = 0x4,
		Others = 0x10
	}
	#endregion

	#region HandlerState
	public enum HandlerState
	{
		/// <summary>
		/// Zero, so it is the default of an unassigned HandlerState.
		/// </summary>
		None = 0,
		Created = 1,
		Hooked = 2,
		Paused = 3,
		Exitted = 4
	}
	#endregion

	#region FrameworkState
	public enum FrameworkState
	{
		/// <summary>
		/// Zero, so it is the default of an unassigned FrameworkState.
		/// </summary>
		None = 0,
		Logon = 1,
		Logoff = 2,
		Offline = 3
	}
	#endregion
}
