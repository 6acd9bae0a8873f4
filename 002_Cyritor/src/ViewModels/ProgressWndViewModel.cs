/*
 * Relays upload progress from an IssueController to a window's bindings. Each ProgressUpdated
 * event is queued onto the window's dispatcher, where Total and Current are set and each announces
 * its change. The subscription is made in the constructor and removed in the window's Closed
 * handler, so a controller that outlives the window no longer reaches this view model.
 */
using System;
using System.Windows;
using Cyritor.Controller;
using Cyritor.Events;

namespace Cyritor.ViewModels
{
    /// <summary>
    /// Shows the upload progress the controller reports; the caller closes the window when the upload
    /// ends, and then the view model stops listening.
    /// </summary>
    public class ProgressWndViewModel : BaseViewModel
    {
        private readonly IssueController m_controller;
        private readonly Window m_window;
        private uint m_total;
        private uint m_current;

        public ProgressWndViewModel(string title, IssueController controller, Window window)
        {
            Title = title;
            m_controller = controller;
            m_window = window;

            // Only progress reported after construction is shown; earlier events are not replayed,
            // so Total and Current start at zero.
            m_controller.ProgressUpdated += OnProgressUpdated;
            m_window.Closed += OnClosed;
        }

        public string Title { get; }

        public uint Total
        {
            get => m_total;
            private set
            {
                m_total = value;
                OnPropertyChanged(nameof(Total));
            }
        }

        public uint Current
        {
            get => m_current;
            private set
            {
                m_current = value;
                OnPropertyChanged(nameof(Current));
            }
        }

        private void OnProgressUpdated(object sender, UpdateProgressEventArgs e)
        {
            // The upload reports from any thread.
            m_window.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Updates queued with the same priority run in the order they were posted, so the
                // last event sent is the one left on screen.
                Total = e.Total;
                Current = e.Current;
            }));
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // Without this, the controller's event list would keep this view model, and the window
            // it holds, reachable after closing.
            m_controller.ProgressUpdated -= OnProgressUpdated;
        }
    }
}
