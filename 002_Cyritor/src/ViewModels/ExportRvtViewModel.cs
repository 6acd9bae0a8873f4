namespace Cyritor.ViewModels
{
    /// <summary>
    /// ExportRvtPage binds nothing; its view model only takes the page's parent.
    /// </summary>
    public class ExportRvtViewModel : BaseViewModel
    {
        public ExportRvtViewModel(ContainerPageViewModel parent)
        {
        }
    }
}
