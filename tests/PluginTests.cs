/*
 * xUnit builds a new instance for each test, so the constructor starts the plug-in with recording
 * callbacks and Dispose shuts it down, which gives each test a fresh init. The callbacks log every
 * set-string call as "name=value" and every result count the plug-in notifies, and the tests
 * assert on those logs along with the entry points' return values. Each helper wraps one
 * raw-pointer entry point and passes NUL-terminated ANSI bytes pinned with fixed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

// Plays FARR: calls Module1's entry points with its own callbacks, the example plug-in loaded.
public unsafe class PluginTests : IDisposable
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int SetStrValT(IntPtr hostptr, IntPtr varname, IntPtr val);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int NotifySearchStateChangedT(IntPtr hostptr, int resultcount, E_SearchStateT searchstate);

	/// <summary>
	/// These are held in fields so the delegates stay reachable while the plug-in keeps the
	/// function pointers made from them; a collected delegate would leave those pointers dangling.
	/// </summary>
	private readonly SetStrValT m_SetStrVal;
	private readonly NotifySearchStateChangedT m_Notify;
	private readonly List<string> m_StrVals = new List<string>();
	private readonly List<int> m_Notified = new List<int>();

	public PluginTests()
	{
		// This is loaded before init so its plug-in class is among the loaded assemblies that
		// MyPlugin_DoInitRCW scans.
		System.Reflection.Assembly.Load("ExamplePlugin");
		m_SetStrVal = (hostptr, varname, val) => { m_StrVals.Add(Marshal.PtrToStringAnsi(varname) + "=" + Marshal.PtrToStringAnsi(val)); return 1; };
		m_Notify = (hostptr, resultcount, searchstate) => { m_Notified.Add(resultcount); return 1; };
		fixed (byte* ini = Ansi("FARR.ini"), dir = Ansi("."))
			Assert.Equal(1, Module1.PluginFunc_DoInit((sbyte*)ini, (sbyte*)dir, 1, null,
				(delegate* unmanaged[Cdecl]<void*, sbyte*, void*, int>)Marshal.GetFunctionPointerForDelegate(m_SetStrVal),
				(delegate* unmanaged[Cdecl]<void*, int, E_SearchStateT, int>)Marshal.GetFunctionPointerForDelegate(m_Notify)));
	}

	public void Dispose()
	{
		Module1.PluginFunc_DoShutDown();
	}

	private static byte[] Ansi(string text)
	{
		return Encoding.Default.GetBytes(text + "\0");
	}

	private static string GetStrVal(string varname, int maxlen, out int result)
	{
		// The buffer is pre-set to "?" so a call that writes nothing shows up; it is 16 bytes, so
		// maxlen must not exceed 16.
		sbyte* buffer = stackalloc sbyte[16];
		buffer[0] = (sbyte)'?';
		buffer[1] = 0;
		fixed (byte* name = Ansi(varname))
			result = Module1.PluginFunc_GetStrVal((sbyte*)name, buffer, maxlen);
		return new string(buffer);
	}

	private static int SupportCheck(string testname)
	{
		fixed (byte* name = Ansi(testname))
			return Module1.PluginFunc_SupportCheck((sbyte*)name, 1);
	}

	private static void Search(string search)
	{
		fixed (byte* raw = Ansi(search), lc = Ansi(search.ToLower()))
			Assert.Equal(1, Module1.PluginFunc_Inform_SearchBegins((sbyte*)raw, (sbyte*)lc, 0));
	}

	private static string Caption(int index)
	{
		// Every string gets maxlen 64, so the larger icon buffer is never filled past 64 bytes.
		sbyte* path = stackalloc sbyte[64], caption = stackalloc sbyte[64], group = stackalloc sbyte[64], icon = stackalloc sbyte[256];
		E_ResultPostProcessingT postprocessing;
		E_EntryTypeT entrytype;
		int score = 0;
		Assert.Equal(1, Module1.PluginFunc_Request_ItemResultByIndex(index, path, caption, group, icon, null, 64, &postprocessing, &score, &entrytype));
		return new string(caption);
	}

	private static int Trigger(string caption, int pluginid, out int closeafter)
	{
		// It starts at -1 so the result shows whether the bridge wrote the close-after flag.
		int close = -1;
		fixed (byte* path = Ansi(""), captionp = Ansi(caption), group = Ansi(""))
		{
			int result = Module1.PluginFunc_Allow_ProcessTrigger((sbyte*)path, (sbyte*)captionp, (sbyte*)group, pluginid, 7, 300, E_EntryTypeT.E_EntryType_FILE, null, &close);
			closeafter = close;
			return result;
		}
	}

	[Fact]
	public void InitAnswersStrValsFeaturesAndSupportCheck()
	{
		int result;
		Assert.Equal("^go {0,1}", GetStrVal("regexstr", 16, out result));
		Assert.Equal(1, result);
		// maxlen 3 leaves room for two bytes and the terminator, which checks the truncation in
		// WriteString.
		Assert.Equal("30", GetStrVal("scorestr", 3, out result));
		// For an unknown name the result is 0 and the buffer keeps its "?".
		Assert.Equal("?", GetStrVal("helpstr", 16, out result));
		Assert.Equal(0, result);
		Assert.Equal(1, Module1.PluginFunc_Ask_WantFeature(E_WantFeaturesT.E_WantFeature_RegexSearch));
		Assert.Equal(0, Module1.PluginFunc_Ask_WantFeature((E_WantFeaturesT)99));
		Assert.Equal(1, SupportCheck("FARR"));
		Assert.Equal(0, SupportCheck("Launchy"));
	}

	[Fact]
	public void SearchListsResultsReadBackByIndex()
	{
		Search("go");
		Assert.Equal(new[] { 2 }, m_Notified);
		Assert.Equal(E_ResultAvailableStateT.E_ResultAvailableState_ItemResults, Module1.PluginFunc_Ask_IsAnyResultAvailable());
		Assert.Equal(2, Module1.PluginFunc_Ask_HowManyItemResultsAreReady());
		Assert.Equal("Home (h)", Caption(1));
		// Search also passes the lower-cased text, so the plug-in sees "go hom" as the keyword
		// string.
		Search("go HOM");
		Assert.Equal(1, Module1.PluginFunc_Ask_HowManyItemResultsAreReady());
	}

	[Fact]
	public void SearchPicksTheLongerList()
	{
		Search("go color b");
		Assert.Equal(1, Module1.PluginFunc_Ask_HowManyItemResultsAreReady());
		Assert.Equal("Blue (b)", Caption(0));
	}

	[Fact]
	public void RegexSearchMatchListsResultsAndSearchEndsClearsThem()
	{
		fixed (byte* raw = Ansi("go color"), group = Ansi("color"))
		{
			sbyte* groups = (sbyte*)group;
			// The same text serves as both the raw and the lower-cased string, with "color" as the
			// one regex group.
			Assert.Equal(1, Module1.PluginFunc_Inform_RegexSearchMatch((sbyte*)raw, (sbyte*)raw, 1, &groups));
		}
		Assert.Equal(3, Module1.PluginFunc_Ask_HowManyItemResultsAreReady());
		Module1.PluginFunc_Inform_SearchEnds();
		Assert.Equal(0, Module1.PluginFunc_Ask_HowManyItemResultsAreReady());
	}

	[Fact]
	public void SearchMatchingNoCaptionOrNoListHidesResults()
	{
		Search("go zzz");
		Assert.Equal(new[] { 0 }, m_Notified);
		Assert.Equal(E_ResultAvailableStateT.E_ResultAvailableState_None, Module1.PluginFunc_Ask_IsAnyResultAvailable());
		// The "go" search lists results first, so the final asserts show that the "hello" search
		// clears them rather than leaving the old list.
		Search("go");
		Search("hello");
		Assert.Equal(0, Module1.PluginFunc_Ask_HowManyItemResultsAreReady());
		Assert.Equal(E_ResultAvailableStateT.E_ResultAvailableState_None, Module1.PluginFunc_Ask_IsAnyResultAvailable());
	}

	[Fact]
	public void UnlockClearsResultsAndTellsHost()
	{
		Search("go");
		Assert.Equal(1, Module1.PluginFunc_Request_LockResults(1));
		Assert.Equal(2, Module1.PluginFunc_Ask_HowManyItemResultsAreReady());
		Assert.Equal(1, Module1.PluginFunc_Request_LockResults(0));
		Assert.Equal(0, Module1.PluginFunc_Ask_HowManyItemResultsAreReady());
		Assert.Equal(E_ResultAvailableStateT.E_ResultAvailableState_None, Module1.PluginFunc_Ask_IsAnyResultAvailable());
		// Locking leaves the count alone; unlocking clears it and notifies the host a second time,
		// with 0.
		Assert.Equal(new[] { 2, 0 }, m_Notified);
	}

	[Fact]
	public void TriggerSearchChangerSetsHostSearch()
	{
		int closeafter;
		Search("go");
		Assert.Equal(1, Trigger("Colors (c)", 7, out closeafter));
		Assert.Equal(0, closeafter);
		// The trigger did not close the window but handed the host a new search through SetSearch,
		// with a trailing space.
		Assert.Equal(new[] { "setsearch=go color " }, m_StrVals);
		// The Trigger helper always passes 7 as this plug-in's id, so a trigger from plug-in 8 is
		// refused and sets no search.
		Assert.Equal(0, Trigger("Colors (c)", 8, out closeafter));
		Assert.Single(m_StrVals);
	}
}
