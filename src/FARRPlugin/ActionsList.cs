/*
 * Keeps a plugin's candidate actions in SourceList and, on each search, copies into itself those
 * whose caption contains the text after the activator. The list itself is the result set read by
 * index and by caption, and it keeps growing until ClearTemporaryItems empties it.
 */
using System;
using System.Collections.Generic;
using FARRCSharpSDK;

namespace FARRPlugin
{
	public class ActionsList : List<ActionItem>
	{
		private readonly FARRCSharpPluginBase pluginBase;
		private readonly string m_ActivatorRegex;
		private readonly List<ActionItem> m_SourceList;

		protected ActionsList(FARRCSharpPluginBase pluginBase, string ActivatorRegex)
		{
			this.pluginBase = pluginBase;
			// The optional space lets GetSearch strip the activator plus one following space:
			// "^go" becomes "^go {0,1}", turning "go notes" into "notes".
			m_ActivatorRegex = ActivatorRegex+" {0,1}";
			m_SourceList = new List<ActionItem>();
		}

		protected FARRCSharpPluginBase PluginBase
		{
			get { return pluginBase; }
		}


		public virtual int GetActionsCount(string KeyKeywords)
		{
			KeyKeywords = GetSearch(KeyKeywords);
			
			foreach(ActionItem action in SourceList)
			{
				// Case-insensitive substring test; an empty remainder matches every source item.
				if (action.Caption.ToLower().Contains(KeyKeywords.ToLower()))
                    Add(action);
			}
			return Count;
		}

		protected string GetSearch(string KeyKeywords)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(m_ActivatorRegex);
		    return regex.Replace(KeyKeywords, "");
		}

		public ActionItem FindByCaption(string Caption)
		{
			foreach(ActionItem action in this)
			{
				if (action.Caption == Caption)
					return action;
			}
			return null;
		}

		public string ActivatorRegex
		{
			get { return m_ActivatorRegex; }
		}

		public virtual void ClearTemporaryItems()
		{
			Clear();
		}

		public virtual FARRPluginBase.EResultsAvailableState ResultsType
		{
			get { return FARRPluginBase.EResultsAvailableState.eList;}
		}

		public List<ActionItem> SourceList
		{
			get { return m_SourceList; }
		}
	}
}
