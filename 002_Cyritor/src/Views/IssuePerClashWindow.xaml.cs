/*
 * Window for clash viewpoints whose data context is an IssuePerClashViewModel built from the issue
 * page model, the viewpoint list and the parent report view model.
 */
using System.Collections.Generic;
using System.Windows;
using Cyritor.Models;
using Cyritor.ViewModels;

namespace Cyritor.Views
{
    /// <summary>
    /// IssuePerClashWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IssuePerClashWindow : Window
    {
        public IssuePerClashWindow(IssuePageViewModel pageModel, List<ClashViewpoint> viewpoints, ReportViewModel parent)
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(CyritorViewModel.LanguageResource);
            DataContext = new IssuePerClashViewModel(pageModel, viewpoints, parent);
        }
    }
}
