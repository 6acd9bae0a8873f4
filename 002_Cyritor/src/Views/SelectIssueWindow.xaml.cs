/*
 * Code-behind for an issue-selection dialog bound to a SelectIssueViewModel that the caller
 * supplies. Date, selection and check-box changes each ask the view model to refilter the issues
 * or update the status value. A click closes the dialog with a true result. Mouse-wheel events
 * pass the scroll direction and the list's inner ScrollViewer to the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Cyritor.ViewModels;

namespace Cyritor.Views
{
    /// <summary>
    /// Interaction logic for SelectIssueWindow.xaml
    /// </summary>
    public partial class SelectIssueWindow : Window
    {
		public SelectIssueWindow(SelectIssueViewModel viewModel)
        {
            InitializeComponent();
            this.Resources.MergedDictionaries.Add(CyritorViewModel.LanguageResource);
			DataContext = viewModel;
        }

        void OnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult also closes the window and returns true to the caller of
            // ShowDialog.
            this.DialogResult = true;
        }

        void OnDateChanged(object sender, SelectionChangedEventArgs e)
        {
            (this.DataContext as SelectIssueViewModel).FilterIssues();
        }

        void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			(this.DataContext as SelectIssueViewModel).FilterIssues();
        }

		/// <summary>
		/// A negative Delta means the wheel turned toward the user, so true is passed when the user
		/// scrolls down.
		/// </summary>
		void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = FindScrollViewer(m_listview);

            // Returns early when the list has no ScrollViewer in its visual tree, for example
            // before its template is applied.
            if (scrollViewer == null)
                return;

            (this.DataContext as SelectIssueViewModel).ListenScrollEvent(e.Delta < 0, scrollViewer);

        }

        /// <summary>
        /// Depth-first search that returns the first ScrollViewer found, starting with d itself, or
        /// null if there is none.
        /// </summary>
        ScrollViewer FindScrollViewer(DependencyObject d)
        {
            if (d is ScrollViewer)
                return d as ScrollViewer;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                var sw = FindScrollViewer(VisualTreeHelper.GetChild(d, i));
                if (sw != null)
                    return sw;
            }

            return null;
        }

        void OnCheckChanged(object sender, EventArgs e)
        {
            (this.DataContext as SelectIssueViewModel).SetStatusValue();
        }
    }
}
