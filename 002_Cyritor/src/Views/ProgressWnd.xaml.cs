/*
 * Progress window whose view model receives the title, the controller and this window itself.
 */
using System.Windows;
using Cyritor.Controller;
using Cyritor.ViewModels;

namespace Cyritor.Views
{
    /// <summary>
    /// ProgressWnd.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressWnd : Window
    {
        public ProgressWnd(string title, IssueController controller)
        {
            InitializeComponent();
            DataContext = new ProgressWndViewModel(title, controller, this);
        }
    }
}
