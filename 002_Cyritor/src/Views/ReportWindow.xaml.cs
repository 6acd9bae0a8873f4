/*
 * Code-behind for a report window that builds its ReportViewModel from the issue page, a
 * new-or-existing flag and test names, and keeps a tree list of results in step with an
 * all-results check box. Picking a test passes the item to the view model's SelectItemCommand.
 * Selecting or unselecting results carries the selection between parent nodes and their children.
 * The check box shows whether every result is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Cyritor.ViewModels;
using Cyritor.Models;
using Cyritor.TreeListView;

namespace Cyritor.Views
{
    /// <summary>
    /// Interaction logic for ReportWindow.xaml
    /// </summary>
    public partial class ReportWindow : Window
    {
        public ReportWindow(IssuePageViewModel parent, bool isNew, List<UniqueData> testNames)
        {
            InitializeComponent();
            // Merges the shared language resources so that this window's localized strings
            // resolve.
            this.Resources.MergedDictionaries.Add(CyritorViewModel.LanguageResource);
			DataContext = new ReportViewModel(parent, isNew, testNames);
		}

        void OnCancel(object sender, EventArgs e)
        {
            Close();
        }

        void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Uncheck All button when a test case is checked
            m_checkBox.IsChecked = false;
            // Skipped when the selection has been cleared, because SelectedItem is then null.
            if (lv_Test.SelectedItem != null)
                (DataContext as ReportViewModel).SelectItemCommand.Execute(lv_Test.SelectedItem);
        }

        void OnClick(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate state counts as unchecked and
            // clears the selection.
            if (m_checkBox.IsChecked.GetValueOrDefault())
                m_LvResult.SelectAll();
            else
                m_LvResult.UnselectAll();
        }

        void OnResultSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no items both counts are 0 and would tick the box, so an empty list leaves it
            // alone.
            if (m_LvResult.Items.Count == 0)
                return;

            if (m_LvResult.Items.Count == m_LvResult.SelectedItems.Count)
                m_checkBox.IsChecked = true;
            else
                m_checkBox.IsChecked = false;

            // Userstory selected - check all child test cases
            foreach (TreeNode parent in e.AddedItems)
            {
                // Selecting a parent node marks every one of its children selected.
                if (parent.HasChildren)
                {
                    foreach (TreeNode child in parent.Children)
                    {
                        child.IsSelected = true;
                    }
                }

                // All Test cases selected - check US
                if (parent.Parent != null)
                {
                    // For example, a parent with three children becomes selected once the third
                    // child is added, because All then holds.
                    if (parent.Parent.Children.All(c => c.IsSelected))
                        parent.Parent.IsSelected = true;
                }
            }

            // Uerstory is unselect - uncheck child test cases
            foreach (TreeNode parent in e.RemovedItems)
            {
                if (parent.HasChildren)
                {
                    // Children are cleared only when all of them are still selected. This
                    // separates a user unselecting the parent from the parent being unselected
                    // because one child was removed. In that second case the other children keep
                    // their selection.
                    if (parent.Children.All(c => c.IsSelected))
                    {
                        foreach (TreeNode child in parent.Children)
                        {
                            child.IsSelected = false;
                        }
                    }
                }

                // One test case unselected - uncheck US
                if (parent.Parent != null)
                {
                    // A single unselected child clears the parent, for example when one of three
                    // children is unselected.
                    if (parent.Parent.Children.Any(c => !c.IsSelected))
                        parent.Parent.IsSelected = false;
                }
            }
            
        }
    }
}
