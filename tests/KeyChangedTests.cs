/*
 * Handlers in each test record the uuids they receive in lists, and the asserts then check both
 * the order of the uuids and which raises reached each handler. xUnit builds a new instance for
 * each test, so every test gets its own server, provider and handlers.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Stubs;
using Xunit;

namespace CryptoManagerLib.Tests
{
    /// <summary>
    /// KeyChanged through the event provider, created as the runtime creates it, with the
    /// stand-in server as its container. No test removes the last handler: that releases the
    /// connection point, which needs Windows COM.
    /// </summary>
    public class KeyChangedTests
    {
        private readonly CryptoMgrServer m_Server = new CryptoMgrServer();
        private readonly ICryptoMgrEvents_Event m_Mgr;

        public KeyChangedTests()
        {
            Type providerType = typeof(ICryptoMgrEvents_Event).GetCustomAttribute<ComEventInterfaceAttribute>().EventProvider;
            // The server is the constructor argument, so the provider looks up its connection
            // point there.
            m_Mgr = (ICryptoMgrEvents_Event)Activator.CreateInstance(providerType, m_Server);
        }

        [Fact]
        public void EachHandlerReceivesTheKeysChangedWhileItIsAdded()
        {
            List<string> first = new List<string>();
            List<string> second = new List<string>();
            ICryptoMgrEvents_KeyChangedEventHandler firstHandler = uuid => first.Add(uuid);
            ICryptoMgrEvents_KeyChangedEventHandler secondHandler = uuid => second.Add(uuid);
            m_Mgr.KeyChanged += firstHandler;
            m_Mgr.KeyChanged += secondHandler;
            m_Server.RaiseKeyChanged("key-1");
            // The first handler stays added, so this removal never releases the connection point.
            m_Mgr.KeyChanged -= secondHandler;
            m_Server.RaiseKeyChanged("key-2");

            Assert.Equal(new[] { "key-1", "key-2" }, first);
            Assert.Equal(new[] { "key-1" }, second);
        }

        [Fact]
        public void HandlerAddedTwiceIsCalledTwiceAndNeedsTwoRemoves()
        {
            List<string> twice = new List<string>();
            List<string> other = new List<string>();
            ICryptoMgrEvents_KeyChangedEventHandler twiceHandler = uuid => twice.Add(uuid);
            // This handler is never removed, so removing twiceHandler twice still leaves one
            // handler added.
            m_Mgr.KeyChanged += uuid => other.Add(uuid);
            m_Mgr.KeyChanged += twiceHandler;
            m_Mgr.KeyChanged += twiceHandler;
            m_Server.RaiseKeyChanged("key-1");
            m_Mgr.KeyChanged -= twiceHandler;
            m_Server.RaiseKeyChanged("key-2");
            m_Mgr.KeyChanged -= twiceHandler;
            m_Server.RaiseKeyChanged("key-3");

            // Both copies received key-1, the one copy left after the first removal received
            // key-2, and none received key-3.
            Assert.Equal(new[] { "key-1", "key-1", "key-2" }, twice);
            Assert.Equal(new[] { "key-1", "key-2", "key-3" }, other);
        }
    }
}
