using System.Windows;
using DalnoLor.Viewmodels;

namespace DalnoLor.View
{
    /// <summary>
    /// Shown when "hide other" is off in the clash display settings: a picture of where to turn it on, behind a detail toggle.
    /// </summary>
    public partial class HideOtherFeedbackWnd : Window
    {
        public HideOtherFeedbackWnd()
        {
            InitializeComponent();
            DataContext = new HideOtherFeedbackViewmodel();
        }
    }
}
