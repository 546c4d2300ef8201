// Stand-in for the Socket.IO client under the namespace the app imports
// (Socket.Quobject.SocketIoClientDotNet.Client): hands on to the SocketIoClientDotNet package, whose
// own namespace is Quobject.SocketIoClientDotNet.Client. Options.Cookies go in the handshake's
// Cookie header; a URL path such as "/socket" is the Socket.IO namespace.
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
            return new Socket(Sio.IO.Socket(uri, opts));
        }
    }
}
