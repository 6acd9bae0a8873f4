/*
 * Runs the client's services against a locally started server over HTTP. Each test builds a fresh
 * set through ServiceFactory with its own temporary app folder, logs in as demo, usually opens the
 * single project, then calls the API, controllers and sync events and checks what comes back. All
 * tests share the one server process from ServerFixture, so data a test creates stays for later
 * tests, and the issue test isolates its own data with a random tag. Events raised asynchronously
 * are awaited through TaskCompletionSource with a time limit. Failure paths cover wrong
 * credentials, a logged-out session and an unreachable address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Cyritor.Class;
using Cyritor.Controller;
using Cyritor.Events;
using Cyritor.Helper;
using Cyritor.Models;
using Cyritor.Services;
using Cyritor.Shared;
using Cyritor.Shared.Classes;
using Cyritor.Shared.Descriptors;
using Cyritor.Shared.DocumentVersion;
using Cyritor.Shared.Filters;
using Cyritor.Shared.Folder;
using Cyritor.Shared.PersistDto;
using Xunit;

namespace Cyritor.Tests
{
    /// <summary>
    /// The client's services as the program wires them (ServiceFactory from a Setting), against
    /// the server stand-in.
    /// </summary>
    public class ServiceTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Upper bound used by Within when waiting for a sync event.
        /// </summary>
        private static readonly TimeSpan s_wait = TimeSpan.FromSeconds(20);
        private readonly ServerFixture m_server;

        /// <summary>
        /// xUnit builds a new instance for every test, so re-pointing the environment here undoes
        /// the redirect made by AnUnreachableServerGivesHttpErrors before the next test runs.
        /// </summary>
        public ServiceTests(ServerFixture server)
        {
            m_server = server;
            ServerFixture.PointAt(server.BaseUrl);
        }

        private static (ApiService api, AuthService auth, StorageService storage, SyncService sync) Create()
        {
            // A unique app folder per call keeps one test's cache files out of another's.
            var appPath = Path.Combine(Path.GetTempPath(), "cyritor-tests", Guid.NewGuid().ToString("N"));
            return ServiceFactory.Create(new Setting(appPath, Language.English));
        }

        private static async Task<(ApiService api, StorageService storage, SyncService sync)> LoginAsync()
        {
            // Login comes first; InitUserAsync then loads the current user, whose id the callers
            // need.
            var (api, auth, storage, sync) = Create();
            await auth.LoginAsync("demo", "demo");
            await sync.InitUserAsync();
            return (api, storage, sync);
        }

        // Opens the project as ProjectListViewModel.SelectProject does, behind the trial check.
        private static async Task<(ApiService api, SyncService sync, ProjectDto project)> OpenProjectAsync()
        {
            // Storage is told about the user before the project, since a project's cache folder
            // sits below the user folder, as CacheFoldersOfAnotherCacheVersionAreCleared builds
            // it.
            var (api, storage, sync) = await LoginAsync();
            await storage.OnLoginAsync(sync.CurrentUser.Id);
            var project = (await api.GetDataByEndpointAsync<ProjectDto>("project")).Single();
            // The demo project reports an expired trial, and the steps below still open it.
            Assert.True(project.TrialExpired);
            await api.LoginProjectAsync(project.Id);
            await storage.OnProjectChangedAsync(project.Id);
            await sync.SetCurrentProjectAsync(project);
            // The collaborator is fetched only after project login, the storage switch and the
            // sync switch.
            sync.CurrentCollaborator = await api.GetCurrentCollaboratorAsync();
            return (api, sync, project);
        }

        /// <summary>
        /// If the delay finishes first, WhenAny returns it and Assert.Same fails the test;
        /// otherwise awaiting the task gives its result or rethrows its exception. The task is not
        /// cancelled on time-out.
        /// </summary>
        private static async Task<T> Within<T>(Task<T> task)
        {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(s_wait)));
            return await task;
        }

        [Fact]
        public async Task LoginLoadsTheCurrentUserAndRaisesCurrentUserUpdated()
        {
            var (_, auth, _, sync) = Create();
            var raised = false;
            // The handler is attached before login so the event cannot be missed.
            sync.CurrentUserUpdated += (s, e) => raised = true;

            await auth.LoginAsync("demo", "demo");
            await sync.InitUserAsync();

            Assert.True(raised);
            Assert.Equal("64b0000000000000000000a1", sync.CurrentUser.Id);
        }

        [Fact]
        public async Task WrongPasswordAndMissingLoginAreRefusedAsUnauthorized()
        {
            var (api, auth, _, sync) = Create();
            var login = await Assert.ThrowsAsync<ApiRequestException>(() => auth.LoginAsync("demo", "wrong"));
            var list = await Assert.ThrowsAsync<ApiRequestException>(() => api.GetDataByEndpointAsync<ProjectDto>("project"));
            // Unlike the API calls, UploadDocumentAsync does not throw; it reports the refusal as
            // NetError.ApiError in its result tuple.
            var (error, _) = await sync.Controller.UploadDocumentAsync(Path.GetTempFileName(), "p", "f");

            Assert.Equal(HttpStatusCode.Unauthorized, login.StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, list.StatusCode);
            Assert.Equal(NetError.ApiError, error);
        }

        [Fact]
        public async Task CacheFoldersOfAnotherCacheVersionAreCleared()
        {
            var setting = new Setting(Path.Combine(Path.GetTempPath(), "cyritor-tests", Guid.NewGuid().ToString("N")), Language.English);
            var storage = ServiceFactory.Create(setting).storage;
            var projectFolder = Path.Combine(setting.AppPath, setting.CacheFolder, "user", "project");
            Directory.CreateDirectory(projectFolder);
            // Worked case: the user folder (projectFolder/..) already holds the current version
            // while the project folder holds 1.0, so only the project level is out of date.
            File.WriteAllText(Path.Combine(projectFolder, "..", setting.CacheVersionFileName), setting.CacheVersion);
            File.WriteAllText(Path.Combine(projectFolder, setting.CacheVersionFileName), "1.0");
            File.WriteAllText(Path.Combine(projectFolder, "old.ifc"), "");

            // User then project, the same order OpenProjectAsync uses. Switching to the project
            // clears its old files and writes the current version, 2.0.
            await storage.OnLoginAsync("user");
            await storage.OnProjectChangedAsync("project");

            Assert.False(File.Exists(Path.Combine(projectFolder, "old.ifc")));
            Assert.Equal("2.0", File.ReadAllText(Path.Combine(projectFolder, setting.CacheVersionFileName)));
        }

        [Fact]
        public async Task ProjectsAreListedAndLoggedOutAfterLogout()
        {
            var (api, auth, _, sync) = Create();
            await auth.LoginAsync("demo", "demo");

            var projects = await api.GetDataByEndpointAsync<ProjectDto>("project");
            // Logout ends the session, so the same request made afterwards is refused with 401.
            await auth.LogoutAsync();

            Assert.Equal("Demo Project", projects.Single().Name);
            var ex = await Assert.ThrowsAsync<ApiRequestException>(() => api.GetDataByEndpointAsync<ProjectDto>("project"));
            Assert.Equal(HttpStatusCode.Unauthorized, ex.StatusCode);
        }

        [Fact]
        public async Task ProjectLoginGivesCollaboratorAndPermissions()
        {
            var (api, sync, project) = await OpenProjectAsync();
            var role = await api.GetDtoByEndpointAsync<CollaboratorRoleDefinitionDto>("collaborator-permissions");

            Assert.Equal("Demo User", sync.CurrentCollaborator.DisplayName);
            Assert.Contains(RoleAction.ReadDocument, role.AllowedActions);
        }

        [Fact]
        public async Task LabelsAreListedByType()
        {
            var (_, sync, project) = await OpenProjectAsync();

            var disciplines = await sync.Controller.GetLabelDtoByProjectIdAsync(LabelType.Discipline, project.Id);
            var floors = await sync.Controller.GetLabelDtoByProjectIdAsync(LabelType.Floor, project.Id);

            Assert.Equal(new[] { "Architecture", "Structure" }, disciplines.Select(l => l.Name));
            Assert.Equal(new[] { "Ground Floor" }, floors.Select(l => l.Name));
        }

        [Fact]
        public async Task ModelRevisionsAreListedAndTheirFilesDownloaded()
        {
            var (_, sync, _) = await OpenProjectAsync();

            var models = (await sync.Controller.ApiService.GetListAsync<RevisionDto>("model")).Select(r => r.ChangedFile).ToList();
            // GetModelPathAsync takes a revision's file id and URL and returns a local path, whose
            // text is read below.
            var path = await sync.Controller.GetModelPathAsync(models[0].FileId, models[0].FileUrl);

            Assert.Equal(2, models.Count);
            // The first argument is upper case while the others are lower case, so this holds only
            // if IsSameKind ignores case.
            Assert.True(models[0].IsSameKind("64B0000000000000000000E1", "64b0000000000000000000e3", "64b0000000000000000000e4"));
            Assert.Contains("IFCWALL", File.ReadAllText(path));
        }

        [Fact]
        public async Task FoldersComeWithChildrenAndTheirDocumentVersions()
        {
            var (_, sync, _) = await OpenProjectAsync();

            // includeDescendants nests child folders in the result, and the filter keeps only
            // top-level folders, of which there is one.
            var folders = await sync.Controller.GetDtoByEndpointAsync<IReadOnlyList<FolderDto>>("folder?includeDescendants=true&$filter=isTopLevel eq true");
            var child = folders.Single().ChildFolders.Single();
            var versions = await sync.Controller.GetDtoByEndpointAsync<IEnumerable<DocumentVersionDto>>($"documentVersion?filter=folderId eq '{child.Id}'");

            Assert.Equal("Shared", folders.Single().Name);
            Assert.Equal(new[] { "Architecture.ifc", "Structure.ifc" }, versions.Select(v => v.Name));
        }

        [Fact]
        public async Task UploadPredictsAndStoresVersionsThenImportMakesAModel()
        {
            var (_, sync, project) = await OpenProjectAsync();
            const string folderId = "64b0000000000000000000f2";
            var file = Path.Combine(Path.GetTempPath(), $"Upload-{Guid.NewGuid():N}.ifc");
            File.WriteAllText(file, "#1=IFCWALL('0K7w7JN4X1fQ$sVd9k2Bvc',#2,'Wall',$);");
            var names = new List<string> { Path.GetFileName(file) };
            // Handlers are attached before the upload and use TrySetResult, so the first event
            // fills the source and later ones are ignored instead of throwing.
            var versionUpdated = new TaskCompletionSource<UpdateDocumentVersionEventArgs>();
            var modelUpdated = new TaskCompletionSource<UpdateModelEventArgs>();
            sync.DocumentVersionUpdated += (s, e) => versionUpdated.TrySetResult(e);
            sync.ModelUpdated += (s, e) => modelUpdated.TrySetResult(e);

            // The precheck runs before and after the upload. With no stored version it predicts 1,
            // and once the upload has stored one it predicts 2.
            var before = await sync.Controller.PostByEndpointAsync<DocumentUploadPrecheckResultDto, List<string>>($"document/check?folderId={folderId}", names);
            var (error, versions) = await sync.Controller.UploadDocumentAsync(file, project.Id, folderId);
            var after = await sync.Controller.PostByEndpointAsync<DocumentUploadPrecheckResultDto, List<string>>($"document/check?folderId={folderId}", names);
            // The id in the first DocumentVersionUpdated event must match the version the upload
            // returned.
            Assert.Equal(versions.Single().Id, (await Within(versionUpdated.Task)).DocumentVersion.Single().Id);

            // Importing the uploaded version with a discipline, building and floor makes a model,
            // which ModelUpdated reports as version 1 of that kind.
            await sync.Controller.PatchByEndpoint<DocumentVersionDto, PersistDocumentVersionDto>("documentVersion/import",
                new PersistDocumentVersionDto { Id = versions[0].Id, Discipline = "d", Building = "b", Floor = "f" });

            Assert.Equal(NetError.Ok, error);
            Assert.Equal(1, before.PrecheckResults.Single().PredictedVersion);
            Assert.Equal(2, after.PrecheckResults.Single().PredictedVersion);
            var model = (await Within(modelUpdated.Task)).Models.Single();
            Assert.True(model.IsSameKind("d", "b", "f"));
            Assert.Equal(1, model.VersionNumber);
        }

        [Fact]
        public async Task IssuesAreCreatedUpdatedFilteredAndGetViewpoints()
        {
            var (_, sync, _) = await OpenProjectAsync();
            var controller = sync.IssueController;
            // Maps each hex digit of a new Guid to 'g' plus its character code mod 16; for
            // example, '0' (48) gives 'g' and 'a' (97) gives 'h', so all 32 letters fall between g
            // and p. Having no digits keeps the keyword from adding an issueNumber clause, and its
            // randomness keeps issues left on the shared server by other tests out of the results.
            var tag = new string(Guid.NewGuid().ToString("N").Select(c => (char)('g' + c % 16)).ToArray());

            var open = await controller.CreateIssueAsync(new Issue { Title = $"Door {tag}", IssueStatus = "open", Tags = { "fire" } });
            var closed = await controller.CreateIssueAsync(new Issue { Title = $"Window {tag}", IssueStatus = "open", Tags = { "noise" } });
            // Closing the second issue leaves only the first one matching the status filter used
            // below.
            closed.IssueStatus = "closed";
            await controller.UpdateIssueAsync(closed);
            var viewpoint = await controller.CreateViewpointAsync(new Viewpoint { CameraType = CameraType.Orthogonal }, open.IssueId, open.ProjectId);

            var filter = new IssueFilterSettingsDto { StatusIds = new List<string> { "open" } };
            // The upper-cased keyword still finds the issue, because the query lowers the title,
            // the description and the keyword.
            var found = await controller.GetIssuesAsync(ODataHelper.GetEndpointForIssue(filter, tag.ToUpper(), 10, 0));
            var byNumber = await controller.GetIssuesAsync(ODataHelper.GetEndpointForIssue(null, open.IssueNumber.ToString()));
            // A tag filter matches when any of the given tags is present, and no status filter
            // applies here, so both the open and the closed issue are found.
            var byTags = await controller.GetIssuesAsync(ODataHelper.GetEndpointForIssue(new IssueFilterSettingsDto { TagIds = new List<string> { "fire", "noise" } }, tag));

            Assert.Equal(open.IssueId, found.Single().IssueId);
            Assert.Equal(CameraType.Orthogonal, found.Single().Viewpoints.Single().CameraType);
            Assert.Equal(open.IssueId, byNumber.Single().IssueId);
            Assert.Equal(2, byTags.Count);
            // The creator recorded on the issue is the collaborator fetched in OpenProjectAsync.
            Assert.Equal(sync.CurrentCollaborator.Id, open.CreateAuthorId);
        }

        [Fact]
        public async Task AnUnreachableServerGivesHttpErrors()
        {
            // The port is released before use, leaving the client pointed at an address where no
            // server was started.
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            ServerFixture.PointAt($"http://127.0.0.1:{closedPort}/");
            var (api, _, _, sync) = Create();
            var file = Path.GetTempFileName();

            // A connection failure surfaces as HttpRequestException rather than the
            // ApiRequestException of a refused request, and the upload reports NetError.HttpError
            // with an empty version list.
            await Assert.ThrowsAsync<HttpRequestException>(() => api.GetDataByEndpointAsync<ProjectDto>("project"));
            var (error, versions) = await sync.Controller.UploadDocumentAsync(file, "p", "f");

            Assert.Equal(NetError.HttpError, error);
            Assert.Empty(versions);
        }
    }
}
