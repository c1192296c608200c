/*
 * Connects a native plugin host to managed code and runs the module's own load and unload
 * bookkeeping. The host's PluginFunc_* entry points forward, mostly through MyPlugin_* methods, to
 * a wrapper class; PluginFunc_DoInit first stores the host pointer and two callbacks in statics so
 * later calls can reach the host. Copy helpers for BSTRs, VARIANTs, interface pointers and shared
 * holders turn failing HRESULTs into MFC exceptions through ThrowComError. LoadModule counts
 * loaded domains and keeps a GCHandle-backed message naming the current load step. DomainUnload
 * and Cleanup decrement that count and run process-wide cleanup only when it reaches zero.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using CrtDetails;

internal partial class Module1
{
	/// <summary>
	/// Set to 1 by the first DomainUnload that gets past its guard, so later unload events skip the
	/// teardown. FixedAddressValueType keeps each of these statics at one address, so native code
	/// can hold pointers to them.
	/// </summary>
	[FixedAddressValueType]
	internal static int isUninitialized;

	[FixedAddressValueType]
	internal static Progress.State firstInitState;

	[FixedAddressValueType]
	internal static bool initFlag;

	[FixedAddressValueType]
	internal static Progress.State secondInitState;

	[FixedAddressValueType]
	internal static int isInitialized;

	[FixedAddressValueType]
	internal static Progress.State thirdInitState;

	[FixedAddressValueType]
	internal static Progress.State fourthInitState;

	/// <summary>
	/// Capacity, in entries, of the per-domain exit list whose bounds are __onexitbegin_app_domain
	/// and __onexitend_app_domain; set to 32 by _initatexit_app_domain.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	[FixedAddressValueType]
	internal static ObjectRoot handleRoot;

	/// <summary>
	/// Start of the per-domain exit list. The end pointer starts equal to it, which means the list
	/// is empty.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Opaque host pointer saved by PluginFunc_DoInit. It is kept so it can be handed back to the
	/// host when calling its callbacks.
	/// </summary>
	internal unsafe static void* hostptr;

	/// <summary>
	/// Host callbacks saved by PluginFunc_DoInit. They stay null until the host calls DoInit.
	/// </summary>
	internal unsafe static delegate* unmanaged[Cdecl]<void*, sbyte*, void*, int> callbackfp_set_strval;

	internal unsafe static delegate* unmanaged[Cdecl]<void*, int, E_SearchStateT, int> callbackfp_notifysearchstatechanged;

	[DllImport("mfc140u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern ATL.StringData* ConstructStringData(ATL.StringData* P_0);

	[DllImport("oleaut32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern uint SysStringByteLen(char* P_0);

	[DllImport("msvcrt.dll", EntryPoint = "strrchr", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern sbyte* FindLastChar(sbyte* P_0, int P_1);

	[DllImport("mfc140u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void AfxThrowOleException(int P_0);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern sbyte* strncpy(sbyte* P_0, sbyte* P_1, uint P_2);

	[DllImport("mfc140u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void AfxThrowMemoryException();

	[DllImport("oleaut32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern char* SysAllocStringByteLen(sbyte* P_0, uint P_1);

	[DllImport("oleaut32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int VariantCopy(tagVARIANT* P_0, tagVARIANT* P_1);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern sbyte* strcpy(sbyte* P_0, sbyte* P_1);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int strcmp(sbyte* P_0, sbyte* P_1);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void delete(void* P_0);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void aek(void* P_0);

	[DllImport("mfc140u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern CWinApp* ConstructWinApp(CWinApp* P_0, char* P_1);

	[DllImport("mfc140u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int InitWinApp(CWinApp* P_0);

	[DllImport("mfc140u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void DestroyWinApp(CWinApp* P_0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _getFiberPtrId();

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void _amsg_exit(int P_0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void __security_init_cookie();

	[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void Sleep(uint P_0);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void ThrowModuleLoadException(string mainMessage, Exception ex);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void ThrowModuleLoadException(string mainMessage);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void aep();

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void RegisterUnloadHandler(EventHandler handler);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void _cexit();

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* P_0);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void terminate();

	/// <summary>
	/// Returns a pointer to the last occurrence of _Ch in the null-terminated _Str, or null if it
	/// does not occur.
	/// </summary>
	internal unsafe static sbyte* strrchr(sbyte* _Str, int _Ch)
	{
		return FindLastChar(_Str, _Ch);
	}

	/// <summary>
	/// Every failing HRESULT except one becomes an OLE exception. The single value sent to
	/// AfxThrowMemoryException is the same code that CopyBstr raises when its allocation fails.
	/// </summary>
	internal static void ThrowComError(int hr)
	{
		if (hr != -2147024882)
		{
			AfxThrowOleException(hr);
		}
		else
		{
			AfxThrowMemoryException();
		}
	}

	[SpecialName]
	internal unsafe static ATL.InterfacePtr* CopyInterfacePtr(ATL.InterfacePtr* e, ATL.InterfacePtr* lp)
	{
		// Only the first four bytes of lp are read, as an int, and that value seeds e.
		InitInterfacePtrBase((ATL.InterfacePtrBase*)e, *(int*)lp);
		return e;
	}

	[SpecialName]
	internal unsafe static ATL.QueryInterfacePtr* CopyQueryInterfacePtr(ATL.QueryInterfacePtr* e, ATL.QueryInterfacePtr* lp)
	{
		InitUnknownPtr((ATL.UnknownPtr*)e, *(IUnknown**)lp);
		return e;
	}

	/// <summary>
	/// Releases the interface held by e through the base release.
	/// </summary>
	internal unsafe static void DestroyUnknownPtr(ATL.UnknownPtr* e)
	{
		ReleaseUnknownPtrBase((ATL.UnknownPtrBase*)e);
	}

	[SpecialName]
	internal unsafe static ATL.CComBSTR* CopyBstr(ATL.CComBSTR* e, ATL.CComBSTR* src)
	{
		*(char**)e = CopyBstrValue(src);
		// A non-null source that produced a null copy means the allocation failed; a null source
		// gives a null copy and throws nothing.
		if (!IsNullBstr(src) && IsNullBstr(e))
		{
			ThrowComError(-2147024882);
		}
		return e;
	}

	internal unsafe static char* CopyBstrValue(ATL.CComBSTR* e)
	{
		// The copy uses the byte length rather than the character count, so the full contents come
		// across even if they contain embedded nulls.
		return !IsNullBstr(e) ? SysAllocStringByteLen((sbyte*)(*(char**)e), SysStringByteLen(*(char**)e)) : null;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNullBstr(ATL.CComBSTR* e)
	{
		return *(char**)e == null;
	}

	[SpecialName]
	internal unsafe static ATL.CComVariant* CopyVariant(ATL.CComVariant* e, ATL.CComVariant* varSrc)
	{
		*(short*)e = (short)VarEnum.VT_EMPTY;
		CopyVariantOrThrow(e, (tagVARIANT*)varSrc);
		return e;
	}

	internal unsafe static int InternalCopyVariant(ATL.CComVariant* e, tagVARIANT* pSrc)
	{
		return VariantCopy((tagVARIANT*)e, pSrc);
	}

	internal unsafe static void CopyVariantOrThrow(ATL.CComVariant* e, tagVARIANT* pSrc)
	{
		int result = InternalCopyVariant(e, pSrc);
		// Before throwing, e is left as a VT_ERROR variant holding the HRESULT in its value field
		// at offset 8. If ThrowComError is caught, the destination then records why the copy
		// failed.
		if (result < 0)
		{
			*(short*)e = (short)VarEnum.VT_ERROR;
			*(int*)((byte*)e + 8) = result;
			ThrowComError(result);
		}
	}

	[SpecialName]
	internal unsafe static ATL.CFileTimeSpan* CopyFileTimeSpan(ATL.CFileTimeSpan* e, ATL.CFileTimeSpan* span)
	{
		*(long*)e = *(long*)span;
		return e;
	}

	internal static int _AfxInitManaged()
	{
		return 0;
	}

	[SpecialName]
	internal unsafe static CArchive* CopyArchive(CArchive* e, CArchive* arSrc)
	{
		ConstructStringData((ATL.StringData*)((byte*)e + 20));
		return e;
	}

	[SpecialName]
	internal unsafe static CDumpContext* CopyDumpContext(CDumpContext* e, CDumpContext* dcSrc)
	{
		return e;
	}

	[SpecialName]
	internal unsafe static SharedHolder* CopyHolder(SharedHolder* e, SharedHolder* cp)
	{
		CopyHolderBase((SharedHolderBase*)e, (SharedHolderBase*)cp);
		return e;
	}

	internal unsafe static ATL.UnknownPtr* InitUnknownPtr(ATL.UnknownPtr* e, IUnknown* lp)
	{
		InitUnknownPtrBase((ATL.UnknownPtrBase*)e, lp);
		return e;
	}

	[SpecialName]
	internal unsafe static SharedHolderBase* CopyHolderBase(SharedHolderBase* e, SharedHolderBase* cp)
	{
		*(void**)e = *(void**)cp;
		AddRefHolder(e);
		return e;
	}

	internal unsafe static void DestroyHolder(SharedHolderBase* e)
	{
		ReleaseHolder(e);
	}

	/// <summary>
	/// The host pointer and both callbacks are stored before MyPlugin_DoInit runs, so
	/// initialization code can already call back into the host. If DoInit is never called, the
	/// callback statics stay null.
	/// </summary>
	internal unsafe static int PluginFunc_DoInit(sbyte* inifilename, sbyte* currentdirectory, int hostversion, void* hostptr, delegate* unmanaged[Cdecl]<void*, sbyte*, void*, int> set_strval, delegate* unmanaged[Cdecl]<void*, int, E_SearchStateT, int> notifysearchstatechanged)
	{
		Module1.hostptr = hostptr;
		callbackfp_set_strval = set_strval;
		callbackfp_notifysearchstatechanged = notifysearchstatechanged;
		return MyPlugin_DoInit();
	}

	internal static int PluginFunc_DoShutDown()
	{
		return MyPlugin_DoShutdown();
	}

	internal unsafe static int PluginFunc_GetStrVal(sbyte* varname, sbyte* destbuf, int maxlen)
	{
		return MyPlugin_GetStrVal(varname, destbuf, maxlen);
	}

	internal unsafe static int PluginFunc_SetStrVal(sbyte* varname, void* val)
	{
		return MyPlugin_SetStrVal(varname, val);
	}

	internal unsafe static int PluginFunc_SupportCheck(sbyte* testname, int version)
	{
		return MyPlugin_SupportCheck(testname, version);
	}

	internal static int PluginFunc_DoAdvConfig()
	{
		return MyPlugin_DoAdvConfig();
	}

	internal static int PluginFunc_DoShowReadMe()
	{
		return MyPlugin_DoShowReadMe();
	}

	internal static int PluginFunc_SetState(int newstateval)
	{
		return MyPlugin_SetState(newstateval);
	}

	internal unsafe static int MyPlugin_DllEntryPoint(HINSTANCE__* hinst, uint reason, void* lpReserved)
	{
		return 1;
	}

	internal static int MyPlugin_DoInit()
	{
		return FARRPluginRCW.MyPlugin_DoInitRCW();
	}

	internal static int MyPlugin_DoShutdown()
	{
		return FARRPluginRCW.MyPlugin_DoShutdown();
	}

	internal unsafe static int MyPlugin_GetStrVal(sbyte* varname, sbyte* destbuf, int maxlen)
	{
		return FARRPluginRCW.MyPlugin_GetStrVal(varname, destbuf, maxlen);
	}

	/// <summary>
	/// The wrapper's outcome is not passed on; this always reports 0 to the host.
	/// </summary>
	internal unsafe static int MyPlugin_SetStrVal(sbyte* varname, void* val)
	{
		FARRPluginRCW.MyPlugin_SetStrVal(varname, val);
		return 0;
	}

	/// <summary>
	/// Returns 1 only when testname matches the single name compared here exactly, including case.
	/// version plays no part in the answer.
	/// </summary>
	internal unsafe static int MyPlugin_SupportCheck(sbyte* testname, int version)
	{
		return (new string(testname) == "FARR") ? 1 : 0;
	}

	internal static int MyPlugin_DoAdvConfig()
	{
		return FARRPluginRCW.MyPlugin_DoAdvConfig();
	}

	internal static int MyPlugin_DoShowReadMe()
	{
		return FARRPluginRCW.MyPlugin_DoShowReadMe();
	}

	/// <summary>
	/// Accepts every state value and always reports 1 without acting on it.
	/// </summary>
	internal static int MyPlugin_SetState(int newstateval)
	{
		return 1;
	}

	internal unsafe static int PluginFunc_Inform_SearchBegins(sbyte* searchstring_raw, sbyte* searchstring_lc_nokeywords, int explicitinvocation)
	{
		return FARRPluginRCW.PluginFunc_Inform_SearchBegins(searchstring_raw, searchstring_lc_nokeywords, explicitinvocation);
	}

	internal unsafe static int PluginFunc_Inform_RegexSearchMatch(sbyte* searchstring_raw, sbyte* searchstring_lc_nokeywords, int regexgroups, sbyte** regexcharps)
	{
		return FARRPluginRCW.PluginFunc_Inform_RegexSearchMatch(searchstring_raw, searchstring_lc_nokeywords, regexgroups, regexcharps);
	}

	internal static void PluginFunc_Inform_SearchEnds()
	{
		FARRPluginRCW.PluginFunc_Inform_SearchEnds();
	}

	internal unsafe static void PluginFunc_Inform_WindowIsHiding(HWND__* hwndp)
	{
		FARRPluginRCW.PluginFunc_Inform_WindowIsHiding(hwndp);
	}

	internal unsafe static void PluginFunc_Inform_WindowIsUnHiding(HWND__* hwndp)
	{
		FARRPluginRCW.PluginFunc_Inform_WindowIsUnHiding(hwndp);
	}

	internal static int PluginFunc_Ask_WantFeature(E_WantFeaturesT featureid)
	{
		return FARRPluginRCW.PluginFunc_Ask_WantFeature(featureid);
	}

	internal static E_SearchStateT PluginFunc_Ask_SearchState()
	{
		return FARRPluginRCW.PluginFunc_Ask_SearchState();
	}

	internal static E_ResultAvailableStateT PluginFunc_Ask_IsAnyResultAvailable()
	{
		return FARRPluginRCW.PluginFunc_Ask_IsAnyResultAvailable();
	}

	internal static int PluginFunc_Ask_HowManyItemResultsAreReady()
	{
		return FARRPluginRCW.PluginFunc_Ask_HowManyItemResultsAreReady();
	}

	internal static int PluginFunc_Request_LockResults(int dolock)
	{
		return FARRPluginRCW.PluginFunc_Request_LockResults(dolock);
	}

	internal unsafe static int PluginFunc_Request_ItemResultByIndex(int resultindex, sbyte* destbuf_path, sbyte* destbuf_caption, sbyte* destbuf_groupname, sbyte* destbuf_iconfilename, void** tagvoidpp, int maxlen, E_ResultPostProcessingT* resultpostprocmodep, int* scorep, E_EntryTypeT* entrytypep)
	{
		return FARRPluginRCW.PluginFunc_Request_ItemResultByIndex(resultindex, destbuf_path, destbuf_caption, destbuf_groupname, destbuf_iconfilename, tagvoidpp, maxlen, resultpostprocmodep, scorep, entrytypep);
	}

	/// <summary>
	/// No text result is offered: the out pointer is set to null and 0 is returned.
	/// </summary>
	internal unsafe static int PluginFunc_Request_TextResultCharp(sbyte** charp)
	{
		*charp = null;
		return 0;
	}

	/// <summary>
	/// Passes the host's out pointer closeafterp straight to the wrapper, which decides whether to
	/// handle the trigger.
	/// </summary>
	internal unsafe static int PluginFunc_Allow_ProcessTrigger(sbyte* destbuf_path, sbyte* destbuf_caption, sbyte* destbuf_groupname, int pluginid, int thispluginid, int score, E_EntryTypeT entrytype, void* tagvoidp, int* closeafterp)
	{
		return FARRPluginRCW.PluginFunc_Allow_ProcessTrigger(destbuf_path, destbuf_caption, destbuf_groupname, pluginid, thispluginid, score, entrytype, tagvoidp, closeafterp);
	}

	internal unsafe static int PluginFunc_Do_AdjustResultScore(sbyte* itempath, int* scorep)
	{
		return FARRPluginRCW.PluginFunc_Do_AdjustResultScore(itempath, scorep);
	}

	internal unsafe static void SerializeObject(CObject* e, CArchive* ar)
	{
	}

	/// <summary>
	/// Frees p through the imported native delete.
	/// </summary>
	internal unsafe static void DeleteObject(void* p)
	{
		delete(p);
	}

	internal unsafe static void AssertValidObject(CObject* e)
	{
	}

	internal unsafe static void DumpObject(CObject* e, CDumpContext* dc)
	{
	}

	/// <summary>
	/// No message entries of its own; the base map is returned unchanged.
	/// </summary>
	internal unsafe static AFX_MSGMAP* GetAppMessageMap(CMSVC_TestPluginApp* e)
	{
		return GetBaseMessageMap();
	}

	internal unsafe static void DestroyApp(CMSVC_TestPluginApp* e)
	{
		DestroyWinApp((CWinApp*)e);
	}

	/// <summary>
	/// The result of InitWinApp is dropped, and 1 is returned in every case.
	/// </summary>
	internal unsafe static int InitApp(CMSVC_TestPluginApp* e)
	{
		InitWinApp((CWinApp*)e);
		return 1;
	}

	/// <summary>
	/// uint.MaxValue is the "not set" marker for both reason fields. The DllMain reason values 1
	/// and 0 are the standard process attach and detach codes.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsDllMainReasonSet()
	{
		return __native_dllmain_reason != uint.MaxValue;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsProcessAttach()
	{
		return __native_dllmain_reason == 1u;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsProcessDetach()
	{
		return __native_dllmain_reason == 0u;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsVcclritReasonSet()
	{
		return __native_vcclrit_reason != uint.MaxValue;
	}

	/// <summary>
	/// Initialization is refused only while a DllMain reason is set to process attach or detach and
	/// no vcclrit reason is set. Example: reason 1 with vcclrit unset returns false; reason 2 with
	/// vcclrit unset returns true, and so does any reason once vcclrit is set.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSafeToInitialize()
	{
		if (__native_dllmain_reason == uint.MaxValue)
		{
			return true;
		}
		if (__native_vcclrit_reason != uint.MaxValue)
		{
			return true;
		}
		return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
	}

	internal unsafe static int KeepAliveCallback(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// True when the current phase's work is still pending. In the process phase this also requires
	/// native startup to still be uninitialized, so a native start already under way is not
	/// repeated.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsInitialization()
	{
		return (IsDomainPhase() && !domainInitDone) || (IsProcessPhase() && !processInitDone && __native_startup_state == __enative_startup_state.__uninitialized);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool GetDefaultDomainFlag()
	{
		return defaultDomainFlag;
	}

	internal static void ResetInitialized()
	{
		isInitialized = 0;
	}

	internal static void ResetUninitialized()
	{
		isUninitialized = 0;
	}

	internal static void ResetInitFlag()
	{
		initFlag = false;
	}

	internal static void ResetThirdInitState()
	{
		thirdInitState = Progress.State.NotStarted;
	}

	internal static void ResetSecondInitState()
	{
		secondInitState = Progress.State.NotStarted;
	}

	internal static void ResetFourthInitState()
	{
		fourthInitState = Progress.State.NotStarted;
	}

	internal static void ResetFirstInitState()
	{
		firstInitState = Progress.State.NotStarted;
	}

	/// <summary>
	/// The root message is set before the work, so if InitializeDefaultDomain throws, LoadModule
	/// reports this step's message.
	/// </summary>
	internal unsafe static void InitializeDefaultDomainStep(LanguageSupport* languageSupport)
	{
		SetRootMessage((StringRoot*)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		InitializeDefaultDomain();
	}

	[DebuggerStepThrough]
	internal unsafe static void RegisterUnloadStep(LanguageSupport* languageSupport)
	{
		SetRootMessage((StringRoot*)languageSupport, "The C++ module failed to load during registration for the unload events.\n");
		// Registers DomainUnload so the domain count and exit callbacks are handled when the
		// domain unloads.
		RegisterUnloadHandler(DomainUnload);
	}

	internal static void RunAppExitCallbacks()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs the exit callbacks and clears the domain flag. _cexit and the native state reset happen
	/// only if native startup was recorded. processInitDone is cleared last, so a later load would
	/// initialize the process again.
	/// </summary>
	internal unsafe static int ProcessExitCallback(void* cookie)
	{
		_exit_callback();
		domainInitDone = false;
		if (nativeStarted)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			nativeStarted = false;
		}
		processInitDone = false;
		return 0;
	}

	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void DomainUnload(object source, EventArgs arguments)
	{
		// Interlocked.Exchange lets exactly one caller pass even if the unload event fires more
		// than once or concurrently, and nothing runs unless initialization finished. Example:
		// with two domains loaded the count goes 2 to 1 on the first unload, so process cleanup
		// waits until the second unload takes it to 0.
		if (isInitialized != 0 && Interlocked.Exchange(ref isUninitialized, 1) == 0)
		{
			bool lastDomain = Interlocked.Decrement(ref domainCount) == 0;
			_app_exit_callback();
			if (lastDomain)
			{
				CleanupProcess();
			}
		}
	}

	/// <summary>
	/// Undoes the count increment made by LoadModule after a failed load. Any exception thrown
	/// during cleanup is rethrown nested together with the original load failure, so neither is
	/// lost. The second catch handles thrown objects that are not Exception.
	/// </summary>
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void Cleanup(LanguageSupport* languageSupport, Exception innerException)
	{
		try
		{
			bool lastDomain = Interlocked.Decrement(ref domainCount) == 0;
			RunAppExitCallbacks();
			if (lastDomain)
			{
				CleanupProcess();
			}
		}
		catch (Exception ex)
		{
			ThrowNestedModuleLoadException(innerException, ex);
		}
		catch
		{
			ThrowNestedModuleLoadException(innerException, null);
		}
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal unsafe static void LoadModule(LanguageSupport* languageSupport)
	{
		// result records whether domainCount was incremented, so the catch blocks only call
		// Cleanup when there is an increment to undo.
		bool result = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// This generic message is what gets reported unless a later step replaces it before
			// failing.
			SetRootMessage((StringRoot*)languageSupport, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			// The increment and the flag are set inside a finally under a constrained region, so
			// they cannot be separated by an asynchronous interruption. Otherwise the count and
			// the flag could disagree.
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref domainCount);
				result = true;
			}
			DoInitialize(languageSupport);
		}
		catch (Exception ex)
		{
			if (result)
			{
				Cleanup(languageSupport, ex);
			}
			// The message reported is whatever step message was last stored in the root, so it
			// names the step that was running when the failure happened.
			ThrowModuleLoadException(GetRootMessage((StringRoot*)languageSupport), ex);
		}
		catch
		{
			if (result)
			{
				Cleanup(languageSupport, null);
			}
			ThrowModuleLoadException(GetRootMessage((StringRoot*)languageSupport), null);
		}
	}

	internal unsafe static LanguageSupport* ConstructLanguageSupport(LanguageSupport* e)
	{
		// The StringRoot inside LanguageSupport must be allocated here before SetRootMessage or
		// GetRootMessage can be used. DestroyLanguageSupport frees it.
		AllocRoot((StringRoot*)e);
		return e;
	}

	internal unsafe static void DestroyLanguageSupport(LanguageSupport* languageSupport)
	{
		FreeRoot((StringRoot*)languageSupport);
	}

	[DebuggerStepThrough]
	internal unsafe static StringRoot* AllocRoot(StringRoot* e)
	{
		*(IntPtr*)e = (IntPtr)GCHandle.Alloc(null);
		return e;
	}

	/// <summary>
	/// Frees the handle and zeroes the field, so the stored value no longer points at the freed
	/// handle.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void FreeRoot(StringRoot* e)
	{
		((GCHandle)new IntPtr(*(void**)e)).Free();
		*(IntPtr*)e = default(IntPtr);
	}

	[DebuggerStepThrough]
	internal unsafe static StringRoot* SetRootMessage(StringRoot* e, string message)
	{
		// Rebuilds the GCHandle from the stored IntPtr and replaces its target; no new handle is
		// allocated.
		GCHandle handle = (GCHandle)new IntPtr(*(void**)e);
		handle.Target = message;
		return e;
	}

	internal unsafe static string GetRootMessage(StringRoot* e)
	{
		return (string)((GCHandle)new IntPtr(*(void**)e)).Target;
	}

	internal unsafe static void RegisterDomainExit()
	{
		// Adds OnDomainExit to the list run when the application domain exits.
		_atexit_m_appdomain(&OnDomainExit);
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool EnsureAtExitReady()
	{
		// Preparation runs only if needed, and readiness is checked again afterwards. The result
		// is therefore false when preparation did not make the exit machinery ready.
		if (!IsAtExitReady())
		{
			PrepareAtExit();
		}
		return IsAtExitReady();
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (EnsureAtExitReady())
		{
			// Allocates a 128-byte block and records a capacity of 32 entries. Begin and end start
			// equal, so the list is empty; if not ready, nothing is allocated and 0 is returned.
			_onexitbegin_m = (delegate*<void>*)Marshal.AllocHGlobal(128).ToPointer();
			_onexitend_m = _onexitbegin_m;
			_exit_list_size_m = 32u;
			result = 1;
		}
		return result;
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		if (EnsureAtExitReady())
		{
			// Same layout as _initatexit_m, but for the per-domain list. Here 1 is returned
			// whether or not the block was allocated.
			__onexitbegin_app_domain = (delegate*<void>*)Marshal.AllocHGlobal(128).ToPointer();
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal unsafe static void InitObjectRoot(ObjectRoot* e, object value)
	{
		*(IntPtr*)e = default(IntPtr);
		SetRootTarget(e, value);
	}

	[DebuggerStepThrough]
	internal unsafe static ValueType GetObjectRootHandle(ObjectRoot* e)
	{
		// A zero handle field yields null; otherwise the stored IntPtr is turned back into a boxed
		// GCHandle.
		if ((uint)(*(void**)e) != 0)
		{
			return GCHandle.FromIntPtr(new IntPtr(*(void**)e));
		}
		return null;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
	{
		// The pointer's value is used as a metadata method token, resolved within this module, and
		// the method's native entry address is returned.
		return (delegate*<void*>)GetThisModuleHandle().ResolveMethodHandle((int)methodToken).GetFunctionPointer().ToPointer();
	}
}
