namespace Cyritor.ViewModels
{
    /// <summary>
    /// The model list of ImportModelPage: the same job as ModelListViewModel_NW.
    /// </summary>
    public class ImportModelViewModel : ModelListViewModel_NW
    {
        public ImportModelViewModel(ContainerPageViewModel parent)
            : base(parent, parent.SyncService, parent.Project, CyritorViewModel.AppMain)
        {
        }
    }
}
