using System.Net.Http;
using Cyritor.Interface;
using Cyritor.Models;
using System.Windows;
using Cyritor.Helpers;
using Cyritor.Views;
using Cyritor.Constants;
using Cyritor.Shared;

using Cyritor.Service.Client;
using MongoDB.Bson;
using Cyritor.Model;
using System.Net.NetworkInformation;
using Cyritor.ServiceClient.Helpers;
using Cyritor.Service.Test;

namespace Cyritor.ViewModels
{
    public class BaseViewModel
    {
        protected readonly IAppMain m_appMain;
		
		public BaseViewModel(IAppMain appMain)
        {
            m_appMain = appMain;
        }

        public static string GetCollaboratorName(CollaboratorDto dto)
        {
            return dto.DisplayName;
        }
	}
}
