/*
 * Prepares per-user and per-project cache folders under AppPath/CacheFolder. Each folder carries a
 * version file. When that file is missing or holds a different CacheVersion, the folder is deleted
 * with its contents before being recreated. OnLoginAsync must run before OnProjectChangedAsync,
 * because the project folder is placed inside the user folder.
 */
using System.IO;
using System.Threading.Tasks;
using Cyritor.Class;
using Cyritor.Shared.Services;

namespace Cyritor.Services
{
    /// <summary>
    /// Keeps a cache folder per user and project under AppPath/CacheFolder.
    /// </summary>
    public class StorageService : BaseStorageService
    {
        private readonly Setting m_setting;
        /// <summary>
        /// This field is null until OnLoginAsync runs. Calling OnProjectChangedAsync before login
        /// makes Path.Combine throw.
        /// </summary>
        private string m_userFolder;

        public StorageService(Setting setting)
        {
            m_setting = setting;
        }

        public override Task OnLoginAsync(string userId)
        {
            m_userFolder = Path.Combine(m_setting.AppPath, m_setting.CacheFolder, userId);
            PrepareFolder(m_userFolder);
            return Task.CompletedTask;
        }

        public override Task OnProjectChangedAsync(string projectId)
        {
            // Because project folders sit inside the user folder, a version mismatch on the user
            // folder deletes every project cache below it.
            PrepareFolder(Path.Combine(m_userFolder, projectId));
            return Task.CompletedTask;
        }

        // A folder left by another cache version is cleared.
        private void PrepareFolder(string folder)
        {
            var versionFile = Path.Combine(folder, m_setting.CacheVersionFileName);
            // There are three cases. A missing folder is simply created. An existing folder
            // without a version file, or with different text in it, is deleted recursively. A
            // matching folder is kept as it is.
            if (Directory.Exists(folder) && (!File.Exists(versionFile) || File.ReadAllText(versionFile) != m_setting.CacheVersion))
            {
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(folder);
            // The version file is written on every call, so the next check finds a match.
            File.WriteAllText(versionFile, m_setting.CacheVersion);
        }
    }
}
