/*
 * An action that, when executed, keeps the window open and replaces the search text with its
 * stored value plus a space, so the new text can match another list's activator.
 */
namespace FARRPlugin
{
	public class SearchChanger : ActionItem
	{
		private readonly FARRPluginBase pluginBase;
		private string m_SearchValue;
		private readonly string m_Caption;

		public SearchChanger(FARRPluginBase pluginBase)
		{
			this.pluginBase = pluginBase;
		}

		public string SearchValue
		{
		    get { return m_SearchValue; }
		    private set { m_SearchValue = value; }
		}
	    public SearchChanger(FARRPluginBase pluginBase, string Caption, string SearchValue, string Icon, string Shortcut)
            : base(Icon, Shortcut)
		{
			this.pluginBase = pluginBase;
			this.m_Caption = Caption;
			this.SearchValue = SearchValue;
		}

		protected override void GetDataRaw(ref string Group, ref string PathItem)
		{
		}

	    public override void Execute(ref bool HideOnExecute)
	    {
	        HideOnExecute = false;
            // The trailing space is consumed by the activator's optional-space suffix when the
            // next list strips its prefix.
            pluginBase.SetSearch(SearchValue + ' ');
	    }

	    public override string CaptionRaw
		{
			get { return m_Caption; }
		}
	}
}
