/*
 * Adds a Cyritor ribbon tab with one button whose command shows or hides the Cyritor dock pane
 * defined by AppMain.
 */
using Autodesk.Navisworks.Api.Plugins;
using System;

namespace DalnoLor.Entry
{

    [PluginAttribute("DalnoLor", "Cyritor", DisplayName = "Cyritor")]
    [RibbonLayout("CyritorRibbon.xaml")]
    [RibbonTab("ID_CyritorTab", DisplayName = "Cyritor")]
    [Command("ID_CyritorBtn",
        Icon = "CyritorIcon16.png",
        LargeIcon = "CyritorIcon32.png",
        DisplayName = "Cyritor",
        ToolTip = "Cyritor",
        ExtendedToolTip = "Cyritor")]
    public class CmdMain : CommandHandlerPlugin
    {
        /// <summary>
        /// Returns 0 for every command name; only ID_CyritorBtn triggers an action.
        /// </summary>
        public override int ExecuteCommand(string name, params string[] parameters)
        {
            if (name == "ID_CyritorBtn")
            {
                LaunchCyritor();
            }
            return 0;
        }


        private void LaunchCyritor()
        {
            // Under automation the command throws instead of touching the pane.
            if (Autodesk.Navisworks.Api.Application.IsAutomated)
            {
                throw new InvalidOperationException("Invalid when running using Automation");
            }

            // The id combines AppMain's plugin name and developer id from its attribute; a missing
            // or disabled record, or one that is not a dock pane, makes the call do nothing.
            PluginRecord pluginRecord =
                Autodesk.Navisworks.Api.Application.Plugins.FindPlugin("DalnoLor.AppMain.Cyritor");
            if (pluginRecord != null && (pluginRecord is DockPanePluginRecord) && (pluginRecord.IsEnabled))
            {
                // Loads the pane plugin on first use, so that LoadedPlugin is available to toggle.
                if (pluginRecord.LoadedPlugin == null)
                {
                    pluginRecord.LoadPlugin();
                }

                DockPanePlugin dockPanePlugin = pluginRecord.LoadedPlugin as DockPanePlugin;
                // Each button press flips visibility, so a second press hides the pane again.
                if (dockPanePlugin != null)
                    dockPanePlugin.Visible = !dockPanePlugin.Visible;
            }
        }
    }
}
