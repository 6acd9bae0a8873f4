/*
 * Sets up a window whose data context is a DefineSettingViewModel built from the given issues,
 * controller and per-clash parent view model, after loading its XAML and the shared language
 * resources.
 */
using System.Collections.Generic;
using System.Windows;
using Cyritor.Models;
using Cyritor.ViewModels;
using Cyritor.Controller;

namespace Cyritor.Views
{
    /// <summary>
    /// DefineIssueSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DefineIssueSettingWindow : Window
    {
        public DefineIssueSettingWindow(List<Issue> issues, CyritorController controller, IssuePerClashViewModel parent)
        {
            InitializeComponent();
            this.Resources.MergedDictionaries.Add(CyritorViewModel.LanguageResource);
            DataContext = new DefineSettingViewModel(issues, controller, parent);
        }
    }
}
