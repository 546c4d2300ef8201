// Stand-in for the Socket.IO client's Socket under the namespace the app imports: hands on to the
// SocketIoClientDotNet package's socket. Handlers run on the package's threads; an event's first
// argument is handed on as the package gives it (a JSON object's ToString is its JSON text).
// Disconnect fires the disconnect handlers before it returns (the package does so).
using System;
using UnityEngine;
using Sio = Quobject.SocketIoClientDotNet.Client;

namespace Socket.Quobject.SocketIoClientDotNet.Client
{
    public class Socket
    {
        public static readonly string EVENT_CONNECT = Sio.Socket.EVENT_CONNECT;
        public static readonly string EVENT_DISCONNECT = Sio.Socket.EVENT_DISCONNECT;
        public static readonly string EVENT_CONNECT_ERROR = Sio.Socket.EVENT_CONNECT_ERROR;

        // Timed-out connects (see IO.Socket) retried without telling the app's connect_error
        // handlers.
        private const int SilentTimeouts = 3;

        private readonly Sio.Socket socket;
        private int timeouts;
        // Set by Disconnect: the socket is done, and what the package still raises is dropped.
        internal bool closed;

        internal Socket(Sio.Socket socket)
        {
            this.socket = socket;
            // Registered before the app's handlers, so they see the count of this attempt.
            socket.On(EVENT_CONNECT, () => timeouts = 0);
            socket.On(EVENT_CONNECT_ERROR, (object error) =>
            {
                if (IsTimeout(error) && ++timeouts <= SilentTimeouts)
                {
                    Debug.Log("[Socket.IO] connect timed out, trying again");
                }
            });
        }

        public Socket On(string eventName, Action fn) => On(eventName, _ => fn());

        public Socket On(string eventName, Action<object> fn)
        {
            bool connectError = eventName == EVENT_CONNECT_ERROR;
            socket.On(eventName, (object arg) =>
            {
                if (closed)
                {
                    return;
                }
                if (connectError && IsTimeout(arg) && timeouts <= SilentTimeouts)
                {
                    return;
                }
                try
                {
                    fn(arg);
                }
                catch (Exception e)
                {
                    // The package swallows a handler's exception without a word.
                    Debug.LogException(e);
                    throw;
                }
            });
            return this;
        }

        public Socket Emit(string eventName, params object[] args)
        {
            socket.Emit(eventName, args);
            return this;
        }

        /// <summary>Fires the disconnect handlers, then ends the connection for good: no reconnection.</summary>
        public Socket Disconnect()
        {
            socket.Disconnect();
            closed = true;
            socket.Io().Close();
            return this;
        }

        private static bool IsTimeout(object error) => error is Exception e && e.Message == "timeout";
    }
}
