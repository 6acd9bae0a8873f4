using System.Windows.Controls;
using Cyritor.Interface;
using Cyritor.ViewModels;

namespace DalnoLor.View
{
    /// <summary>
    /// The pane's content: the client's current page, starting at login.
    /// </summary>
    public partial class MainFrame : UserControl
    {
        public MainFrame(IAppMain appMain)
        {
            InitializeComponent();
            DataContext = new CyritorViewModel(appMain);
        }
    }
}
