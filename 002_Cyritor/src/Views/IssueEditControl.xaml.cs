/*
 * Wraps issue editing in a reusable control that loads its XAML and the shared language resources,
 * then binds an IssueEditViewModel for the issue, app host and parent page model.
 */
using System.Windows;
using System.Windows.Controls;
using Cyritor.ViewModels;
using Cyritor.Models;
using Cyritor.Interface;

namespace Cyritor.Views
{
    /// <summary>
    /// IssueEditControl.xaml 的交互逻辑
    /// </summary>
    public partial class IssueEditControl : UserControl
    {
        public IssueEditControl(Issue issue, IAppMain appMain, IssuePageViewModel parent)
        {
            InitializeComponent();
            this.Resources.MergedDictionaries.Add(CyritorViewModel.LanguageResource);
            DataContext = new IssueEditViewModel(issue, appMain, parent);
        }
    }
}
