/*
 * Abstract base for a search plug-in: a subclass answers the host's search, result, trigger and
 * lock calls, and keeps its result count and visibility in two protected internal fields that
 * FARRPluginRCW reads when the host asks. SearchStateChanged and SetSearch work the other way,
 * calling back into the host through Module1.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FARRPlugin
{
	public abstract class FARRPluginBase
	{
		/// <summary>
		/// FARRPluginRCW converts these to and from the host's E_* enums by numeric value, so
		/// member order must match theirs: eHide (0) becomes E_ResultAvailableState_None and eList
		/// (1) becomes E_ResultAvailableState_ItemResults.
		/// </summary>
		public enum EResultsAvailableState { eHide, eList }
		public enum EWantFeatures { RegexSearch, FarSearch, FarSearchExtra }
		public enum EResultPostProcessing { eNone }
		public enum EEntryType { eFile }

		private readonly Dictionary<EWantFeatures, bool> m_WantFeautresDictionary = new Dictionary<EWantFeatures, bool>();
		protected internal EResultsAvailableState m_ResultsAvailableState;
		protected internal int m_ResultsAmount;

		public string DefaultScore { get; protected set; }

		public string DefaultRegex { get; protected set; }

		public Dictionary<EWantFeatures, bool> WantFeautresDictionary
		{
			get { return m_WantFeautresDictionary; }
		}

		public abstract bool RegexSearchMatch(string SearchStringRaw, string SearchStringKeyKeywords, int RegexGroupsCount, string[] RegexGroups);
		public abstract bool SearchBegins(string SearchStringRaw, string SearchStringKeyKeywords, bool ExplicitInvocation);
		public abstract void GetItemResultByIndex(int ResultIndex, ref string PathItem, ref string Caption, ref string Group, ref string IconFile, ref EResultPostProcessing ResultPostProcessing, ref int ScoreChange, ref EEntryType EntryType);
		public abstract bool ProcessTrigger(string Path, string Caption, string Group, int PluginId, int ThisPlugId, int Score, EEntryType EntryType, out bool CloseAfterOperation);
		public abstract void SearchEnds();
		public abstract bool LockResults();
		public abstract bool UnlockResults();

		protected void ClearResults()
		{
			m_ResultsAmount = 0;
			m_ResultsAvailableState = EResultsAvailableState.eHide;
		}

		protected unsafe void SearchStateChanged()
		{
			Module1.callbackfp_notifysearchstatechanged(Module1.hostptr, m_ResultsAmount, E_SearchStateT.E_SearchState_Stopped);
		}

		public unsafe void SetSearch(string text)
		{
			// Both strings are freed as soon as the callback returns, so the host must copy the
			// value during the call.
			IntPtr varname = Marshal.StringToHGlobalAnsi("setsearch");
			IntPtr val = Marshal.StringToHGlobalAnsi(text);
			Module1.callbackfp_set_strval(Module1.hostptr, (sbyte*)varname, (void*)val);
			Marshal.FreeHGlobal(varname);
			Marshal.FreeHGlobal(val);
		}
	}
}
