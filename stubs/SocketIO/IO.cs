// Stand-in for the Socket.IO client under the namespace the app imports
// (Socket.Quobject.SocketIoClientDotNet.Client): hands on to the SocketIoClientDotNet package, whose
// own namespace is Quobject.SocketIoClientDotNet.Client. Options.Cookies go in the handshake's
// Cookie header; a URL path such as "/socket" is the Socket.IO namespace. Only the websocket
// transport is used: the package sends the Cookies option on websocket requests, not on polling.
// Each call makes a new connection (ForceNew), with the cookies it is given: the package would
// otherwise hand back its cached, already disconnected socket of the same URL. The connection is
// opened on the next frame, once the caller has set its handlers: the package connects on its own
// threads, and a connect made at once could come before the caller's On(EVENT_CONNECT).
using Sio = Quobject.SocketIoClientDotNet.Client;

namespace Socket.Quobject.SocketIoClientDotNet.Client
{
    public static class IO
    {
        public class Options : Sio.IO.Options
        {
        }

        public static Socket Socket(string uri, Options opts)
        {
            opts.ForceNew = true;
            opts.AutoConnect = false;
            opts.Timeout = 3000;
            opts.Transports = System.Collections.Immutable.ImmutableList.Create("websocket");
            var socket = Sio.IO.Socket(uri, opts);
            UnityEngine.Engine.Post(() => socket.Connect());
            return new Socket(socket);
        }
    }
}
