/*
 * Runs a confirm-then-upload dialog that creates a batch of issues, each with its viewpoints, and
 * closes once every issue has been tried. Executing the command swaps the settings view for a
 * progress view, starts a 100 ms dispatcher timer and launches a background loop. The loop creates
 * issues one at a time and, for each issue created, its viewpoints in order. It bumps Current
 * after every issue, whether or not creation succeeded. The timer runs on the UI thread, compares
 * Current with Total, and closes the dialog through the parent, reporting once if any issue
 * failed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using UpdateModelEventArgs = Cyritor.Events.UpdateModelEventArgs;
using Cyritor.Commands;
using Cyritor.Controller;
using Cyritor.Models;
using Cyritor.Services;
using Cyritor.Shared;
using Cyritor.Shared.Classes;
using MessageBox = System.Windows.MessageBox;

namespace Cyritor.ViewModels
{
    public class DefineSettingViewModel : INotifyPropertyChanged
    {
        private readonly List<Issue>        m_issues;
        private readonly CyritorController m_controller;
        private readonly IssuePerClashViewModel m_parent;
        private Visibility m_generalVisibility;
        private Visibility m_progressVisibility;
        /// <summary>
        /// Count of issues processed so far; the background loop writes it and the timer reads it.
        /// </summary>
        private int m_current = 0;
        /// <summary>
        /// Set by the loop when any issue fails and stays true for the rest of this instance.
        /// </summary>
        private bool m_failed = false;

        private DispatcherTimer m_timer;

        
        public event PropertyChangedEventHandler PropertyChanged;

        public string        DlgDescription     { get; private set; }
        public ICommand      ExcuteCommand   { get; }
        public int           Total           { get; }

        private string m_confirmText;
        public string ConfirmText
        {
            get => m_confirmText;
            private set
            {
                m_confirmText = value;
                OnPropertyChanged(nameof(ConfirmText));
            }
        }
        public int Current
        {
            get => m_current;
            set
            {
                m_current = value;
                OnPropertyChanged(nameof(Current));
            }
        }
        public Visibility GeneralVisibility
        {
            get => m_generalVisibility;
            private set
            {
                m_generalVisibility = value;
                OnPropertyChanged(nameof(GeneralVisibility));
            }
        }

        public Visibility ProgressVisibility
        {
            get => m_progressVisibility;
            private set
            {
                m_progressVisibility = value;
                OnPropertyChanged(nameof(ProgressVisibility));
            }
        }

        public DefineSettingViewModel(List<Issue> issues, CyritorController controller, IssuePerClashViewModel parent)
        {
            m_parent      = parent;
            m_controller  = controller;
            m_issues      = issues;
            m_failed      = false;

            Current       = 0;
            // Fixed at construction; the loop must process exactly this many issues for Current to
            // reach it and end the dialog.
            Total         = issues.Count;

            ExcuteCommand = new RelayCommand<object>(UploadIssues);

            GeneralVisibility  = Visibility.Visible;
            ProgressVisibility = Visibility.Hidden;

            string conf = CyritorViewModel.LanguageResource["DefineSettingConfirm"] as string;
            // Every NNN in the localized text becomes the issue count, so with 12 issues the text
            // shows 12 in its place.
            ConfirmText   = conf.Replace("NNN", Total.ToString());

            string desc = CyritorViewModel.LanguageResource["DefineSettingDesc"] as string;
            DlgDescription   = desc.Replace("NNN", Total.ToString());
        }

        private void UploadIssues(object obj)
        {
            // The timer starts before the loop, so completion is always observed; with zero issues
            // Current already equals Total and the first tick closes the dialog.
            SetTimer();
            
            GeneralVisibility  = Visibility.Hidden;
            ProgressVisibility = Visibility.Visible;

            ConfirmText = CyritorViewModel.LanguageResource["IssueCreated"] as string;
            UploadProgress();
        }

        private void SetTimer()
        {
            m_timer        = new DispatcherTimer();
            m_timer.Interval = TimeSpan.FromMilliseconds(100);
            m_timer.Tick   += OnTimeEvent;
            m_timer.Start();
        }

        
        private void OnTimeEvent(object sender, EventArgs e)
        {
            // With 3 issues where the second fails, Current reaches 3 and m_failed is true, so the
            // dialog closes and the failure message follows.
            if (Current == Total)
            {
                Close();

                if (m_failed)
                {
                    MessageBox.Show(CyritorViewModel.LanguageResource["CreateFailed"] as string, "Cyritor");
                }
            }
        }

        private void Close()
        {
            // The timer must stop first, because the modal message box that may follow keeps the
            // dispatcher pumping and a running timer would call Close again on every tick.
            m_timer.Stop();
            m_parent.CloseAll();
        }

        private void UploadProgress()
        {
            Task.Run(() =>
            {
                foreach (Issue issue in m_issues)
                {
                    try
                    {
                        // Blocks the worker thread until the issue is created, which keeps issues
                        // strictly sequential; a null result means creation failed.
                        Issue issueResult = Task.Run(() => CreateIssueAsync(issue)).GetAwaiter().GetResult();

                        if (issueResult != null)
                        {
                            foreach (Viewpoint viewpoint in issue.Viewpoints)
                            {
                                // Viewpoints are taken from the source issue but created under the
                                // server's IssueId and ProjectId, and each result is added to the
                                // returned issue.
                                Viewpoint newViewpoint = Task.Run(
                                    () => m_controller.CreateViewpointAsync(viewpoint, issueResult.IssueId, issueResult.ProjectId)).GetAwaiter().GetResult();

                                issueResult.Viewpoints.Add(newViewpoint);
                            }
                        }
                        else
                        {
                            // A failed issue skips its viewpoints but still counts toward Current.
                            m_failed = true;
                        }
                    }
                    catch (Exception e)
                    {
                        // Any other failure of the issue or its viewpoints also counts as failed,
                        // so the loop goes on and Current still reaches Total.
                        Log.Error(e.ToString());
                        m_failed = true;
                    }
                    Current += 1;
                }
            });
        }
        private async Task<Issue> CreateIssueAsync(Issue issue)
        {
            // A null entry counts as a failed creation rather than raising an exception.
            if (issue == null)
            {
                return null;
            }
            
            try
            {
                return await m_controller.CreateIssueAsync(issue).ConfigureAwait(false);
            }
            catch (Exception e) when (
                e is ApiRequestException ||
                e is HttpRequestException)
            {
                // Only API and HTTP request errors are logged and turned into null here; other
                // exception types are caught by the upload loop.
                Log.Error(e.ToString());
                return null;
            }
        }
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
