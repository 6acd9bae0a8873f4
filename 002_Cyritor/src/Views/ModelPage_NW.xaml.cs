/*
 * Model list page bound to a ModelListViewModel_NW built from the container view model, sync
 * service, project and app host.
 */
using System.Windows.Controls;
using Cyritor.Interface;
using Cyritor.Shared;
using Cyritor.ViewModels;

namespace Cyritor.Views
{
    public partial class ModelPage_NW : Page
    {
        /// <summary>
        /// The same instance as DataContext, kept as a typed reference.
        /// </summary>
        private ModelListViewModel_NW m_viewModel;
        public ModelPage_NW(ContainerPageViewModel parent, ISyncService syncService, ProjectDto project, IAppMain appMain)
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(CyritorViewModel.LanguageResource);
            m_viewModel = new ModelListViewModel_NW(parent, syncService, project, appMain);
            DataContext = m_viewModel;
        }
    }
}
