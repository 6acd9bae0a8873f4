/*
 * Base class for view models that holds an optional IAppMain for derived classes and raises
 * PropertyChanged so that bound WPF views refresh when a derived class reports a changed property.
 */
using System.ComponentModel;
using System.Net.Http;
using Cyritor.Interface;
using Cyritor.Models;
using System.Windows;
using Cyritor.Views;
using Cyritor.Shared;

using MongoDB.Bson;
using System.Net.NetworkInformation;

namespace Cyritor.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Null when the parameterless constructor is used, so derived classes cannot assume it is
        /// set.
        /// </summary>
        protected readonly IAppMain m_appMain;

        public event PropertyChangedEventHandler PropertyChanged;

        public BaseViewModel()
        {
        }
		
		public BaseViewModel(IAppMain appMain)
        {
            m_appMain = appMain;
        }

        public static string GetCollaboratorName(CollaboratorDto dto)
        {
            return dto.DisplayName;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising the event when nothing has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
	}
}
