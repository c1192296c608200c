/*
 * Sets up a plug-in rooted at MainList, plus two action lists whose SearchChanger entries each
 * carry a longer query text.
 */
using FARRCSharpSDK;
using FARRPlugin;

namespace ExamplePlugin
{
	// An example plug-in: "go" lists places to search for, "go color" lists colours.
	public class ExamplePlugin : FARRCSharpPluginBase
	{
		public ExamplePlugin() : base(typeof(MainList))
		{
		}
	}

	public class MainList : ActionsList
	{
		public MainList(FARRCSharpPluginBase pluginBase) : base(pluginBase, "^go")
		{
			// Choosing Colors produces "go color", which starts ColorList's "^go color" pattern;
			// it also still starts with "go".
			SourceList.Add(new SearchChanger(PluginBase, "Colors", "go color", "", "c"));
			SourceList.Add(new SearchChanger(PluginBase, "Home", "go home", "", "h"));
		}
	}

	public class ColorList : ActionsList
	{
		public ColorList(FARRCSharpPluginBase pluginBase) : base(pluginBase, "^go color")
		{
			SourceList.Add(new SearchChanger(PluginBase, "Red", "go color red", "", "r"));
			SourceList.Add(new SearchChanger(PluginBase, "Green", "go color green", "", "g"));
			SourceList.Add(new SearchChanger(PluginBase, "Blue", "go color blue", "", "b"));
		}
	}
}
