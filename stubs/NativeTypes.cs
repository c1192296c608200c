// Stand-in: the ATL, MFC, COM and Win32 types that Module1 was compiled against.
// Module1 only passes pointers to them, so each is an empty struct.

namespace ATL
{
	public struct StringData {}
	public struct InterfacePtr {}
	public struct InterfacePtrBase {}
	public struct QueryInterfacePtr {}
	public struct UnknownPtr {}
	public struct UnknownPtrBase {}
	public struct CComBSTR {}
	public struct CComVariant {}
	public struct CFileTimeSpan {}
}

public struct CWinApp {}
public struct CArchive {}
public struct CDumpContext {}
public struct CObject {}
public struct AFX_MSGMAP {}
public struct CMSVC_TestPluginApp {}
public struct tagVARIANT {}
public struct IUnknown {}
public struct _EXCEPTION_POINTERS {}
public struct HINSTANCE__ {}
public struct HWND__ {}
public struct SharedHolder {}
public struct SharedHolderBase {}

internal unsafe partial class Module1
{
	internal static void InitInterfacePtrBase(ATL.InterfacePtrBase* e, int lp) {}
	internal static void InitUnknownPtrBase(ATL.UnknownPtrBase* e, IUnknown* lp) {}
	internal static void ReleaseUnknownPtrBase(ATL.UnknownPtrBase* e) {}
	internal static void AddRefHolder(SharedHolderBase* e) {}
	internal static void ReleaseHolder(SharedHolderBase* e) {}
	internal static AFX_MSGMAP* GetBaseMessageMap() { return null; }
}
