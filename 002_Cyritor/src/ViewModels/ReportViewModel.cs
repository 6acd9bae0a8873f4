/*
 * Lets the user pick a clash test, narrow its results by keyword, and turn the selected result
 * nodes into BCF viewpoints. Choosing a test through SelectItemCommand loads that test's full
 * result list from the parent into m_originResult. Each later keyword change filters that list
 * again and rebuilds both ClashResults and ResultsModel. The three action commands share one path:
 * the selected tree nodes become GUIDs, and the parent turns those GUIDs into ClashViewpoints.
 * These then go to a per-clash dialog, to the parent as one combined set, or into an existing
 * issue through the issue controller. None of the actions runs until a test has been chosen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Cyritor.Commands;
using Cyritor.Models;
using Cyritor.Shared.Classes;
using Cyritor.Views;
using Component = Cyritor.Models.Component;

namespace Cyritor.ViewModels
{
    public class ReportViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set each time CreateIssuePerClash opens the per-clash dialog, and kept so that
        /// ClosePerWindow can close it later.
        /// </summary>
        private IssuePerClashWindow m_perWnd;
        private readonly IssuePageViewModel m_parent;
        private List<ClashResultItem> m_clashResults;
        private UniqueData m_selectedTestData;
        private string m_keyword;

        /// <summary>
        /// Unfiltered results of the selected test. It stays null until a test is chosen, and while
        /// it is null keyword searches do nothing.
        /// </summary>
        private List<ClashResultItem> m_originResult;
        private bool m_isHeaderEnabled;
        private ClashResultModel m_model;

        // Property changed event
        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand IssueCommand { get; }
        public ICommand CreateCommand { get; }
        public ICommand SelectItemCommand { get; }
        public ICommand AddToIssueCommand { get; }
        /// <summary>
        /// CreateButtonText and PerClashVisibility are fixed once in the constructor from isNew and
        /// never change afterwards.
        /// </summary>
        public string CreateButtonText { get; }
        public Visibility PerClashVisibility { get; }

        public List<UniqueData> TestData { get; }

        public ClashResultModel ResultsModel
        {
            get => m_model;
            private set
            {
                m_model = value;
                OnPropertyChanged(nameof(ResultsModel));
            }
        }

        public List<ClashResultItem> ClashResults
        {
            get => m_clashResults;
            private set
            {
                m_clashResults = value;
                OnPropertyChanged(nameof(ClashResults));
            }
        }

        public string KeyWord
        {
            get => m_keyword;
            set
            {
                m_keyword = value;

                // m_keyword is assigned first, so OnSearchResult already reads the new keyword
                // through KeyWord.
                OnSearchResult();

                OnPropertyChanged("KeyWord");
            }
        }

        public UniqueData SelectedTestData
        {
            get => m_selectedTestData;
            private set
            {
                m_selectedTestData = value;
                // Any assignment turns the header on, and nothing in this class turns it off
                // again.
                IsHeaderEnabled = true;

                OnPropertyChanged("SelectedTestData");
            }
        }

        public bool IsHeaderEnabled
        {
            get => m_isHeaderEnabled;
            private set
            {
                m_isHeaderEnabled = value;
                OnPropertyChanged(nameof(IsHeaderEnabled));
            }
        }

        public ReportViewModel(IssuePageViewModel parent, bool isNew, List<UniqueData> testNames)
        {
            m_parent = parent;

            // When isNew is true, the create button reads CreateIssue and the per-clash button is
            // shown. Otherwise it reads CreateViewpoints and the per-clash button is Hidden, which
            // keeps its layout space.
            CreateButtonText = (isNew) ? CyritorViewModel.LanguageResource["CreateIssue"] as string : CyritorViewModel.LanguageResource["CreateViewpoints"] as string;

            PerClashVisibility = (isNew) ? Visibility.Visible : Visibility.Hidden;

            TestData = testNames;

            SelectItemCommand = new RelayCommand<UniqueData>(OnChangeTest);
            IssueCommand = new RelayCommand<object>(CreateIssuePerClash);
            CreateCommand = new RelayCommand<object>(CreateIssue);
            AddToIssueCommand = new RelayCommand<object>(OnAddToIssue);
        }

        public void CloseAll()
        {
            // The per-clash dialog is closed before the parent's windows.
            ClosePerWindow();
            m_parent.CloseAll();
        }

        private void ClosePerWindow()
        {
            // A dialog that has already unloaded is not closed again, and m_perWnd is cleared only
            // when this method closes it.
            if (m_perWnd != null && m_perWnd.IsLoaded)
            {
                m_perWnd.Close();
                m_perWnd = null;
            }
        }

        private void OnChangeTest(UniqueData data)
        {
            SelectedTestData = data;

            // Replaces the source list and then runs the current keyword filter again, so a
            // keyword the user typed still applies after switching tests.
            m_originResult = m_parent.GetClashResults(SelectedTestData.Guid);
            OnSearchResult();
        }

        /// <summary>
        /// キーワードで検索（結果リストを更新する）
        /// </summary>
        private void OnSearchResult()
        {
            if (m_originResult == null)
                return;

            var results = m_originResult;
            // An empty or whitespace keyword keeps the whole list, and ClashResults then gets the
            // same list instance as m_originResult.
            if (!String.IsNullOrWhiteSpace(KeyWord))
            {
                // The match ignores case because both sides are lowercased. For example, the
                // keyword "Wall" matches a result named "duct-WALL 3". A result is kept only if
                // its Data.Name contains the keyword.
                results = results.Where(r => r.Data.Name.ToLower().Contains(KeyWord.ToLower())).ToList();
            }

            ClashResults = results;

            // 結果ツリーを更新
            var model = new ClashResultModel();
            model.Root.Children.Clear();
            results.ForEach(item =>
            {
                model.Root.Children.Add(item);
            });
            ResultsModel = model;
        }

        private void CreateIssuePerClash(object obj)
        {
            if (SelectedTestData == null)
                return;

            // GetViewpointsFromClash returns null after it has already reported a failure, so this
            // method simply stops.
            var viewpoints = GetViewpointsFromClash(obj);
            if (viewpoints == null || !viewpoints.Any())
                return;

            m_perWnd = new IssuePerClashWindow(m_parent, viewpoints, this);
            // ShowDialog is modal and blocks here until the per-clash window closes.
            m_perWnd.ShowDialog();
        }

        private void CreateIssue(object obj)
        {
            if (SelectedTestData == null)
                return;

            var clashViewpoints = GetViewpointsFromClash(obj);
            if (clashViewpoints == null || !clashViewpoints.Any())
                return;

            // All selected clashes are merged into one viewpoint list and one component list.
            var viewpoints = new List<Viewpoint>();
            var components = new List<Component>();
            clashViewpoints.ForEach( c => {
                viewpoints.AddRange(c.Viewpoints);
                components.AddRange(c.Components);
            });

            // ToHashSet removes components that several clashes share, using Component equality,
            // so a component found in two clashes is passed only once.
            m_parent.AddClashViewpoints(viewpoints, SelectedTestData.Name, components.ToHashSet());
        }

        /// <summary>
        /// Declared async void because it runs as a command handler, so nothing awaits it and
        /// exceptions outside AddIssue are not caught here.
        /// </summary>
        private async void OnAddToIssue(object obj)
        {
            if (SelectedTestData == null)
                return;

            var clashViewpoints = GetViewpointsFromClash(obj);
            if (clashViewpoints == null || !clashViewpoints.Any())
                return;

            var model = new SelectIssueViewModel(m_parent);
            var wnd = new SelectIssueWindow(model);
            if (wnd.ShowDialog() == true)
            {
                // Confirming the dialog without choosing an issue shows NoSelectedIssue and
                // changes nothing.
                if (model.SelectedIssue == null)
                {
                    var message = CyritorViewModel.LanguageResource["NoSelectedIssue"] as string;
                    m_parent.AppMain.EvsazoMessage("Cyritor", message);
                    return;
                }

                // 1件だけ追加
                var viewpoints = new List<Viewpoint>();
                var components = new List<Component>();
                clashViewpoints.ForEach(c =>
                {
                    viewpoints.AddRange(c.Viewpoints);
                    components.AddRange(c.Components);
                });
                // The components are added to the issue object before the upload, so that
                // UpdateIssueAsync sends them along with the issue.
                components.ForEach(c =>
                {
                    model.SelectedIssue.Components.Add(c);
                });
                // The continuation runs on the UI synchronization context, so AddToClash runs on
                // the UI thread. A null result means AddIssue failed and has already logged the
                // error.
                await AddIssue(model.SelectedIssue, viewpoints).ContinueWith(r => {
                    if (r.Result != null)
                    {
                        m_parent.AddToClash(r.Result);
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext()).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Creates the viewpoints one at a time, in order, under the issue's IssueId and ProjectId,
        /// and then updates the issue itself. Any exception is logged and the method returns null.
        /// </summary>
        private async Task<Issue> AddIssue(Issue issue, List<Viewpoint> viewpoints)
        {
            try
            {
                foreach (var v in viewpoints)
                {
                    // ConfigureAwait(false) means the code after each await may run off the UI
                    // thread.
                    await m_parent.IssueController.CreateViewpointAsync(v, issue.IssueId, issue.ProjectId).ConfigureAwait(false);
                }
                await m_parent.IssueController.UpdateIssueAsync(issue).ConfigureAwait(false);
                return issue;
            }
            catch (Exception e)
            {
                Log.Error("Can't add clash to an issue.", e);
            }
            return null;
        }

        /// <summary>
        /// 選択したアイテムから、BCFのビューポイントへの変換
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private List<ClashViewpoint> GetViewpointsFromClash(object obj)
        {
            // 選択したアイテム
            try
            {
                // obj must be the tree's list of selected items. Any other type makes the cast
                // throw, and the catch below then shows the CreateFailed message.
                var selectedNodes = ((System.Collections.IList)obj).Cast<TreeListView.TreeNode>();
                if (selectedNodes == null || !selectedNodes.Any())
                    return null;

                // IDを取得
                var guids = GetSelectedGuids(selectedNodes);

                // 検索結果をBCF形式に変換
                return m_parent.GetViewpointsFromClash(SelectedTestData.Guid, guids);



            }
            catch (Exception e)
            {
                // Every failure, from the cast to the parent's conversion, is logged and shown to
                // the user as CreateFailed.
                Log.Error(e.ToString());
                string title = CyritorViewModel.LanguageResource["Error"] as string;
                string msg = CyritorViewModel.LanguageResource["CreateFailed"] as string;
                m_parent.AppMain.EvsazoMessage(title, msg);
            }
            return null;
        }

        /// <summary>
        /// 選択したノードからGUIDを取得
        /// </summary>
        /// <param name="nodes"></param>
        private List<Guid> GetSelectedGuids(IEnumerable<TreeListView.TreeNode> nodes)
        {
            // Builds the GUID list without duplicates between parent and child nodes. A node with
            // children always adds its own GUID. A leaf whose parent has no parent is always
            // added. Any deeper leaf is added only when its parent is not selected too. For
            // example, if node P with children and its deeper child leaf L are both selected, only
            // P's GUID is added. A node with neither children nor a parent adds nothing.
            var list = new List<Guid>();
            foreach (var result in nodes)
            {
                var resultItem = result.Tag as ClashResultItem;

                if (result.HasChildren)
                {
                    // Head
                    list.Add(resultItem.Data.Guid);
                }
                else if (result.Parent != null)
                {
                    // Items
                    if (result.Parent.Parent == null)
                    {
                        // Headの子要素
                        list.Add(resultItem.Data.Guid);
                    }
                    else if (!result.Parent.IsSelected)
                    {
                        // Headの子要素ではない場合、親が選択されていなければ追加する
                        list.Add(resultItem.Data.Guid);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// プロパティの変更イベント
        /// </summary>
        /// <param name="propertyName"></param>
        private void OnPropertyChanged(string propertyName)
        {
            // The event is raised only when there are subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
