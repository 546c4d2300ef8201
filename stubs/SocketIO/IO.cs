// Stand-in for the Socket.IO client under the namespace the app imports
// (Socket.Quobject.SocketIoClientDotNet.Client): hands on to the SocketIoClientDotNet package, whose
// own namespace is Quobject.SocketIoClientDotNet.Client. A URL path such as "/socket" is the
// Socket.IO namespace; Options.Cookies go in the handshake's Cookie header. The connection opens
// on the next frame, once the caller has set its handlers.
using System.Collections.Immutable;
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
            // The package's polling transport sends no headers with its GET requests, so the
            // handshake would lack the cookies; its WebSocket opening request carries them.
            opts.Transports = ImmutableList.Create("websocket");
            // A new connection for each call, so each handshake carries that call's cookies.
            opts.ForceNew = true;
            // The package's WebSocket connect now and then never completes (a TCP connect that
            // finishes at once is not reported); a short timeout lets its reconnection try again.
            opts.Timeout = 2000;
            // The package connects on its own threads: a connect made at once can be over before
            // the caller's On(EVENT_CONNECT), which then never hears of it.
            opts.AutoConnect = false;
            var socket = Sio.IO.Socket(uri, opts);
            var wrapper = new Socket(socket);
            UnityEngine.Engine.Post(() =>
            {
                if (!wrapper.closed)
                {
                    socket.Connect();
                }
            });
            return wrapper;
        }
    }
}
