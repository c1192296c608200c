// Stand-in: the C++/CLI runtime's start-up part that Module1 was compiled against.
// No job runs through it; it only lets Module1 compile and load.

namespace CrtDetails
{
	internal class Progress
	{
		internal enum State { NotStarted }
	}

	internal struct LanguageSupport {}
	internal struct StringRoot {}
	internal struct ObjectRoot {}
	internal class ThisModule {}
}

internal enum __enative_startup_state { __uninitialized }

internal unsafe partial class Module1
{
	internal static uint __native_dllmain_reason;
	internal static uint __native_vcclrit_reason;
	internal static __enative_startup_state __native_startup_state;
	internal static int domainCount;
	internal static bool domainInitDone, processInitDone, nativeStarted, defaultDomainFlag;
	internal static delegate*<void>* _onexitbegin_m, _onexitend_m;
	internal static uint _exit_list_size_m;

	internal static bool IsDomainPhase() { return false; }
	internal static bool IsProcessPhase() { return false; }
	internal static bool IsAtExitReady() { return false; }
	internal static void PrepareAtExit() {}
	internal static void InitializeDefaultDomain() {}
	internal static void DoInitialize(CrtDetails.LanguageSupport* languageSupport) {}
	internal static void _app_exit_callback() {}
	internal static void _exit_callback() {}
	internal static void CleanupProcess() {}
	internal static void _atexit_m_appdomain(delegate*<void> function) {}
	internal static void OnDomainExit() {}
	internal static void SetRootTarget(CrtDetails.ObjectRoot* root, object value) {}
}
