using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Xunit;

namespace CryptoManagerLib.Tests
{
    public class ServerCallTests
    {
        /// <summary>
        /// The server's calls need COM, so this checks the join that each of them rests on: the
        /// coclass interface a caller news up names its class, and every member of that class
        /// carries the DispId of the interface member it implements.
        /// </summary>
        [Theory]
        [InlineData(typeof(CryptoMgr), typeof(CryptoMgrClass))]
        [InlineData(typeof(CryptoMgr2), typeof(CryptoMgr2Class))]
        [InlineData(typeof(SessionCryptoManager), typeof(SessionCryptoManagerClass))]
        [InlineData(typeof(WSKS), typeof(WSKSClass))]
        public void ClassOfEachCoclassRepeatsTheInterfaceDispIds(Type coclass, Type coclassClass)
        {
            Assert.Equal(coclassClass, coclass.GetCustomAttribute<CoClassAttribute>().CoClass);
            foreach (Type itf in coclassClass.GetInterfaces())
            {
                InterfaceMapping map = coclassClass.GetInterfaceMap(itf);
                for (int index = 0; index < map.InterfaceMethods.Length; index++)
                {
                    Assert.True(map.InterfaceMethods[index].GetCustomAttribute<DispIdAttribute>()?.Value == map.TargetMethods[index].GetCustomAttribute<DispIdAttribute>()?.Value,
                        itf.Name + "." + map.InterfaceMethods[index].Name);
                }
            }
        }
    }
}
