// Stand-in for the crypto manager COM server's event source, which these machines lack (no
// Windows, no COM, no server). It plays the server object that the runtime hands to
// ICryptoMgrEvents_EventProvider as its container: it hands out one connection point for
// ICryptoMgrEvents, keeps the sinks advised on it, and raises KeyChanged(uuid) on them as the
// server does when a key changes. The example and the tests compile this file in; the library
// does not. Members that nothing calls throw NotImplementedException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using CryptoManagerLib;

namespace Stubs
{
    public sealed class CryptoMgrServer : IConnectionPointContainer, IConnectionPoint
    {
        // What a connection point container returns for an interface it has no connection point for.
        private const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);
        private readonly Dictionary<int, object> m_Sinks = new Dictionary<int, object>();
        private int m_LastCookie;

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != typeof(ICryptoMgrEvents).GUID)
            {
                throw new COMException("No connection point for " + riid, CONNECT_E_NOCONNECTION);
            }
            ppCP = this;
        }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            pdwCookie = ++m_LastCookie;
            m_Sinks.Add(pdwCookie, pUnkSink);
        }

        public void Unadvise(int dwCookie)
        {
            m_Sinks.Remove(dwCookie);
        }

        /// <summary>
        /// Raises KeyChanged on every sink advised at this moment.
        /// </summary>
        public void RaiseKeyChanged(string uuid)
        {
            foreach (ICryptoMgrEvents sink in m_Sinks.Values.ToArray())
            {
                sink.KeyChanged(uuid);
            }
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) => throw new NotImplementedException();
        public void GetConnectionInterface(out Guid pIID) => throw new NotImplementedException();
        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) => throw new NotImplementedException();
        public void EnumConnections(out IEnumConnections ppEnum) => throw new NotImplementedException();
    }
}
