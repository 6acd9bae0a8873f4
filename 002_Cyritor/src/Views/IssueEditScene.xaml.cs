/*
 * Page form for editing an issue, bound to the same IssueEditViewModel type that the edit control
 * uses. Its check-change handlers ignore the sender and event arguments and only tell the view
 * model to refresh assigned users, tags, discipline, building or floor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Cyritor.Models;
using Cyritor.Interface;
using Cyritor.ViewModels;
using Cyritor.Controller;

namespace Cyritor.Views
{
    /// <summary>
    /// IssueEditScene.xaml 的交互逻辑
    /// </summary>
    public partial class IssueEditScene : Page
    {
        public IssueEditScene(Issue issue, IAppMain appMain, IssuePageViewModel parent)
        {
            InitializeComponent();
            this.Resources.MergedDictionaries.Add(CyritorViewModel.LanguageResource);
            DataContext = new IssueEditViewModel(issue, appMain, parent);
        }

        /// <summary>
        /// Relies on DataContext still being the IssueEditViewModel set in the constructor;
        /// otherwise the as-cast gives null and the call throws.
        /// </summary>
        private void OnCheckChanged(object sender, EventArgs e)
        {
            (DataContext as IssueEditViewModel).SetAssignedUsersValue();
        }

        private void OnTagCheckChanged(object sender, EventArgs e)
        {
            (DataContext as IssueEditViewModel).SetTagInfosValue();
        }
        private void OnCheckDisciplineChanged(object sender, EventArgs e)
        {
            (DataContext as IssueEditViewModel).SetDiscipline();
        }

        private void OnCheckBuildingChanged(object sender, EventArgs e)
        {
            (DataContext as IssueEditViewModel).SetBuilding();
        }

        private void OnCheckFloorChanged(object sender, EventArgs e)
        {
            (DataContext as IssueEditViewModel).SetFloor();
        }



    }
}
