using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Stubs;

namespace CryptoManagerLib.Example
{
    /// <summary>
    /// Listens for KeyChanged as a caller of CryptoMgr does. On Windows, `mgr.KeyChanged += handler`
    /// makes the runtime create the event provider that ICryptoMgrEvents_Event names, with the
    /// server object as its container; without COM this program does that part itself, with the
    /// stand-in CryptoMgrServer as the container.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            CryptoMgrServer server = new CryptoMgrServer();
            Type providerType = typeof(ICryptoMgrEvents_Event).GetCustomAttribute<ComEventInterfaceAttribute>().EventProvider;
            ICryptoMgrEvents_Event mgr = (ICryptoMgrEvents_Event)Activator.CreateInstance(providerType, server);

            ICryptoMgrEvents_KeyChangedEventHandler first = uuid => Console.WriteLine("first handler received KeyChanged(" + uuid + ")");
            ICryptoMgrEvents_KeyChangedEventHandler second = uuid => Console.WriteLine("second handler received KeyChanged(" + uuid + ")");
            mgr.KeyChanged += first;
            mgr.KeyChanged += second;
            server.RaiseKeyChanged("{6F1C2A9E-3B4D-4E8F-9A01-2C3D4E5F6A7B}");

            // The first handler stays advised: removing the last one releases the server's
            // connection point, which needs Windows COM.
            mgr.KeyChanged -= second;
            server.RaiseKeyChanged("{0A1B2C3D-4E5F-4071-8293-A4B5C6D7E8F9}");
        }
    }
}
