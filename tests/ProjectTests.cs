/*
 * Runs the project jobs end to end against the shared middleware. OA commands go through one
 * OAClient, and Oa reduces each reply to a single code. The project service and the state
 * operation manager are used to check the file path, the dirty flag, whether the backend is
 * joined, and the machine state. xUnit builds a new instance for each test, so every test gets a
 * fresh temp .vcp path, and Dispose runs after each test to close any open project, dispose the
 * client and delete that file. Templates and the memory card directory are looked up under the
 * backend folder beside the test assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Xunit;

namespace Siemens.VirtualPlatform.Middleware.Tests
{
    /// <summary>
    /// The backend catalogue and the project jobs: create, open, save and close a .vcp, and the
    /// project service of the front end. Every test leaves no project open.
    /// </summary>
    [Collection("Middleware")]
    public sealed class ProjectTests : IDisposable
    {
        /// <summary>
        /// What Oa returns when a command succeeds without a detail code.
        /// </summary>
        private const string Success = "VC_CMD_RET_SUCCESS";
        /// <summary>
        /// Folder named backend beside the test assembly. The tests expect the template
        /// Standard.vcp under templates and the memory card directory under card.
        /// </summary>
        private static readonly string Backend = Path.Combine(Path.GetDirectoryName(typeof(ProjectTests).Assembly.Location), "backend");
        private readonly MiddlewareFixture _mw;
        private readonly IVMxProjectServiceV1 _projects;
        private readonly IVMxStateOperationManagerV1 _operations;
        /// <summary>
        /// One OA client per test instance, disposed in Dispose.
        /// </summary>
        private readonly OAClient _oa = new OAClient();
        /// <summary>
        /// A GUID in the name gives each test its own file, so a file left behind by another test
        /// cannot collide. Most tests create or copy into this path, and Dispose deletes it.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), "mw-project-" + Guid.NewGuid().ToString("N") + ".vcp");

        public ProjectTests(MiddlewareFixture mw)
        {
            _mw = mw;
            // Both contracts call back into the client, so each is opened with a Callback whose
            // methods do nothing.
            _projects = mw.Open<IVMxProjectServiceV1>(new Callback());
            _operations = mw.Open<IVMxStateOperationManagerV1>(new Callback());
        }

        /// <summary>
        /// Read straight from the fixture's provider, so assertions see the session state
        /// controller's current value.
        /// </summary>
        private MWMachineStateEnum State => _mw.Provider.SessionStateController.MachineState;

        /// <summary>The reply's detail code, else its result.</summary>
        private string Oa(string command, string path = null, string version = null)
        {
            // The path and version become VC_OA_CMD_PARAM_VCP_PATH and
            // VC_OA_CMD_PARAM_CNCSW_VERSION. A null argument drops its parameter entirely, which
            // is how tests send a command with a parameter missing.
            XElement reply = MiddlewareFixture.Oa(_oa, command, new[]
            {
                path == null ? null : new[] { "VC_OA_CMD_PARAM_VCP_PATH", "string", path },
                version == null ? null : new[] { "VC_OA_CMD_PARAM_CNCSW_VERSION", "string", version },
            }.Where(p => p != null).ToArray());
            return OAClient.Outcome(reply);
        }

        /// <summary>
        /// Copies the backend's Standard.vcp to this test's path. File.Copy throws if the path
        /// already exists, so a test that wrote _path first must delete it before calling this.
        /// </summary>
        private string CopyOfTemplate()
        {
            File.Copy(Path.Combine(Backend, "templates", "Standard.vcp"), _path);
            return _path;
        }

        [Fact]
        public void J3_BackendCatalogueListsTheRegisteredBackend()
        {
            IVMxBackendServiceV1 backends = _mw.Open<IVMxBackendServiceV1>();
            // Single requires exactly one installed backend. Its display version 6.20 is then used
            // to look it up by text, while 9.9 is a version that no backend has, so that lookup
            // fails.
            IVMxBackendIdentityV1 backend = backends.GetInstalledBackendCollection().Value.Single();
            Assert.Equal("840D sl", backend.Family);
            Assert.True(backends.HasInstalledBackend(backend.Version));
            Assert.Equal("6.20", backends.GetBackendDisplayVersion(backend).Value);
            Assert.Equal(new[] { "6.20" }, backends.GetDisplayVersionsOfAllInstalledBackends().Value);
            Assert.Equal(backend.Version.ToVersionString, backends.GetInstalledBackendVersion("6.20").Value.Version.ToVersionString);
            Assert.False(backends.GetInstalledBackendVersion("9.9").Succeeded);
            // The same templates folder that CopyOfTemplate reads from.
            Assert.Equal(Path.Combine(Backend, "templates"), backends.GetBackendTemplatePath("6.20").Value);
        }

        [Fact]
        public void J4_OpenJoinsTheBackendAndLoadsTheWorkData()
        {
            // Opened before the command so that the memory data init event raised while opening is
            // caught.
            using (EventRecorder events = new EventRecorder(_mw))
            {
                Assert.Equal(Success, Oa("VC_OA_OPENPROJECT", CopyOfTemplate()));
                Assert.NotNull(events.Wait(VMxEventTypeEnum.SEND_TRIGGER_INIT_MACHINE_MEM_DATA_EVENT));
            }
            // After the open, the path is the copy, the backend is joined, the state is
            // E_SESSION_OPENED, and the fresh project is not dirty.
            Assert.Equal(_path, _projects.GetProjectFilePath());
            Assert.True(_mw.Open<IVMxBackendServiceV1>().HasJoinedBackend());
            Assert.Equal(MWMachineStateEnum.E_SESSION_OPENED, State);
            Assert.False(_projects.IsProjectDirty());
        }

        [Fact]
        public void J5_CreateAndPrepareNewFileStampTheBackendVersions()
        {
            // CREATEPROJECT needs both a path and a CNCSW version; 6.20 is the installed one.
            Assert.Equal(Success, Oa("VC_OA_CREATEPROJECT", _path, "6.20"));
            Assert.Equal(_path, _projects.GetProjectFilePath());
            // The same path with a second .vcp appended, so it still ends in .vcp and lies beside
            // the first file.
            string other = _path + ".vcp";
            try
            {
                // PrepareNewFile switches the project's file path to other. Afterwards both the
                // created file and the new one must carry the family and the 6.20 stamp.
                Assert.True(_operations.RequestAndWaitForOperation(VMxStateOperationEnum.PrepareNewFile, other).Succeeded);
                Assert.Equal(other, _projects.GetProjectFilePath());
                foreach (string file in new[] { _path, other })
                {
                    IVMxBackendIdentityV1 stamped = _projects.GetVcpVersion(file).Value;
                    Assert.Equal("840D sl", stamped.Family);
                    Assert.Equal("6.20", stamped.Version.ToVersionString);
                    Assert.Equal("6.20", _projects.GetVcpDisplayVersion(file).Value);
                }
            }
            finally
            {
                // Runs in finally because other is not the _path that Dispose deletes. The close
                // comes first so the project no longer has the file open when it is deleted.
                Oa("VC_OA_CLOSEPROJECT");
                File.Delete(other);
            }
        }

        [Fact]
        public void J6_SaveWritesTheComponentsDataAndMarksTheProjectClean()
        {
            Assert.Equal(Success, Oa("VC_OA_CREATEPROJECT", _path, "6.20"));
            // Marked dirty by hand so the save has something to clear.
            _projects.MarkProjectAsDirty();
            Assert.True(_projects.IsProjectDirty());
            using (EventRecorder events = new EventRecorder(_mw))
            {
                // The save must announce E_SAVE_SESSION and then E_SESSION_OPENED as two
                // VMxStateChanged events. Each Wait takes the next one in order.
                Assert.Equal(Success, Oa("VC_OA_SAVEPROJECT"));
                Assert.Equal((uint)VMxStateChangeEnum.E_SAVE_SESSION, events.Wait(VMxEventTypeEnum.VMxStateChanged).LParam);
                // A good save must not be announced as a failed one.
                Assert.Equal((uint)VMxStateChangeEnum.E_SESSION_OPENED, events.Wait(VMxEventTypeEnum.VMxStateChanged).LParam);
            }
            Assert.False(_projects.IsProjectDirty());
            // No file with the _~ suffix may remain after a successful save.
            Assert.False(File.Exists(_path + "_~"));
            Assert.Equal(Success, Oa("VC_OA_CLOSEPROJECT"));
            // The file is reopened as a compound file only after the close. A simNCK storage under
            // the root shows that component data was written.
            VCCompoundFileHelper saved = new VCCompoundFileHelper();
            Assert.True(saved.OpenCompoundFile(_path, true));
            Assert.True(saved.OpenRootStorage().Value.GetStorage("simNCK").Succeeded);
            saved.Close();
        }

        [Fact]
        public void J7_CloseReleasesTheProjectAndTheBackend()
        {
            // Create then close: the close must clear the project file, leave the backend and
            // return the state to E_SESSION_CLOSED.
            Assert.Equal(Success, Oa("VC_OA_CREATEPROJECT", _path, "6.20"));
            Assert.Equal(Success, Oa("VC_OA_CLOSEPROJECT"));
            Assert.False(_projects.HasProjectFile());
            Assert.False(_mw.Open<IVMxBackendServiceV1>().HasJoinedBackend());
            Assert.Equal(MWMachineStateEnum.E_SESSION_CLOSED, State);
        }

        [Fact]
        public void J16_AMissingBackendIsReportedWithItsVersionOncePerTicket()
        {
            // The copied template is restamped as 9.9, a version no backend has, so opening it
            // fails with E_MISSING_BACKEND.
            string path = CopyOfTemplate();
            Assert.True(_projects.SetVcpVersion(path, new VMxBackendIdentity("840D sl", new VMxVersion { Major = 9, Minor = 9 })));
            Assert.True(_projects.SetVcpDisplayVersion(path, "9.9"));
            IVMxErrorInfoV1 error = _operations.RequestAndWaitForOperation(VMxStateOperationEnum.Open, path).Value;
            Assert.Equal(VMxErrorCodes.E_MISSING_BACKEND, error.ErrorCode);
            IVMxErrorServiceV1 errors = _mw.Open<IVMxErrorServiceV1>();
            // The error's data id yields the missing version text once; a second read of the same
            // id fails.
            Assert.Equal("9.9", errors.GetErrorData(error.ErrorDataId).Value);
            Assert.False(errors.GetErrorData(error.ErrorDataId).Succeeded);
            // With no blocking process known, the resource's unknown program text is returned.
            Assert.Equal(VMxResourceDictionary.UnknownProgramText, errors.GetBlockingProcesses());
        }

        [Fact]
        public void J22_ProjectServiceListsTemplatesAndKeepsIOSimulationData()
        {
            // The 6.20 backend has exactly one template, and an unknown version fails instead of
            // returning an empty list.
            IVMxVCPInfoV1 template = _projects.GetAllTemplatesOfBackend("6.20").Value.Single();
            Assert.Equal("Standard.vcp", template.FileName);
            Assert.Equal("840D sl", template.Family);
            Assert.False(_projects.GetAllTemplatesOfBackend("9.9").Succeeded);

            string path = CopyOfTemplate();
            // Data is stored in the .vcp under the given name and type and read back unchanged; a
            // different name finds nothing and fails.
            Assert.True(_projects.WriteIOSimulationData(path, "IOSimulationData", "Xml", "<io a='1'/>"));
            Assert.Equal("<io a='1'/>", _projects.ReadIOSimulationData(path, "IOSimulationData", "Xml").Value);
            Assert.Equal("6.20", _projects.GetDisplayVersion(_projects.GetVcpVersion(path).Value.Version).Value);
            Assert.False(_projects.ReadIOSimulationData(path, "Other", "Xml").Succeeded);
        }

        [Fact]
        public void J25_TheNcuReportsItsMemoryCardAndWhetherItHoldsThe3DModel()
        {
            IVMxBackendServiceV1 backends = _mw.Open<IVMxBackendServiceV1>();
            // Before any project is open, the memory card directory is not known.
            Assert.False(backends.GetMemoryCardDirectory().Succeeded);
            Assert.Equal(Success, Oa("VC_OA_OPENPROJECT", CopyOfTemplate()));
            string card = Path.Combine(Backend, "card");
            Assert.Equal(card, backends.GetMemoryCardDirectory().Value);
            Assert.False(backends.HasMemoryCard3DModell());
            // Creating the model folder under card with oa3d_machine_model.xml inside turns
            // HasMemoryCard3DModell to true. The whole oem folder is removed in finally, so the
            // backend folder is left as it was found.
            string model = Path.Combine(card, "oem", "sinumerik", "3d", "model");
            Directory.CreateDirectory(model);
            try
            {
                File.WriteAllText(Path.Combine(model, "oa3d_machine_model.xml"), "<model />");
                Assert.True(backends.HasMemoryCard3DModell());
            }
            finally
            {
                Directory.Delete(Path.Combine(card, "oem"), true);
            }
        }

        [Fact]
        public void Open_RefusesAMissingOrInvalidFileAndASecondProject()
        {
            // _path holds text that is not a compound file. This separates FILE_INVALID from
            // FILE_NOT_FOUND (a path that does not exist) and from PARAMETER_INVALID (no path
            // given).
            File.WriteAllText(_path, "no compound file");
            Assert.Equal("VC_CMD_RETDETAILS_FILE_NOT_FOUND", Oa("VC_OA_OPENPROJECT", _path + ".none"));
            Assert.Equal("VC_CMD_RETDETAILS_FILE_INVALID", Oa("VC_OA_OPENPROJECT", _path));
            Assert.Equal("VC_CMD_RETDETAILS_PARAMETER_INVALID", Oa("VC_OA_OPENPROJECT"));
            // The operation manager reports the same file as E_PROJECT_INVALID, and the state
            // stays closed.
            IVCResult<IVMxErrorInfoV1> open = _operations.RequestAndWaitForOperation(VMxStateOperationEnum.Open, _path);
            Assert.Equal(VMxErrorCodes.E_PROJECT_INVALID, open.Value.ErrorCode);
            Assert.Equal(MWMachineStateEnum.E_SESSION_CLOSED, State);

            File.Delete(_path);
            // A file that another holder keeps to itself cannot be locked: not opened.
            using (new FileStream(CopyOfTemplate(), FileMode.Open, FileAccess.Read, FileShare.None))
            {
                // The template copy exists, but the stream holds it with FileShare.None, so the
                // service answers false and sets no project file.
                Assert.False(_projects.OpenProject(_path));
                Assert.False(_projects.HasProjectFile());
            }
            // Once the stream is disposed, the same file opens.
            Assert.Equal(Success, Oa("VC_OA_OPENPROJECT", _path));
            // A second open, or a create, while one project is open is refused with PROJECT_OPEN;
            // Dispose closes the open project.
            Assert.Equal("VC_CMD_RETDETAILS_PROJECT_OPEN", Oa("VC_OA_OPENPROJECT", _path));
            Assert.Equal("VC_CMD_RETDETAILS_PROJECT_OPEN", Oa("VC_OA_CREATEPROJECT", _path + ".vcp", "6.20"));
        }

        [Fact]
        public void Create_RefusesUnknownSoftwareExistingFilesAndOtherNames()
        {
            // An unknown software version is refused before any file is written.
            Assert.Equal("VC_CMD_RETDETAILS_CNCSW_UNAVAILABLE", Oa("VC_OA_CREATEPROJECT", _path, "9.9"));
            Assert.False(File.Exists(_path));
            // A name not ending in .vcp and a missing version are both parameter errors.
            Assert.Equal("VC_CMD_RETDETAILS_PARAMETER_INVALID", Oa("VC_OA_CREATEPROJECT", _path + ".txt", "6.20"));
            Assert.Equal("VC_CMD_RETDETAILS_PARAMETER_INVALID", Oa("VC_OA_CREATEPROJECT", _path));
            // Creating over a file that already exists fails with FILE_CREATION_FAILED and leaves
            // no project open.
            Assert.Equal("VC_CMD_RETDETAILS_FILE_CREATION_FAILED", Oa("VC_OA_CREATEPROJECT", CopyOfTemplate(), "6.20"));
            Assert.False(_projects.HasProjectFile());
        }

        [Fact]
        public void SaveAndClose_NeedAnOpenProjectAndLeaveTheStateUsable()
        {
            // With nothing open, both commands answer NO_PROJECT_OPEN.
            Assert.Equal("VC_CMD_RETDETAILS_NO_PROJECT_OPEN", Oa("VC_OA_SAVEPROJECT"));
            Assert.Equal("VC_CMD_RETDETAILS_NO_PROJECT_OPEN", Oa("VC_OA_CLOSEPROJECT"));
            // Closing with nothing open must not leave the state at "closing".
            Assert.True(_operations.RequestAndWaitForOperation(VMxStateOperationEnum.Close).Succeeded);
            Assert.Equal(MWMachineStateEnum.E_SESSION_CLOSED, State);
            // A following open must still succeed, which shows the refused commands left the state
            // usable.
            Assert.Equal(Success, Oa("VC_OA_OPENPROJECT", CopyOfTemplate()));
        }

        public void Dispose()
        {
            // Closes only when a project is open, so cleanup sends no command that would be
            // refused. File.Delete does nothing if the file is already gone.
            if (_projects.HasProjectFile())
            {
                Oa("VC_OA_CLOSEPROJECT");
            }
            _oa.Dispose();
            File.Delete(_path);
        }

        // Callbacks run on WCF's threads: the test's own context is busy waiting for the call.
        [System.ServiceModel.CallbackBehavior(UseSynchronizationContext = false)]
        private sealed class Callback : IVMxProjectServiceCallbackV1, IVMxStateOperationManagerCallbackV1
        {
            /// <summary>
            /// Both callback methods are empty: the tests observe state through the services, not
            /// through these notifications.
            /// </summary>
            public void UpdateCanExecuteEventHandler()
            {
            }

            public void RequestStopApplication()
            {
            }
        }
    }
}
