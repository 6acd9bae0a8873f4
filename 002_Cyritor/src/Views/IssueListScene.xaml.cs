/*
 * Issue list page bound to an IssueListViewModel. Mouse-wheel events on the list become scroll
 * notifications: the handler finds the list view's inner ScrollViewer and passes it to the view
 * model with the scroll direction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Cyritor.Interface;
using Cyritor.ViewModels;

namespace Cyritor.Views
{
    /// <summary>
    /// IssueListScene.xaml 的交互逻辑
    /// </summary>
    public partial class IssueListScene : Page
    {
        public IssueListScene(IssuePageViewModel parent, IAppMain appMain)
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(CyritorViewModel.LanguageResource);
            DataContext = new IssueListViewModel(parent, appMain);
        }

        /// <summary>
        /// WPF reports a negative Delta when the wheel turns down, so true is passed for downward
        /// scrolling; with no ScrollViewer found, the event is not forwarded.
        /// </summary>
        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = FindScrollViewer(m_listview);
            if (scrollViewer != null)
                (DataContext as IssueListViewModel).ListenScrollEvent(e.Delta < 0, scrollViewer);
        }

        /// <summary>
        /// Depth-first search that returns d itself if it is a ScrollViewer, otherwise the first
        /// one found among its descendants in child order, or null if there is none.
        /// </summary>
        private ScrollViewer FindScrollViewer(DependencyObject d)
        {
            if (d is ScrollViewer)
            {
                return (d as ScrollViewer);
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                var child = FindScrollViewer(VisualTreeHelper.GetChild(d, i));

                if (child != null)
                {
                    return child;
                }
            }
            return null;
        }

    }
}
