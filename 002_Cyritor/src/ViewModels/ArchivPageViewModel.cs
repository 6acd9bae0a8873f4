/*
 * Switches the archive page between three export sub-pages (Revit, IFC, other) and exposes one
 * flag per sub-page for the view to bind. Each command handler creates its page on first use,
 * caches it in a field, assigns it to SubScene and then calls SetMark, which recomputes all three
 * flags from SubScene's runtime type. After any switch exactly one flag is true. The constructor
 * opens the IFC page at once, so SubScene is already set when construction finishes. Every
 * sub-page receives the same parent view model.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Cyritor.Commands;
using Cyritor.Shared;
using Cyritor.Services;
using Cyritor.Views;

namespace Cyritor.ViewModels
{
    /// <summary>
    /// 归档页面
    /// </summary>
    public class ArchivPageViewModel : BaseViewModel
    {
        public ArchivPageViewModel(ContainerPageViewModel parent)
        {
            m_parent = parent;

            OpenRevitCommand = new RelayCommand<object>(OnOpenRevit);
            OpenIFCCommand = new RelayCommand<object>(OnOpenIfc);
            OpenOtherCommand = new RelayCommand<object>(OnOpenOther);

            // Opening IFC here makes it the default sub-page and sets IsIFCPage before the view
            // first binds.
            OnOpenIfc(null);
        }

        #region 交互属性

        public ICommand OpenRevitCommand { get; }
        public ICommand OpenIFCCommand { get; }
        public ICommand OpenOtherCommand { get; }

        public bool IsRevitPage
        {
            get => m_isRevitPage;
            private set
            {
                m_isRevitPage = value;
                OnPropertyChanged(nameof(IsRevitPage));
            }
        }

        public bool IsIFCPage
        {
            get => m_isIFCPage;
            private set
            {
                m_isIFCPage = value;
                OnPropertyChanged(nameof(IsIFCPage));
            }
        }

        public bool IsOtherPage
        {
            get => m_isOtherPage;
            private set
            {
                m_isOtherPage = value;
                OnPropertyChanged(nameof(IsOtherPage));
            }
        }

        public Page SubScene
        {
            get => m_subScene;
            private set
            {
                m_subScene = value;
                OnPropertyChanged(nameof(SubScene));
            }
        }

        #endregion

        #region 事件处理

        // REVIT
        private void OnOpenRevit(object obj)
        {
            // The page is built only on the first click and reused afterwards, so its view model
            // and any entered state survive switching away and back.
            if (m_exportRvtPage == null)
                m_exportRvtPage = new ExportRvtPage(m_parent);
            SubScene = m_exportRvtPage;
            SetMark();
        }

        // IFC
        private void OnOpenIfc(object obj)
        {
            if (m_exportModelPage == null)
                m_exportModelPage = new ExportModelPage(m_parent);
            SubScene = m_exportModelPage;
            SetMark();
        }

        // Other
        private void OnOpenOther(object obj)
        {
            if (m_exportOtherPage == null)
                m_exportOtherPage = new ExportOtherPage(m_parent);
            SubScene = m_exportOtherPage;
            SetMark();
        }

        #endregion

        /// <summary>
        /// The flags follow SubScene's type rather than which handler ran, so they cannot disagree
        /// with the page actually shown.
        /// </summary>
        private void SetMark()
        {
            IsRevitPage = SubScene is ExportRvtPage;
            IsIFCPage = SubScene is ExportModelPage;
            IsOtherPage = SubScene is ExportOtherPage;
        }

        private readonly ContainerPageViewModel m_parent;
        private bool m_isRevitPage;
        private bool m_isIFCPage;
        private bool m_isOtherPage;
        private Page m_subScene;

        /// <summary>
        /// Cached sub-pages, null until their command first runs.
        /// </summary>
        private ExportModelPage m_exportModelPage;
        private ExportRvtPage m_exportRvtPage;
        private ExportOtherPage m_exportOtherPage;
    }
}
