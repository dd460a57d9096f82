/*
 * Declares to the .NET runtime a set of COM interfaces and creatable classes, so managed code can
 * call the methods they name as implemented by native COM servers. Each ComImport interface fixes
 * the dispatch IDs and marshaling of its methods, and each coclass interface with a CoClass
 * attribute lets a caller write new on the interface to create the named class. Calls go from the
 * caller through the runtime-callable wrapper. Byte data travels as SAFEARRAYs of VT_UI1, index
 * lists as VT_UI4 and strings as BSTRs. KeyChanged notifications go the other way, through a
 * connection point that the event provider tears down under a lock on itself. The enums carry the
 * integer codes these methods send and return.
 */
namespace CryptoManagerLib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Threading;
    

    /// <summary>
    /// Dual, non-extensible interface, so callers can bind through its vtable or through IDispatch
    /// using the DispIds below. The order of the method declarations therefore fixes the vtable
    /// slots and must match the server; moving a method changes which native method a call reaches.
    /// None of the methods has PreserveSig, so a failing HRESULT is thrown as a COMException and
    /// each declared return type is the native retval.
    /// </summary>
    [ComImport, Guid("0C95028E-CE90-4076-A979-AD8289D60784"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface ICryptoMgr
    {
        /// <summary>
        /// DispIds in this group run from 11 to 0x1a, and the hex ones continue the decimal count:
        /// DispId(0x10) is 16, which follows 15 on QuoteWithKeyEx2. Byte buffers marshal as
        /// SAFEARRAYs of VT_UI1 and pcrList as a SAFEARRAY of VT_UI4, so callers pass byte[] and
        /// uint[] typed as Array.
        /// </summary>
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)]
        Array QuoteWithCert([MarshalAs(UnmanagedType.Interface), In] CAPICOM.Certificate cert, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1), In] Array xData, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI4), In] Array pcrList);
        /// <summary>
        /// The key is marshaled as a VARIANT (UnmanagedType.Struct on object) passed by reference.
        /// Any object the marshaler can turn into a VARIANT compiles here; which kinds of object
        /// the call accepts is up to the COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(12)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)]
        Array QuoteWithKey([In, MarshalAs(UnmanagedType.Struct)] ref object key, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] Array xData, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI4), In] Array pcrList);
        /// <summary>
        /// Instead of one returned buffer, this form hands back two out byte arrays, tbsData and
        /// signature, converted from the SAFEARRAYs the callee fills.
        /// </summary>
        [DispId(13), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void QuoteWithCertEx([MarshalAs(UnmanagedType.Interface), In] CAPICOM.Certificate cert, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] Array xData, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI4), In] Array pcrList, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] out Array tbsData, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] out Array signature);
        [DispId(14), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void QuoteWithKeyEx([MarshalAs(UnmanagedType.Struct), In] ref object key, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1), In] Array xData, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI4), In] Array pcrList, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] out Array tbsData, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] out Array signature);
        /// <summary>
        /// The methods ending in 2, Ex2 and Ex3 identify the key by tkuuid passed as a VT_UI1 byte
        /// array. GetPublicKeyInfo and the methods from DispId 0x65 on take tkuuid as a BSTR string
        /// instead.
        /// </summary>
        [DispId(15), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void QuoteWithKeyEx2([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1), In] Array tkuuid, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] Array xData, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI4)] Array pcrList, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] out Array tbsData, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] out Array signature);
        [DispId(0x10), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)]
        Array QuoteWithKey2([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] Array tkuuid, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1), In] Array xData, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI4)] Array pcrList);
        /// <summary>
        /// Adds a third out buffer, composite, after tbsData and signature. Arguments are matched
        /// by position in both vtable and dispatch calls, so the out parameters must stay in this
        /// order.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x11)]
        void QuoteWithKeyEx3([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1), In] Array tkuuid, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1), In] Array xData, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI4), In] Array pcrList, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] out Array tbsData, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] out Array signature, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] out Array composite);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x12)]
        void QuoteWithCertEx2([MarshalAs(UnmanagedType.Interface), In] CAPICOM.Certificate cert, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1), In] Array xData, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI4)] Array pcrList, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] out Array tbsData, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] out Array signature, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] out Array composite);
        /// <summary>
        /// sealingSecret is a separate byte array after pcrList. Swapping xData and sealingSecret
        /// still compiles because both are typed Array, so argument order is the only guard.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(20)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)]
        Array SealWithCertUsingCurrentPcrs([MarshalAs(UnmanagedType.Interface), In] CAPICOM.Certificate cert, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] Array xData, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI4), In] Array pcrList, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1), In] Array sealingSecret);
        [DispId(0x15), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)]
        Array SealWithKeyUsingCurrentPcrs([In, MarshalAs(UnmanagedType.Struct)] ref object key, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1), In] Array xData, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI4), In] Array pcrList, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1), In] Array sealingSecret);
        /// <summary>
        /// The unseal methods take sealingSecret before encData, which is the reverse of the seal
        /// methods, where xData comes before sealingSecret.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x16)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)]
        Array UnsealWithCert([MarshalAs(UnmanagedType.Interface), In] CAPICOM.Certificate cert, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1), In] Array sealingSecret, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1), In] Array encData);
        [DispId(0x17), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)]
        Array UnsealWithKey([MarshalAs(UnmanagedType.Struct), In] ref object key, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] Array sealingSecret, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] Array encData);
        [DispId(0x18), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)]
        Array SealWithKeyUsingCurrentPcrs2([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] Array tkuuid, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1), In] Array xData, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI4), In] Array pcrList, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] Array sealingSecret);
        [DispId(0x19), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)]
        Array UnsealWithKey2([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1), In] Array tkuuid, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1), In] Array sealingSecret, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1), In] Array encData);
        /// <summary>
        /// Returns the key's modulus and exponent as two separate out byte arrays rather than one
        /// blob, and takes tkuuid as a BSTR.
        /// </summary>
        [DispId(0x1a), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetPublicKeyInfo([MarshalAs(UnmanagedType.BStr), In] string tkuuid, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] out Array modulus, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] out Array exponent);
        /// <summary>
        /// The second group of DispIds starts at 0x65, which is 101.
        /// </summary>
        [DispId(0x65), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)]
        string GenerateKey([In, MarshalAs(UnmanagedType.BStr)] string Password);
        /// <summary>
        /// StorageType and BitLength marshal as 32-bit unsigned integers, and EncScheme, SigScheme
        /// and Usage as 16-bit ones. The two bools marshal as VARIANT_BOOL, the default for COM
        /// interface parameters, and the result comes back as a BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x66)] [return: MarshalAs(UnmanagedType.BStr)]
        string GenerateKeyEx([In] uint StorageType, [In] uint BitLength, [In] ushort EncScheme, [In] ushort SigScheme, [In] ushort Usage, [In] bool IsMigratable, [In] bool IsProtected, [In, MarshalAs(UnmanagedType.BStr)] string Password);
        /// <summary>
        /// b64data and the returned value are plain BSTRs. No conversion of the text happens in
        /// this declaration.
        /// </summary>
        [DispId(0x67), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)]
        string Bind([In, MarshalAs(UnmanagedType.BStr)] string tkuuid, [MarshalAs(UnmanagedType.BStr), In] string b64data);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x68)] [return: MarshalAs(UnmanagedType.BStr)]
        string UnBind([MarshalAs(UnmanagedType.BStr), In] string tkuuid, [In, MarshalAs(UnmanagedType.BStr)] string b64boundData);
        /// <summary>
        /// currentKeyPassword is an optional VARIANT that callers may leave out. The int result is
        /// the method's retval, separate from the HRESULT, which throws on failure.
        /// </summary>
        [DispId(0x69), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int ChangeKeyAuth([In, MarshalAs(UnmanagedType.BStr)] string keyuuid, [In, MarshalAs(UnmanagedType.BStr)] string newKeyPassword, [Optional, In, MarshalAs(UnmanagedType.Struct)] object currentKeyPassword);
        /// <summary>
        /// Identifies the key by ContainerName plus an int KeyType rather than by keyuuid; the
        /// optional current password works as in ChangeKeyAuth.
        /// </summary>
        [DispId(0x6a), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int ChangeKeyAuth2([MarshalAs(UnmanagedType.BStr), In] string ContainerName, [In] int KeyType, [In, MarshalAs(UnmanagedType.BStr)] string newKeyPassword, [Optional, In, MarshalAs(UnmanagedType.Struct)] object currentKeyPassword);
        /// <summary>
        /// Unlike the two methods above, both passwords are required BSTRs and no value is
        /// returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x6b)]
        void ChangeKeyAuthNoVaultUpdate([In, MarshalAs(UnmanagedType.BStr)] string keyuuid, [In, MarshalAs(UnmanagedType.BStr)] string currentKeyPassword, [MarshalAs(UnmanagedType.BStr), In] string newKeyPassword);
        [DispId(0x6c), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Dummy([In] CRYPTO_MANAGER_ERRORS error);
        /// <summary>
        /// IsKeyProtected, IsKeyValid and IsTPMAvailable answer through the retval as VARIANT_BOOL.
        /// A false result and a failed call are therefore distinct, because a failed call throws.
        /// </summary>
        [DispId(0x6d), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool IsKeyProtected([MarshalAs(UnmanagedType.BStr), In] string tkuuid);
        /// <summary>
        /// DispId(110) is 0x6e, which fills the gap between 0x6d and 0x6f.
        /// </summary>
        [DispId(110), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void DeleteKey([In, MarshalAs(UnmanagedType.BStr)] string tkuuid);
        [DispId(0x6f), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool IsKeyValid([In, MarshalAs(UnmanagedType.BStr)] string tkuuid);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x70)]
        void Fire();
        [DispId(0x71), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool IsTPMAvailable();
    }

    /// <summary>
    /// Coclass interface that a caller news up; CoClass makes `new CryptoMgr()` create
    /// CryptoMgrClass, and ICryptoMgrEvents_Event adds its KeyChanged event.
    /// </summary>
    [ComImport, Guid("0C95028E-CE90-4076-A979-AD8289D60784"), CoClass(typeof(CryptoMgrClass))]
    public interface CryptoMgr : ICryptoMgr, ICryptoMgrEvents_Event
    {
    }

    /// <summary>
    /// A separate dual interface with its own GUID. Its DispIds restart at 1 because each interface
    /// has its own dispatch ID space.
    /// </summary>
    [ComImport, Guid("EFE905CF-9445-4D95-BB04-F2871069B2D2"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface ICryptoMgr2
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)]
        string GenerateAIKKey([MarshalAs(UnmanagedType.BStr), In] string ownerPassword);
    }

    /// <summary>
    /// Has the same GUID as ICryptoMgr2 and adds no members, so casting to either one reaches the
    /// same COM interface. CoClass makes new CryptoMgr2() create CryptoMgr2Class.
    /// </summary>
    [ComImport, Guid("EFE905CF-9445-4D95-BB04-F2871069B2D2"), CoClass(typeof(CryptoMgr2Class))]
    public interface CryptoMgr2 : ICryptoMgr2
    {
    }

    /// <summary>
    /// Dispatch-only source interface: KeyChanged arrives through IDispatch::Invoke with DispId 1.
    /// That number, not the method's position, must match what the server sends.
    /// </summary>
    [ComImport, Guid("49C911CD-16B7-41A0-856E-0DBAEF28E12B"), TypeLibType(TypeLibTypeFlags.FDispatchable), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICryptoMgrEvents
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void KeyChanged([In, MarshalAs(UnmanagedType.BStr)] string uuid);
    }
    /// <summary>
    /// ComVisible(false) keeps this delegate out of what is exposed to COM. Handlers receive the
    /// uuid BSTR from the KeyChanged callback as a string.
    /// </summary>
    [ComVisible(false)]
    public delegate void ICryptoMgrEvents_KeyChangedEventHandler([In, MarshalAs(UnmanagedType.BStr)] string uuid);

    /// <summary>
    /// Managed view of ICryptoMgrEvents; when a caller subscribes to KeyChanged, the runtime
    /// creates the provider named here with the server object as its container.
    /// </summary>
    [ComEventInterface(typeof(ICryptoMgrEvents), typeof(ICryptoMgrEvents_EventProvider))]
    public interface ICryptoMgrEvents_Event
    {
        event ICryptoMgrEvents_KeyChangedEventHandler KeyChanged;
    }

    internal sealed partial class ICryptoMgrEvents_EventProvider
    {
        /// <summary>
        /// C# reserves the names add_KeyChanged and remove_KeyChanged, so the event is implemented
        /// explicitly and its accessors call those methods.
        /// </summary>
        event ICryptoMgrEvents_KeyChangedEventHandler ICryptoMgrEvents_Event.KeyChanged
        {
            add { add_KeyChanged(value); }
            remove { remove_KeyChanged(value); }
        }
        /// <summary>
        /// Called by Dispose: unadvises every sink still in the list and releases the connection
        /// point, under the same lock as add and remove, as removing the last sink does.
        /// </summary>
        public void Finalize()
        {
            // Locking on the provider itself keeps any other code that takes the same lock from
            // changing m_aEventSinkHelpers while the loop walks it. The finally block releases the
            // lock even if Unadvise or ReleaseComObject throws.
            Monitor.Enter(this);
            try
            {
                // A null connection point means there is nothing to tear down. After the fields
                // are nulled below, a second call to this method does nothing.
                if (m_ConnectionPoint != null)
                {
                    foreach (ICryptoMgrEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
                    {
                        // Each sink's cookie is the token the connection point returned when that
                        // sink was advised. Unadvise with it detaches that sink, so the server
                        // stops calling it.
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    // Releases the wrapper's reference to the connection point. This comes after
                    // all the Unadvise calls because those need the live interface.
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                    // Nulling both fields makes later calls skip the block above and drops this
                    // object's references to the sink helpers.
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
    }

    /// <summary>
    /// Open returns an int, and Close, GetRefCount and KeyOperate each take an int hdl as their
    /// first argument. As with the other dual interfaces, the declaration order fixes the vtable
    /// slots.
    /// </summary>
    [ComImport, Guid("70501E08-3CB5-428E-AC46-663AA2C829B8"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface ISessionCryptoManager
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int Open();
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Close([In] int hdl);
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int GetRefCount([In] int hdl);
        /// <summary>
        /// A single entry point for several operations: operateType selects one of the
        /// SESSION_KEY_OPERATION_TYPE values. The enum arguments marshal as their 32-bit integer
        /// values, so KEY_UNSEAL travels as 2 and KST_SYSTEM as 2.
        /// </summary>
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)]
        Array KeyOperate([In] int hdl, [In] SESSION_KEY_OPERATION_TYPE operateType, [MarshalAs(UnmanagedType.BStr), In] string tkuuid, [In] KEY_STORAGE_TYPE kst, [In] bool IsProtected, [MarshalAs(UnmanagedType.BStr), In] string Password, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] Array xData, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI4), In] Array pcrList, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1), In] Array operateSecret);
    }

    [ComImport, Guid("70501E08-3CB5-428E-AC46-663AA2C829B8"), CoClass(typeof(SessionCryptoManagerClass))]
    public interface SessionCryptoManager : ISessionCryptoManager
    {
    }

    /// <summary>
    /// Its GenerateKeyEx takes a trailing uuid BSTR that ICryptoMgr's version lacks. The two are
    /// methods of different interfaces and are not interchangeable.
    /// </summary>
    [ComImport, Guid("AB42711B-B955-486D-AFFA-C06CADA03E79"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface IWSKS
    {
        /// <summary>
        /// RETURN_CODE is the native retval, so a result such as WSKS_BADSECRET (-1) comes back as
        /// a value while a failing HRESULT throws; callers must handle both. keyuuid is an out
        /// BSTR.
        /// </summary>
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        RETURN_CODE GetWSKSKey([MarshalAs(UnmanagedType.BStr), In] string secret, [In] KEY_TYPE KeyType, [MarshalAs(UnmanagedType.BStr)] out string keyuuid);
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        RETURN_CODE GetWSKSCert([MarshalAs(UnmanagedType.BStr), In] string secret, [In] KEY_TYPE KeyType, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] out Array certBlob);
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)]
        string GenerateKeyEx([In] uint StorageType, [In] uint BitLength, [In] ushort EncScheme, [In] ushort SigScheme, [In] ushort Usage, [In] bool IsMigratable, [In] bool IsProtected, [MarshalAs(UnmanagedType.BStr), In] string Password, [In, MarshalAs(UnmanagedType.BStr)] string uuid);
    }

    [ComImport, Guid("AB42711B-B955-486D-AFFA-C06CADA03E79"), CoClass(typeof(WSKSClass))]
    public interface WSKS : IWSKS
    {
    }

    /// <summary>
    /// Values are implicit: KST_NONE is 0, KST_USER 1 and KST_SYSTEM 2. Reordering the members
    /// changes the numbers sent to KeyOperate.
    /// </summary>
    public enum KEY_STORAGE_TYPE
    {
        KST_NONE,
        KST_USER,
        KST_SYSTEM
    }

    /// <summary>
    /// Values are WAIK 0, CKS 1 and CKE 2, passed as the KeyType argument of the IWSKS methods.
    /// Inserting a member shifts every later value.
    /// </summary>
    public enum KEY_TYPE
    {
        WAIK,
        CKS,
        CKE
    }

    /// <summary>
    /// Success is 0 and every failure listed here is negative, so result &lt; 0 tests for any of
    /// them. An int outside these five still converts to the enum without error.
    /// </summary>
    public enum RETURN_CODE
    {
        WSKS_SUCCESS,
        WSKS_BADSECRET = -1,
        WSKS_ERROR = -2,
        WSKS_BADKEY = -3,
        WSKS_KEY_NOT_EXIST = -4
    }

    /// <summary>
    /// Values are KEY_UNBIND 0, KEY_UNQUOTE 1 and KEY_UNSEAL 2, passed as operateType to
    /// KeyOperate.
    /// </summary>
    public enum SESSION_KEY_OPERATION_TYPE
    {
        KEY_UNBIND,
        KEY_UNQUOTE,
        KEY_UNSEAL
    }

    /// <summary>
    /// Creatable COM class bound by its GUID: new SessionCryptoManagerClass() asks COM to create
    /// that class, and ClassInterfaceType.None means it exposes only the interfaces it lists. Its
    /// extern methods have no managed body, because the runtime routes each call to the COM object.
    /// Their DispIds and signatures must therefore match ISessionCryptoManager.
    /// </summary>
    [ComImport, Guid("E941351D-4622-4900-99C0-EF4B26975C86"), TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None)]
    public class SessionCryptoManagerClass : ISessionCryptoManager, SessionCryptoManager
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        public virtual extern int Open();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        public virtual extern void Close([In] int hdl);
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern int GetRefCount([In] int hdl);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)]
        public virtual extern Array KeyOperate([In] int hdl, [In] SESSION_KEY_OPERATION_TYPE operateType, [MarshalAs(UnmanagedType.BStr), In] string tkuuid, [In] KEY_STORAGE_TYPE kst, [In] bool IsProtected, [In, MarshalAs(UnmanagedType.BStr)] string Password, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] Array xData, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI4), In] Array pcrList, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] Array operateSecret);
    }

    /// <summary>
    /// Sequential layout with 4-byte packing around a single uint, so the struct is 4 bytes long
    /// with pcrNdx at offset 0.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct _PCR_VALUE_PAIR
    {
        public uint pcrNdx;
    }

    /// <summary>
    /// Creatable in the same way as SessionCryptoManagerClass, and it implements IWSKS through the
    /// runtime rather than in managed code.
    /// </summary>
    [ComImport, Guid("6A5D8EA0-9D97-4DB2-A1D6-EB132E24902F"), TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None)]
    public class WSKSClass : IWSKS, WSKS
    {
        /// <summary>
        /// These signatures must stay identical to those in IWSKS. Changing only one of them makes
        /// calls through the class and calls through the interface marshal differently.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        public virtual extern RETURN_CODE GetWSKSKey([MarshalAs(UnmanagedType.BStr), In] string secret, [In] KEY_TYPE KeyType, [MarshalAs(UnmanagedType.BStr)] out string keyuuid);
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern RETURN_CODE GetWSKSCert([MarshalAs(UnmanagedType.BStr), In] string secret, [In] KEY_TYPE KeyType, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] out Array certBlob);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)] [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GenerateKeyEx([In] uint StorageType, [In] uint BitLength, [In] ushort EncScheme, [In] ushort SigScheme, [In] ushort Usage, [In] bool IsMigratable, [In] bool IsProtected, [MarshalAs(UnmanagedType.BStr), In] string Password, [In, MarshalAs(UnmanagedType.BStr)] string uuid);
    }
}
