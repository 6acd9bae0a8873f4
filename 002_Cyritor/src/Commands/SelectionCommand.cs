using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Cyritor.Commands
{
    /// <summary>
    /// Runs a command with the selector's DataContext (e.g. a list row) whenever an item gets
    /// selected, for pages whose code-behind has no handlers. Cleared selections (a new item list,
    /// a row leaving the view) run nothing.
    /// </summary>
    public static class SelectionCommand
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
            "Command", typeof(ICommand), typeof(SelectionCommand), new PropertyMetadata(null, OnCommandChanged));

        public static ICommand GetCommand(DependencyObject obj) => (ICommand)obj.GetValue(CommandProperty);

        public static void SetCommand(DependencyObject obj, ICommand value) => obj.SetValue(CommandProperty, value);

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue == null)
            {
                ((Selector)d).SelectionChanged += OnSelectionChanged;
            }
        }

        private static void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            var selector = (Selector)sender;
            GetCommand(selector)?.Execute(selector.DataContext);
        }
    }
}
