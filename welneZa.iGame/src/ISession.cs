/*
 * Declares the contract for a session holding a client socket and a server socket, plus enums and
 * delegates for its progress, stream kinds, task outcomes and reader selection.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Windows.Forms;

namespace welneZa.iGame
{
    public interface ISession
    {
        Socket ServerPipe { get; }
        Socket ClientPipe { get; }
        IPEndPoint ServerIPEndPoint { get; }
        SessionState State { get; }
        int ClientProcessID { get; }
        string ClientProcessName { get; }
        string ClientIdentity { get; }
        
    }
    public enum SessionState
    {
        Created,

        /// <summary>
        /// Values follow declaration order from 0, so Created is 0 and Aborted is 10.
        /// </summary>
        ReadingClient, ReadingServer,
        SendingClient, SendingServer,

        ReadingRequest, SendingRequest,
        ReadingResponse, SendingResponse,

        Done, Aborted
    }

    public enum StreamType
    {
        /// <summary>
        /// Client values sit in the ones, server values in the tens, LocalFile at 21 and Memory at
        /// 31.
        /// </summary>
        Unknown = 0,
        ClientRead = 1, ClientWrite = 2,
        ServerRead = 11, ServerWrite = 12,
        LocalFile = 21, Memory = 31
    }

    public enum TaskResult
    {
        /// <summary>
        /// Success, Failed and Retry take 0, 1 and 2; Exit is set apart at 99.
        /// </summary>
        Success, Failed, Retry, Exit = 99
    }

    /// <summary>
    /// 任务类型
    /// </summary>
    public enum TaskType
    {
        /// <summary>
        /// 普通的，完成任务后会退出
        /// </summary>
        Normal = 0,

        /// <summary>
        /// 任务本身维持一个心跳的定时时钟，失败时将会重试
        /// </summary>
        HeartBeat = 1,

        /// <summary>
        /// 任务在特定时间唤醒执行（执行后时间将会顺延）
        /// </summary>
        OnTime = 2
    }

    [Flags]
    public enum ReaderType
    {
        None = 0,
        /// <summary>
        /// All is 0xFF, so it covers TCP and every HTTP request bit but not HTTP_Response at 0xF00.
        /// </summary>
        All = 0xFF,
        TCP = 0x01,

        /// <summary>
        /// HTTP_Request is Get|Post|Connect|Others (0x10|0x20|0x40|0x80 = 0xF0), so a nonzero AND
        /// with it matches any request kind.
        /// </summary>
        HTTP_Request = 0xF0,
        HTTP_Get = 0x10,
        HTTP_Post = 0x20,
        HTTP_Connect = 0x40,
        HTTP_Others = 0x80,
        HTTP_Response = 0xF00
    }

    public enum PluginType
    {
        Login = 1,
        Game = 2
    }
    public enum UriType
    {
        Unknown = 0,
        Absolute = 1, Relative = 2,
        HostAndPort = 10
    }
    
    public delegate TaskResult TaskDelegate();
    public delegate void SendingHttpResponseDelegate(IHttpSession session, HttpResponseReader respReader);
}
