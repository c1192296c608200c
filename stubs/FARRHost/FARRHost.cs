// Stand-in for FARR (Find And Run Robot), the host program: loads the plug-in assembly named on the
// command line and calls its PluginFunc_* functions as FARR does. Each line typed on standard input is
// FARR's search box; "!N" triggers result N.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

internal static unsafe class FARRHost
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int SetStrValT(IntPtr hostptr, IntPtr varname, IntPtr val);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int NotifySearchStateChangedT(IntPtr hostptr, int resultcount, int searchstate);

	private const int PluginId = 1;
	private const int MaxLen = 1024;
	private static Type m_Module1;
	private static string m_SetSearch;

	private static int SetStrVal(IntPtr hostptr, IntPtr varname, IntPtr val)
	{
		if (Marshal.PtrToStringAnsi(varname) != "setsearch")
			return 0;
		m_SetSearch = Marshal.PtrToStringAnsi(val);
		return 1;
	}

	private static int NotifySearchStateChanged(IntPtr hostptr, int resultcount, int searchstate)
	{
		Console.WriteLine("plug-in says: {0} results, search state {1}", resultcount, searchstate);
		return 1;
	}

	private static IntPtr Func(string name)
	{
		return m_Module1.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic).MethodHandle.GetFunctionPointer();
	}

	private static byte[] Ansi(string text)
	{
		return Encoding.Default.GetBytes(text + "\0");
	}

	private static string Read(sbyte* buffer)
	{
		return Marshal.PtrToStringAnsi((IntPtr)buffer);
	}

	private static List<string[]> Search(string search)
	{
		Console.WriteLine("search: \"{0}\"", search);
		fixed (byte* raw = Ansi(search), lc = Ansi(search.ToLower()))
			((delegate*<sbyte*, sbyte*, int, int>)Func("PluginFunc_Inform_SearchBegins"))((sbyte*)raw, (sbyte*)lc, 0);
		int count = ((delegate*<int>)Func("PluginFunc_Ask_HowManyItemResultsAreReady"))();
		Console.WriteLine("result state: {0}, {1} results", ((delegate*<int>)Func("PluginFunc_Ask_IsAnyResultAvailable"))(), count);
		List<string[]> results = new List<string[]>();
		sbyte* path = stackalloc sbyte[MaxLen], caption = stackalloc sbyte[MaxLen], group = stackalloc sbyte[MaxLen], icon = stackalloc sbyte[MaxLen];
		void* tag = null;
		int postprocessing = 0, score = 0, entrytype = 0;
		for (int i = 0; i < count; i++)
		{
			((delegate*<int, sbyte*, sbyte*, sbyte*, sbyte*, void**, int, int*, int*, int*, int>)Func("PluginFunc_Request_ItemResultByIndex"))(i, path, caption, group, icon, &tag, MaxLen, &postprocessing, &score, &entrytype);
			Console.WriteLine("!{0} caption: {1} | group: {2} | path: {3} | icon: {4}", i, Read(caption), Read(group), Read(path), Read(icon));
			results.Add(new[] { Read(path), Read(caption), Read(group) });
		}
		return results;
	}

	private static void Main(string[] args)
	{
		Assembly.LoadFrom(args[0]).GetTypes();
		foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			m_Module1 = assembly.GetType("Module1") ?? m_Module1;
		SetStrValT setstrval = SetStrVal;
		NotifySearchStateChangedT notify = NotifySearchStateChanged;
		fixed (byte* inifilename = Ansi("FARR.ini"), currentdirectory = Ansi(Environment.CurrentDirectory))
			((delegate*<sbyte*, sbyte*, int, void*, IntPtr, IntPtr, int>)Func("PluginFunc_DoInit"))((sbyte*)inifilename, (sbyte*)currentdirectory, 1, null, Marshal.GetFunctionPointerForDelegate(setstrval), Marshal.GetFunctionPointerForDelegate(notify));
		List<string[]> results = new List<string[]>();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			if (line.StartsWith("!"))
			{
				string[] result = results[int.Parse(line.Substring(1))];
				int closeafter = 0, handled;
				fixed (byte* path = Ansi(result[0]), caption = Ansi(result[1]), group = Ansi(result[2]))
					handled = ((delegate*<sbyte*, sbyte*, sbyte*, int, int, int, int, void*, int*, int>)Func("PluginFunc_Allow_ProcessTrigger"))((sbyte*)path, (sbyte*)caption, (sbyte*)group, PluginId, PluginId, 300, 0, null, &closeafter);
				Console.WriteLine("trigger \"{0}\": handled {1}, close after {2}", result[1], handled, closeafter);
				if (m_SetSearch == null)
					continue;
				line = m_SetSearch;
				m_SetSearch = null;
			}
			results = Search(line);
		}
		((delegate*<void>)Func("PluginFunc_Inform_SearchEnds"))();
		((delegate*<int>)Func("PluginFunc_DoShutDown"))();
	}
}
