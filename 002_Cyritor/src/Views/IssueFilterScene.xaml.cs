/*
 * Filter page for issues that binds an IssueFilterViewModel built from the current filter
 * settings, query id, parent page model and source names.
 */
using Cyritor.Shared.Filters;
using Cyritor.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Cyritor.Views
{
    /// <summary>
    /// IssueFilterScene.xaml 的交互逻辑
    /// </summary>
    public partial class IssueFilterScene : Page
    {
        public IssueFilterScene(IssueFilterSettingsDto filterData, string queryId, IssuePageViewModel parent, string[] sources)
        {
            InitializeComponent();

            Resources.MergedDictionaries.Add(CyritorViewModel.LanguageResource);

            DataContext = new IssueFilterViewModel(filterData, queryId, parent, sources);
        }

        /// <summary>
        /// A check change makes the view model recompute its status value; the sender and arguments
        /// are not used.
        /// </summary>
        private void OnCheckChanged(object sender, EventArgs e)
        {
            (DataContext as IssueFilterViewModel).SetStatusValue();
        }
    }
}
