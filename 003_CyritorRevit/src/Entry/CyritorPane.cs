using System.Windows.Controls;
using System.Windows.Navigation;
using Autodesk.Revit.UI;
using Cyritor.Interface;
using Cyritor.Revit.ExternalEventHandler;
using Cyritor.ViewModels;

namespace Cyritor.Revit.Entry
{
    /// <summary>
    /// The Cyritor pane. Its content, the client's current page starting at login, is built when Revit asks for it;
    /// it lives here so that AppMain holds no WPF type.
    /// </summary>
    public class CyritorPane : IDockablePaneProvider
    {
        private readonly IAppMain m_appMain;
        private readonly LinkIfcEventHandler m_linkIfcHandler;

        public CyritorPane(IAppMain appMain, LinkIfcEventHandler linkIfcHandler)
        {
            m_appMain = appMain;
            m_linkIfcHandler = linkIfcHandler;
        }

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            var viewModel = new CyritorViewModel(m_appMain);
            m_linkIfcHandler.SyncService = viewModel.SyncService;

            var frame = new Frame { DataContext = viewModel, NavigationUIVisibility = NavigationUIVisibility.Hidden };
            frame.SetBinding(ContentControl.ContentProperty, nameof(CyritorViewModel.CurrentPage));
            data.FrameworkElement = frame;
            data.InitialState = new DockablePaneState { DockPosition = DockPosition.Right };
        }
    }
}
