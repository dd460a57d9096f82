/*
 * Declares the managed COM interop surface for a crypto manager component: a set of HRESULT error
 * codes, a COM-imported class whose bodiless methods the runtime forwards to the COM object by
 * dispatch id, and the plumbing that delivers its KeyChanged event. Event delivery runs through
 * two cooperating types. The provider lazily finds the event connection point on the COM object,
 * advises one sink helper per subscribed delegate, and keeps those helpers in a list. The sink
 * helper receives each KeyChanged callback and passes it on to its delegate. A second COM-imported
 * class exposes a single key-generation method.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using CAPICOM;
namespace CryptoManagerLib
{
    // Summary:
    //     Specifies the hr errors of CryptoMgr.
    public enum CRYPTO_MANAGER_ERRORS
    {
        /// <summary>
        /// All values are negative as Int32 because each is an HRESULT with the failure bit set, so
        /// a caught COMException's HResult can be compared against them directly; apart from
        /// ACCESS_DENIED, the codes run consecutively one apart from INVALID_PASSWORD to
        /// INVALID_TPM.
        /// </summary>
        E_CRYPTOMGR_ACCESS_DENIED = -2147221418,
        E_CRYPTOMGR_INVALID_PASSWORD = -2147184639,
        E_CRYPTOMGR_ERROR_USER_CANCEL = -2147184638,
        E_CRYPTOMGR_NEW_PWD_NOT_CACHED = -2147184637,
        E_CRYPTOMGR_KEY_NOT_PROTECTED = -2147184636,
        E_CRYPTOMGR_PWD_NOT_FOUND = -2147184635,
        E_CRYPTOMGR_CHANGE_KEYAUTH_FAILED = -2147184634,
        E_CRYPTOMGR_INVALID_PASSWORD_LENGTH = -2147184633,
        E_CRYPTOMGR_KEY_NOT_FOUND = -2147184632,
        E_CRYPTOMGR_CHANGE_KEYAUTH_BACK_FAILED = -2147184631,
        E_CRYPTOMGR_BAD_PARAMETER = -2147184630,
        E_CRYPTOMGR_INVALID_TPM = -2147184629,
    }
    /// <summary>
    /// ComImport with this Guid means that constructing the class with new activates the COM object
    /// with that CLSID; ComSourceInterfaces names the outgoing event interface that KeyChanged
    /// subscriptions connect to.
    /// </summary>
    [ComImport,
    ComSourceInterfaces("CryptoManagerLib.ICryptoMgrEvents\0\0"), Guid("73E90675-163D-48DF-8EE1-3E5B7093C02F"),
    ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class CryptoMgrClass : ICryptoMgr, CryptoMgr, ICryptoMgrEvents_Event
    {
        /// <summary>
        /// Every extern method here has no managed body: InternalCall with MethodCodeType.Runtime
        /// makes the runtime dispatch the call through the COM interface, and the DispId must match
        /// the type library entry or the wrong member is invoked.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(11)]
        public virtual extern Array QuoteWithCert([In, MarshalAs(UnmanagedType.Interface)] Certificate cert, [In] Array xData, [In] Array pcrList);
        /// <summary>
        /// The key is marshalled as a VARIANT (UnmanagedType.Struct on an object), and it is passed
        /// by reference, so the callee may replace the caller's value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(12)]
        public virtual extern Array QuoteWithKey([In, MarshalAs(UnmanagedType.Struct)] ref object key, [In] Array xData, [In] Array pcrList);
        /// <summary>
        /// Unlike QuoteWithCert, the Ex form returns nothing directly and hands back its results as
        /// two out arrays, tbsData and signature.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(13)]
        public virtual extern void QuoteWithCertEx([In, MarshalAs(UnmanagedType.Interface)] Certificate cert, [In] Array xData, [In] Array pcrList, out Array tbsData, out Array signature);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(14)]
        public virtual extern void QuoteWithKeyEx([In, MarshalAs(UnmanagedType.Struct)] ref object key, [In] Array xData, [In] Array pcrList, out Array tbsData, out Array signature);
        /// <summary>
        /// Methods suffixed 2 or 3 identify the key by a tkuuid array instead of a Certificate or a
        /// VARIANT key object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(15)]
        public virtual extern void QuoteWithKeyEx2([In] Array tkuuid, [In] Array xData, [In] Array pcrList, out Array tbsData, out Array signature);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(16)]
        public virtual extern Array QuoteWithKey2([In] Array tkuuid, [In] Array xData, [In] Array pcrList);
        /// <summary>
        /// Adds a third out array, composite, to the two returned by QuoteWithKeyEx.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(17)]
        public virtual extern void QuoteWithKeyEx3([In] Array tkuuid, [In] Array xData, [In] Array pcrList, out Array tbsData, out Array signature, out Array composite);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(18)]
        public virtual extern void QuoteWithCertEx2([In, MarshalAs(UnmanagedType.Interface)] Certificate cert, [In] Array xData, [In] Array pcrList, out Array tbsData, out Array signature, out Array composite);
        /// <summary>
        /// In the Seal methods sealingSecret is the last parameter, whereas in the Unseal methods
        /// it comes before encData, so positional calls must follow each signature.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(20)]
        public virtual extern Array SealWithCertUsingCurrentPcrs([In, MarshalAs(UnmanagedType.Interface)] Certificate cert, [In] Array xData, [In] Array pcrList, [In] Array sealingSecret);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(21)]
        public virtual extern Array SealWithKeyUsingCurrentPcrs([In, MarshalAs(UnmanagedType.Struct)] ref object key, [In] Array xData, [In] Array pcrList, [In] Array sealingSecret);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(22)]
        public virtual extern Array UnsealWithCert([In, MarshalAs(UnmanagedType.Interface)] Certificate cert, [In] Array sealingSecret, [In] Array encData);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(23)]
        public virtual extern Array UnsealWithKey([In, MarshalAs(UnmanagedType.Struct)] ref object key, [In] Array sealingSecret, [In] Array encData);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(24)]
        public virtual extern Array SealWithKeyUsingCurrentPcrs2([In] Array tkuuid, [In] Array xData, [In] Array pcrList, [In] Array sealingSecret);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(25)]
        public virtual extern Array UnsealWithKey2([In] Array tkuuid, [In] Array sealingSecret, [In] Array encData);
        /// <summary>
        /// Takes tkuuid as a BSTR string rather than an Array, and returns the modulus and exponent
        /// through out arrays.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(26)]
        public virtual extern void GetPublicKeyInfo([In, MarshalAs(UnmanagedType.BStr)] string tkuuid, out Array modulus, out Array exponent);
        /// <summary>
        /// The dispatch ids from here on are written in hex: 0x65 is 101, and DeleteKey's decimal
        /// 110 is 0x6e, which fills the gap between 0x6d and 0x6f.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x65)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GenerateKey([In, MarshalAs(UnmanagedType.BStr)] string Password);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x66)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GenerateKeyEx([In] uint StorageType, [In] uint BitLength, [In] ushort EncScheme, [In] ushort SigScheme, [In] ushort Usage, [In] bool IsMigratable, [In] bool IsProtected, [In, MarshalAs(UnmanagedType.BStr)] string Password);
        /// <summary>
        /// Bind and UnBind take and return plain BSTR strings rather than arrays.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x67)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string Bind([In, MarshalAs(UnmanagedType.BStr)] string tkuuid, [In, MarshalAs(UnmanagedType.BStr)] string b64data);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x68)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string UnBind([In, MarshalAs(UnmanagedType.BStr)] string tkuuid, [In, MarshalAs(UnmanagedType.BStr)] string b64boundData);
        /// <summary>
        /// currentKeyPassword is an optional VARIANT, so callers can omit it, and the method
        /// returns an int status rather than throwing for every outcome.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x69)]
        public virtual extern int ChangeKeyAuth([In, MarshalAs(UnmanagedType.BStr)] string keyuuid, [In, MarshalAs(UnmanagedType.BStr)] string newKeyPassword, [Optional, In, MarshalAs(UnmanagedType.Struct)] object currentKeyPassword);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x6a)]
        public virtual extern int ChangeKeyAuth2([In, MarshalAs(UnmanagedType.BStr)] string ContainerName, [In] int KeyType, [In, MarshalAs(UnmanagedType.BStr)] string newKeyPassword, [Optional, In, MarshalAs(UnmanagedType.Struct)] object currentKeyPassword);
        /// <summary>
        /// In contrast to ChangeKeyAuth, both passwords are required strings here and the method
        /// returns void.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x6b)]
        public virtual extern void ChangeKeyAuthNoVaultUpdate([In, MarshalAs(UnmanagedType.BStr)] string keyuuid, [In, MarshalAs(UnmanagedType.BStr)] string currentKeyPassword, [In, MarshalAs(UnmanagedType.BStr)] string newKeyPassword);
        /// <summary>
        /// The only parameter is of type CRYPTO_MANAGER_ERRORS, which ties that enum into this COM
        /// signature.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x6c)]
        public virtual extern void Dummy([In] CRYPTO_MANAGER_ERRORS error);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x6d)]
        public virtual extern bool IsKeyProtected([In, MarshalAs(UnmanagedType.BStr)] string tkuuid);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(110)]
        public virtual extern void DeleteKey([In, MarshalAs(UnmanagedType.BStr)] string tkuuid);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x6f)]
        public virtual extern bool IsKeyValid([In, MarshalAs(UnmanagedType.BStr)] string tkuuid);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x70)]
        public virtual extern void Fire();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0x71)]
        public virtual extern bool IsTPMAvailable();
        /// <summary>
        /// The runtime implements this event through ICryptoMgrEvents_Event's event provider.
        /// </summary>
        public virtual extern event ICryptoMgrEvents_KeyChangedEventHandler KeyChanged;
    }
    /// <summary>
    /// The provider hands an instance of this class to IConnectionPoint.Advise, and the COM object
    /// calls KeyChanged on it when the event fires.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class ICryptoMgrEvents_SinkHelper : ICryptoMgrEvents
    {
        /// <summary>
        /// Stays null until add_KeyChanged assigns it, which happens only after Advise has
        /// returned.
        /// </summary>
        public ICryptoMgrEvents_KeyChangedEventHandler m_KeyChangedDelegate;
        /// <summary>
        /// Holds the cookie returned by Advise; remove_KeyChanged needs it for Unadvise to detach
        /// this exact sink.
        /// </summary>
        public int m_dwCookie;
        public void KeyChanged(string uuid)
        {
            // The null check covers a callback that arrives between Advise and the delegate
            // assignment in add_KeyChanged.
            if (m_KeyChangedDelegate != null)
            {
                m_KeyChangedDelegate.Invoke(uuid);
            }
        }
        /// <summary>
        /// Internal, so only this assembly creates sinks; both fields start empty and are filled in
        /// by add_KeyChanged.
        /// </summary>
        internal ICryptoMgrEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_KeyChangedDelegate = null;
        }
    }
    internal sealed partial class ICryptoMgrEvents_EventProvider : ICryptoMgrEvents_Event, IDisposable
    {
        /// <summary>
        /// Requires m_ConnectionPointContainer, which the constructor sets; it is called on the
        /// first subscription and called again after the last subscription has been removed.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint connectionPoint = null;
            Guid eventsGuid = typeof(ICryptoMgrEvents).GUID;
            // Looks up the connection point by the GUID of ICryptoMgrEvents; if the container has
            // no such point, the call fails and no sink gets advised.
            m_ConnectionPointContainer.FindConnectionPoint(ref eventsGuid, out connectionPoint);
            m_ConnectionPoint = connectionPoint;
            // Starts a fresh list, replacing the null that remove_KeyChanged leaves behind once
            // the last sink is removed.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        public void add_KeyChanged(ICryptoMgrEvents_KeyChangedEventHandler value)
        {
            // Locking on this serializes add and remove, so Init, the list and the connection
            // point are never changed concurrently.
            Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                ICryptoMgrEvents_SinkHelper sinkHelper = new ICryptoMgrEvents_SinkHelper();
                int cookie;
                // Each subscription gets its own sink and its own cookie, so adding the same
                // delegate twice produces two independent sinks.
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_KeyChangedDelegate = value;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
        public void remove_KeyChanged(ICryptoMgrEvents_KeyChangedEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                // The list is null before any add and after the last removal, and in that case
                // nothing is done.
                if (m_aEventSinkHelpers != null)
                {
                    // The count is captured before RemoveAt; it equals 1 only when the matched
                    // sink was the last one.
                    int sinkCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < sinkCount; index++)
                    {
                        ICryptoMgrEvents_SinkHelper sinkHelper = (ICryptoMgrEvents_SinkHelper)m_aEventSinkHelpers[index];

                        // Delegate Equals compares the target and the method list, so only a
                        // handler equal to one that was added can match.
                        if (sinkHelper.m_KeyChangedDelegate != null && sinkHelper.m_KeyChangedDelegate.Equals(value))
                        {
                            // Only the first matching sink is removed; the break below stops the
                            // loop, so the shifted indices left by RemoveAt are never read.
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            // Example: with two handlers added, removing one leaves sinkCount at 2
                            // and keeps the connection point; removing the other then sees 1,
                            // releases the connection point and resets both fields so the next add
                            // runs Init again.
                            if (sinkCount == 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
        /// <summary>
        /// The cast throws InvalidCastException if container does not implement
        /// IConnectionPointContainer; no connection is made until the first add.
        /// </summary>
        public ICryptoMgrEvents_EventProvider(Object container)
        {
            m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
        }
        // Summary:
        //     Runs application-defined tasks associated with freeing, releasing, or resetting
        //     unmanaged resources.
        public void Dispose()
        {
            // Runs the finalization cleanup right away and then suppresses the finalizer, so that
            // cleanup does not run a second time.
            Finalize();
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Set once by the constructor and used by Init every time a connection point is needed.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        private System.Collections.ArrayList m_aEventSinkHelpers;
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
    }
    /// <summary>
    /// A separate COM class with its own CLSID; it has no event source, and its only member is
    /// GenerateAIKKey.
    /// </summary>
    [ComImport,
    Guid("1313D91B-08D0-43D5-A306-0D7C5CF16DB3"),
    ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class CryptoMgr2Class : ICryptoMgr2, CryptoMgr2
    {
        /// <summary>
        /// Takes ownerPassword as a BSTR and returns the result as a BSTR string.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GenerateAIKKey([In, MarshalAs(UnmanagedType.BStr)] string ownerPassword);
    }
}
