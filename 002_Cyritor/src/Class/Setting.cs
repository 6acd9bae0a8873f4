/*
 * Provides the client settings: service URLs come from environment variables with built-in
 * fallbacks, and the web client and cache properties are filled at construction from their
 * DefaultValue attributes through reflection. The constructor stores the app path and language,
 * then calls SetDefaultData. GetVersionInfo and GetUpdatedVersionUrl both compare ApiUrl against
 * the same two fixed API URLs to pick a stage. The assembly version supplies the version number.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using Cyritor.Models;
using Cyritor.Shared.Interfaces;

namespace Cyritor.Class
{
    public class Setting : IClientSetting, IClientConfiguration
    {
        private string m_appPath;

        #region IClientSetting

        /// <summary>
        /// The environment variable is read on every access. Changing it at runtime therefore
        /// changes the stage that the version methods below pick.
        /// </summary>
        public string ApiUrl => Environment.GetEnvironmentVariable("CYRITOR_API_URL") ?? "https://api.cyritor.example/api/";

        [DefaultValue("https://internal-web.cyritor.example")]
        public string WebclientUrl {  get; set; }

        public string SyncUrl => Environment.GetEnvironmentVariable("CYRITOR_SYNC_URL") ?? "https://sync.cyritor.example/";

        [DefaultValue("cache\\")]
        public string CacheFolder { get; set; }

        [DefaultValue("2.0")]
        public string CacheVersion { get; set; }

        [DefaultValue("cache_version")]
        public string CacheVersionFileName { get; set; }

        #endregion IClientSetting

        public string AppPath => m_appPath;

        public Language Language { get; private set; }

        public Setting(string appPath, Language language)
        {
            m_appPath = appPath;
            Language = language;
            // Must run after the fields are set. It overwrites every attributed property, so
            // values assigned before this call would be lost.
            SetDefaultData();
        }

        public string GetVersionInfo()
        {
            string stage = string.Empty;
            // Equals is an exact, case-sensitive comparison, so a URL with different casing or
            // without the trailing slash gets no stage prefix.
            if (ApiUrl.Equals("https://internal-api.cyritor.example/api/"))
            {
                stage = "Internal - ";
            }
            else if (ApiUrl.Equals("https://prerelease-api.cyritor.example/api/"))
            {
                stage = "Prerelease - ";
            }
            return stage + GetCurrentVersion().ToString(3);
        }

        public string GetUpdatedVersionUrl()
        {
            // This stays "release" whenever ApiUrl matches neither stage URL, including any custom
            // environment value.
            string stage = "release";
            if (ApiUrl.Equals("https://internal-api.cyritor.example/api/"))
            {
                stage = "internal";
            }
            else if (ApiUrl.Equals("https://prerelease-api.cyritor.example/api/"))
            {
                stage = "prerelease";
            }
            return "https://update.cyritor.example/navisworks/" + stage + "/currentversion";
        }

        public Version GetCurrentVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void SetDefaultData()
        {
            foreach (PropertyInfo property in GetType().GetProperties())
            {
                // The second argument (true) also searches inherited attributes. Only WebclientUrl
                // and the three cache properties carry DefaultValue, so only they get a value.
                var defaultValue = property.GetCustomAttributes(typeof(DefaultValueAttribute), true).FirstOrDefault() as DefaultValueAttribute;
                if (defaultValue != null)
                {
                    // The attribute value is assigned as-is, so its type has to match the property
                    // type; all four here are strings.
                    property.SetValue(this, defaultValue.Value);
                }
            }
        }
    }
}
