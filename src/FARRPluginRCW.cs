/*
 * Each host call arrives as ANSI pointers and ints, is turned into strings, bools and
 * FARRPluginBase enums, and is forwarded to the plug-in instance; answers go back as 1 or 0 and as
 * text copied into the host's buffers. MyPlugin_DoInitRCW has to run first, because the other
 * methods use m_Plugin without checking it, and MyPlugin_DoShutdown drops the instance again. Host
 * hooks that the plug-in class has no member for get fixed answers or empty bodies.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using FARRPlugin;

// The managed side of the bridge: turns the host's calls into calls on the one plug-in instance.
internal static class FARRPluginRCW
{
	private static FARRPluginBase m_Plugin;

	internal static int MyPlugin_DoInitRCW()
	{
		foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			foreach (Type type in assembly.GetTypes())
			{
				// Every loaded assembly is scanned and neither loop stops early, so when several
				// concrete subclasses are loaded, the last one found becomes the plug-in.
				if (type.IsSubclassOf(typeof(FARRPluginBase)) && !type.IsAbstract)
				{
					m_Plugin = (FARRPluginBase)Activator.CreateInstance(type);
				}
			}
		}
		return m_Plugin != null ? 1 : 0;
	}

	internal static int MyPlugin_DoShutdown()
	{
		m_Plugin = null;
		return 1;
	}

	private static unsafe void WriteString(string text, sbyte* destbuf, int maxlen)
	{
		byte[] bytes = Encoding.Default.GetBytes(text);
		// Copies at most maxlen - 1 bytes so the terminating zero fits: "30" with maxlen 3 copies
		// two bytes and writes the zero at index 2, while maxlen 2 would leave just "3".
		int length = Math.Min(bytes.Length, maxlen - 1);
		Marshal.Copy(bytes, 0, (IntPtr)destbuf, length);
		destbuf[length] = 0;
	}

	internal static unsafe int MyPlugin_GetStrVal(sbyte* varname, sbyte* destbuf, int maxlen)
	{
		// An unknown name returns 0 without touching destbuf.
		switch (new string(varname))
		{
			case "regexstr":
				WriteString(m_Plugin.DefaultRegex, destbuf, maxlen);
				return 1;
			case "scorestr":
				WriteString(m_Plugin.DefaultScore, destbuf, maxlen);
				return 1;
		}
		return 0;
	}

	internal static unsafe void MyPlugin_SetStrVal(sbyte* varname, void* val)
	{
	}

	internal static int MyPlugin_DoAdvConfig()
	{
		return 0;
	}

	internal static int MyPlugin_DoShowReadMe()
	{
		return 0;
	}

	internal static unsafe int PluginFunc_Inform_SearchBegins(sbyte* searchstring_raw, sbyte* searchstring_lc_nokeywords, int explicitinvocation)
	{
		return m_Plugin.SearchBegins(new string(searchstring_raw), new string(searchstring_lc_nokeywords), explicitinvocation != 0) ? 1 : 0;
	}

	internal static unsafe int PluginFunc_Inform_RegexSearchMatch(sbyte* searchstring_raw, sbyte* searchstring_lc_nokeywords, int regexgroups, sbyte** regexcharps)
	{
		string[] groups = new string[regexgroups];
		for (int i = 0; i < regexgroups; i++)
		{
			groups[i] = new string(regexcharps[i]);
		}
		return m_Plugin.RegexSearchMatch(new string(searchstring_raw), new string(searchstring_lc_nokeywords), regexgroups, groups) ? 1 : 0;
	}

	internal static void PluginFunc_Inform_SearchEnds()
	{
		m_Plugin.SearchEnds();
	}

	internal static unsafe void PluginFunc_Inform_WindowIsHiding(HWND__* hwndp)
	{
	}

	internal static unsafe void PluginFunc_Inform_WindowIsUnHiding(HWND__* hwndp)
	{
	}

	internal static int PluginFunc_Ask_WantFeature(E_WantFeaturesT featureid)
	{
		bool want;
		// A feature missing from the dictionary and one set to false both give 0; the cast is by
		// value, so an id with no matching member is simply not found.
		return m_Plugin.WantFeautresDictionary.TryGetValue((FARRPluginBase.EWantFeatures)featureid, out want) && want ? 1 : 0;
	}

	internal static E_SearchStateT PluginFunc_Ask_SearchState()
	{
		return E_SearchStateT.E_SearchState_Stopped;
	}

	internal static E_ResultAvailableStateT PluginFunc_Ask_IsAnyResultAvailable()
	{
		return (E_ResultAvailableStateT)m_Plugin.m_ResultsAvailableState;
	}

	internal static int PluginFunc_Ask_HowManyItemResultsAreReady()
	{
		return m_Plugin.m_ResultsAmount;
	}

	internal static int PluginFunc_Request_LockResults(int dolock)
	{
		// Nonzero locks, zero unlocks.
		return (dolock != 0 ? m_Plugin.LockResults() : m_Plugin.UnlockResults()) ? 1 : 0;
	}

	internal static unsafe int PluginFunc_Request_ItemResultByIndex(int resultindex, sbyte* destbuf_path, sbyte* destbuf_caption, sbyte* destbuf_groupname, sbyte* destbuf_iconfilename, void** tagvoidpp, int maxlen, E_ResultPostProcessingT* resultpostprocmodep, int* scorep, E_EntryTypeT* entrytypep)
	{
		string path = "", caption = "", group = "", iconfile = "";
		// The host's incoming post-processing and entry-type values are the plug-in's starting
		// values, and the score is passed by reference straight to the host's int. The four
		// strings start empty, so any the plug-in leaves unset reach the host as empty text, and
		// each is truncated to the same maxlen.
		FARRPluginBase.EResultPostProcessing postprocessing = (FARRPluginBase.EResultPostProcessing)(*resultpostprocmodep);
		FARRPluginBase.EEntryType entrytype = (FARRPluginBase.EEntryType)(*entrytypep);
		m_Plugin.GetItemResultByIndex(resultindex, ref path, ref caption, ref group, ref iconfile, ref postprocessing, ref *scorep, ref entrytype);
		WriteString(path, destbuf_path, maxlen);
		WriteString(caption, destbuf_caption, maxlen);
		WriteString(group, destbuf_groupname, maxlen);
		WriteString(iconfile, destbuf_iconfilename, maxlen);
		*resultpostprocmodep = (E_ResultPostProcessingT)postprocessing;
		*entrytypep = (E_EntryTypeT)entrytype;
		return 1;
	}

	internal static unsafe int PluginFunc_Allow_ProcessTrigger(sbyte* destbuf_path, sbyte* destbuf_caption, sbyte* destbuf_groupname, int pluginid, int thispluginid, int score, E_EntryTypeT entrytype, void* tagvoidp, int* closeafterp)
	{
		bool closeafter;
		bool result = m_Plugin.ProcessTrigger(new string(destbuf_path), new string(destbuf_caption), new string(destbuf_groupname), pluginid, thispluginid, score, (FARRPluginBase.EEntryType)entrytype, out closeafter);
		*closeafterp = closeafter ? 1 : 0;
		return result ? 1 : 0;
	}

	internal static unsafe int PluginFunc_Do_AdjustResultScore(sbyte* itempath, int* scorep)
	{
		return 0;
	}
}
