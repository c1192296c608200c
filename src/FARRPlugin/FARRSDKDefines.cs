/*
 * Base of every selectable action. Subclasses supply the raw caption, the group and path data, and
 * the work to run. This class appends the optional shortcut to the caption and resolves the icon
 * to a full path.
 */
using System.IO;
using System.Reflection;

namespace FARRPlugin
{
	public abstract class ActionItem
	{
		protected abstract void GetDataRaw(ref string Group, ref string PathItem);
		public abstract void Execute(ref bool HideOnExecute);
		public abstract string CaptionRaw { get; }

		private string m_Icon = "";
		private readonly string m_Shortcut = "";

		protected ActionItem()
		{}

		protected ActionItem(string Icon, string Shortcut)
		{
			if (Shortcut != "")
			{
				// Caption "Notes" with shortcut "N" shows as "Notes (N)", which is also the text
				// FindByCaption must match.
				m_Shortcut = " (" + Shortcut + ")";
			}
			this.Icon = Icon;
		}

		public void GetData(ref string caption, ref string Group, ref string PathItem, ref string IconFile) {
			caption = Caption;
			GetDataRaw(ref Group, ref PathItem);
			IconFile = GetFilePluginPath(m_Icon);
		}

		protected string Icon
		{
			set { m_Icon = value; }
		}
		protected static string GetFilePluginPath(string File)
		{
            // The icon resolves relative to the directory of the assembly that calls this method.
            return Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), File);
		}

		public string Caption
		{
			get { return CaptionRaw + m_Shortcut; }
		}
	}
}
