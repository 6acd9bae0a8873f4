/*
 * Watches the application's active document and relays its model-collection and selection changes
 * to the AppMain instance, which then rebuilds its component index or updates the edit view model.
 */
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Plugins;
using System;

namespace DalnoLor.Entry
{
    [PluginAttribute("DalnoLor.EventMain", "Cyritor", DisplayName = "Cyritor")]
    public class EventMain : EventWatcherPlugin
    {
        public override void OnLoaded()
        {
            // Subscribed on load and removed on unloading, so the handler does not outlive the
            // plugin.
            Application.ActiveDocumentChanged += NWActiveDocumentChanged;
        }

        public override void OnUnloading()
        {
            Application.ActiveDocumentChanged -= NWActiveDocumentChanged;
        }

        #region private
        private void NWActiveDocumentChanged(object sender, EventArgs e)
        {
            // Handlers are attached to each newly active document; a null active document attaches
            // nothing.
            if (Application.ActiveDocument != null)
            {
                Application.ActiveDocument.Models.CollectionChanged += NWModelsCollectionChanged;
                Application.ActiveDocument.CurrentSelection.Changed += OnSelectionChanged;
            }
        }

        private void NWModelsCollectionChanged(object sender, EventArgs e)
        {
            var doc = sender as Document;

            // Events that arrive before the dock pane has been created are dropped, because
            // Instance is still null.
            if (AppMain.Instance != null)
            {
                AppMain.Instance.RetrieveComponentInfos(doc);
            }
        }

        private void OnSelectionChanged(object sender, System.EventArgs e)
        {
            var doc = sender as Document;

            if (AppMain.Instance != null)
            {
                AppMain.Instance.OnSelectionChanged(doc);
            }
        }
        #endregion
    }
}
