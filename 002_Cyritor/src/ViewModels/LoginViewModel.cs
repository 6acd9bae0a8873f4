/*
 * Backs the login page: logs the user in with name and password, loads the user and opens the
 * project list. A failed login is shown to the user and the page stays.
 */
using System;
using System.Net.Http;
using System.Windows.Controls;
using System.Windows.Input;
using Cyritor.Commands;
using Cyritor.Shared.Classes;

namespace Cyritor.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        private readonly CyritorViewModel m_parent;
        private string m_userName;

        public ICommand LoginCommand { get; }

        public string UserName
        {
            get => m_userName;
            set
            {
                m_userName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        public LoginViewModel(CyritorViewModel parent)
        {
            m_parent = parent;
            LoginCommand = new RelayCommand<object>(Login);
        }

        /// <summary>
        /// The parameter is the page's PasswordBox, whose password cannot be bound.
        /// </summary>
        private async void Login(object obj)
        {
            var password = (obj as PasswordBox).Password;
            try
            {
                await m_parent.AuthService.LoginAsync(UserName, password);
                await m_parent.SyncService.InitUserAsync();
                m_parent.GotoProjectPage();
            }
            catch (ApiRequestException ex)
            {
                Log.Error(ex.ToString());
                ShowError("LoginFailed");
            }
            catch (HttpRequestException ex)
            {
                Log.Error(ex.ToString());
                ShowError("HttpConnectionError");
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                ShowError("ErrorMessage");
            }
        }

        private void ShowError(string resource)
        {
            var header = CyritorViewModel.LanguageResource["Error"] as string;
            var message = CyritorViewModel.LanguageResource[resource] as string;
            CyritorViewModel.AppMain.EvsazoMessage(header, message);
        }
    }
}
