namespace Cyritor.ViewModels
{
    /// <summary>
    /// SetUpModelWnd binds nothing; its view model only takes the window's parent.
    /// </summary>
    public class SetupModelWndViewModel : BaseViewModel
    {
        public SetupModelWndViewModel(ExportModelViewModel parent)
        {
        }
    }
}
