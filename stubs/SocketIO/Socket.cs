// Stand-in for the Socket.IO client's Socket as the app imports it: hands on to the
// SocketIoClientDotNet package's socket. Handlers run on the package's threads; an event's first
// argument is handed on as the package gives it (a JSON object's ToString is its JSON text).
using System;
using Sio = Quobject.SocketIoClientDotNet.Client;

namespace Socket.Quobject.SocketIoClientDotNet.Client
{
    public class Socket
    {
        public static readonly string EVENT_CONNECT = Sio.Socket.EVENT_CONNECT;
        public static readonly string EVENT_DISCONNECT = Sio.Socket.EVENT_DISCONNECT;
        public static readonly string EVENT_CONNECT_ERROR = Sio.Socket.EVENT_CONNECT_ERROR;

        private readonly Sio.Socket socket;

        internal Socket(Sio.Socket socket)
        {
            this.socket = socket;
        }

        public Socket On(string eventName, Action fn)
        {
            socket.On(eventName, fn);
            return this;
        }

        public Socket On(string eventName, Action<object> fn)
        {
            socket.On(eventName, fn);
            return this;
        }

        public Socket Emit(string eventName, params object[] args)
        {
            socket.Emit(eventName, args);
            return this;
        }

        public Socket Disconnect()
        {
            socket.Disconnect();
            return this;
        }
    }
}
