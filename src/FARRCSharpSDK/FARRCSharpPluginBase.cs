/*
 * Finds every concrete ActionsList subclass in the plugin's own assembly and creates one instance
 * of each at construction. Each search is routed to the list whose activator pattern matches the
 * raw search text. On a search, temporary items are cleared and the matching list with the longest
 * pattern is picked. That list fills itself with the actions whose captions contain the text left
 * after its activator, and the count and result type are then stored. The host later reads results
 * by index and triggers an action by caption, both from the list chosen by the latest
 * SearchBegins. Exceptions while searching and reading results are shown in an error message box
 * instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using FARRPlugin;

namespace FARRCSharpSDK
{
    public abstract class FARRCSharpPluginBase : FARRPluginBase
    {
        /// <summary>
        /// Holds one instance per concrete ActionsList subclass; filled once by LoadActionLists and
        /// iterated on every search.
        /// </summary>
        private readonly List<ActionsList> m_ActionLists = new List<ActionsList>();
        /// <summary>
        /// List chosen by the latest search; null until a search matches, and reset to null at the
        /// start of each search.
        /// </summary>
        private ActionsList m_CurrentList;


        /// <summary>
        /// mainActionList must be a concrete ActionsList subclass declared in this plugin's
        /// assembly, because its activator pattern becomes DefaultRegex.
        /// </summary>
        protected FARRCSharpPluginBase(Type mainActionList)
        {

            m_CurrentList = null;

            DefaultScore = "300";
            WantFeautresDictionary[EWantFeatures.RegexSearch] = true;
            WantFeautresDictionary[EWantFeatures.FarSearch] = true;
            WantFeautresDictionary[EWantFeatures.FarSearchExtra] = true;

            ActionsList mainAction = LoadActionLists(mainActionList);

            DefaultRegex = mainAction.ActivatorRegex;
        }
        private ActionsList LoadActionLists(Type mainActionListType)
        {
            ActionsList mainAction = null;

            m_ActionLists.Clear();

            Type[] types = GetType().Assembly.GetTypes();
            foreach (Type type in types)
            {
                if (type.IsSubclassOf(typeof(ActionsList)) && !type.IsAbstract)
                {
                    // Activator.CreateInstance with arguments binds only public constructors, so
                    // each concrete subclass needs a public constructor that takes this plugin.
                    ActionsList l = (ActionsList)Activator.CreateInstance(type, this);
                    m_ActionLists.Add(l);

                    if (l.GetType() == mainActionListType)
                    {
                        mainAction = l;
                    }
                }
            }
            return mainAction;
        }

        public override bool RegexSearchMatch(string SearchStringRaw, string SearchStringKeyKeywords, int RegexGroupsCount, string[] RegexGroups)
        {
            // Regex groups are ignored; the raw text is matched again against every list's
            // activator.
            return SearchBegins(SearchStringRaw, SearchStringKeyKeywords, false);
        }

        public override bool SearchBegins(string SearchStringRaw, string SearchStringKeyKeywords, bool ExplicitInvocation)
        {
            try
            {
                // Lists collect matches into themselves, so they must be emptied before counting
                // again or earlier matches would repeat.
                ClearTemporaryItems();
                m_CurrentList = null;
                ClearResults();
                foreach (ActionsList list in m_ActionLists)
                {
                    Regex currentRegex = new Regex(list.ActivatorRegex);
                    if (currentRegex.IsMatch(SearchStringRaw))
                    {
                        // When several patterns match, the longer one wins and a tie keeps the
                        // earlier list. For "go to x", lists activated by "go" and "go to" both
                        // match, and "go to" is kept. Every pattern carries the same appended
                        // suffix, so the suffix doesn't change the comparison.
                        if (m_CurrentList == null || m_CurrentList.ActivatorRegex.Length < list.ActivatorRegex.Length)
                        {
                            m_CurrentList = list;
                        }
                    }
                }

                if (m_CurrentList != null)
                {
                    // The list filters its source items against the raw text and keeps the matches
                    // for GetItemResultByIndex and ProcessTrigger.
                    m_ResultsAmount = m_CurrentList.GetActionsCount(SearchStringRaw);
                    if (m_ResultsAmount > 0)
                    {
                        m_ResultsAvailableState = m_CurrentList.ResultsType;
                    }
                    else
                    {
                        // Zero matches reports eHide rather than the list's own result type.
                        m_ResultsAvailableState = EResultsAvailableState.eHide;
                    }
                    SearchStateChanged();
                }

                return true;
            }
            catch (Exception e)
            {
                OnUnhandledException(e);
                return false;
            }
        }


        public override void GetItemResultByIndex(int ResultIndex, ref string PathItem, ref string Caption, ref string Group, ref string IconFile, ref EResultPostProcessing ResultPostProcessing, ref int ScoreChange, ref EEntryType EntryType)
        {
            try
            {
                // Reads the filtered items stored by the last GetActionsCount. Arguments pass by
                // name, so each value lands in the matching parameter despite the different order.
                m_CurrentList[ResultIndex].GetData(ref Caption, ref Group, ref PathItem, ref IconFile);
                ResultPostProcessing = EResultPostProcessing.eNone;
                EntryType = EEntryType.eFile;
            }
            catch (Exception e)
            {
                OnUnhandledException(e);
            }
        }

        public override bool ProcessTrigger(string Path, string Caption, string Group, int PluginId, int ThisPlugId, int Score, EEntryType EntryType, out bool CloseAfterOperation)
        {
            bool res = false;
            CloseAfterOperation = true;
            // Triggers for other plugins return false with CloseAfterOperation left true.
            if (PluginId == ThisPlugId)
            {
                // The item is found by its displayed caption, shortcut suffix included, among the
                // current matches; Execute may set CloseAfterOperation to false.
                m_CurrentList.FindByCaption(Caption).Execute(ref CloseAfterOperation);
                res = true;
            }
            return res;
        }

        private static void OnUnhandledException(Exception e)
        {
            MessageBox.Show("Unhandled exception, please alert the author of the following information \r\n\r\n" + e.ToString(),"Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
        }

        private void ClearTemporaryItems()
        {
            foreach (ActionsList l in m_ActionLists)
            {
                l.ClearTemporaryItems();
            }
        }

        public override void SearchEnds()
        {
            ClearResults();
        }

        public override bool LockResults()
        {
            return true;
        }


        public override bool UnlockResults()
        {
            // Unlocking discards the held results and raises the state-change signal.
            ClearResults();
            SearchStateChanged();
            return true;
        }
    }
}
