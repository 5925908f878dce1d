using System;
using System.Linq;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualCommisioning.Utilities;
using BTrace = Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Helper Implementation for VMx backend.
    /// </summary>
    /// <remarks>
    /// For general information on interface see <see cref="IMWVCPHelper"/>
    /// </remarks>
    /// <seealso cref="IMWVCPHelper"/>
    class VMxVCPHelperImpl : IMWVCPHelper
    {
        /// <summary>
        /// Helper instance to access compound file.
        /// </summary>
        private IVCCompoundFileHelper _compoundFileHelper;


        /// <summary>
        /// Initializes a new instance of the <see cref="VMxVCPHelperImpl"/> class.
        /// </summary>
        /// <param name="compoundFileHelper">An instance to access compound files.</param>
        public VMxVCPHelperImpl(IVCCompoundFileHelper compoundFileHelper)
        {
            _compoundFileHelper = compoundFileHelper;
        }

        /// <summary>
        /// Method to get svcc sub data of the VCP
        /// e.g. IOSimulationData
        /// </summary>
        /// <param name="pathVCP">path to vcp</param>
        /// <param name="subStorage">storage of the stream e.g. "IOSimulationData"</param>
        /// <param name="dataStream">data Stream e.g. "Xml"</param>
        /// <returns><c> The result of the operation how did this method work.</c></returns>
        /// <seealso cref="IMWVCPHelper.GetSVCCSubDataFromVCP(string, string, string)"/>
        public IVCResult<string> GetSVCCSubDataFromVCP(string pathVCP, string subStorage, string dataStream)
        {
            // A default-constructed result is the failure value for every early return. Only the
            // final line builds a result with the success flag set, so callers must check
            // Succeeded before reading Value.
            IVCResult<string> result = new VCResult<string>();
            if (pathVCP == null)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "There is no vcp path given!");
                return result;
            }

            // pathVCP is only null-checked, while these two names must also be non-blank. An empty
            // or blank path is passed on to OpenCompoundFile, and its failure is traced there.
            if (string.IsNullOrWhiteSpace(subStorage) || string.IsNullOrWhiteSpace(dataStream))
            {
                VMxBTracer.Trace(BTrace.SLBTraceLevelProvider.Err(), "invalid input data.");
                return result;
            }

            if (_compoundFileHelper == null)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "CompoundFileHelper is null.");
                return result;
            }

            // The second argument is true on every read path and false on every write path in this
            // class, so true opens for reading. Once this call succeeds, every later exit must
            // call Close, or the file stays held by the helper.
            bool opened = _compoundFileHelper.OpenCompoundFile(pathVCP, true);
            if (!opened)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Couldn't open compound file.");
                return result;
            }

            ///open root storage
            var rootStorageRes = _compoundFileHelper.OpenRootStorage();
            if (!rootStorageRes.Succeeded)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Couldn't get root storage.");
                _compoundFileHelper.Close();
                return result;
            }

            ///open svcc storage
            var svccStorageRes = rootStorageRes.Value.GetStorage("SVCC");
            if (!svccStorageRes.Succeeded)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Couldn't get storage with svcc information: \"{0}\"", "SVCC");
                _compoundFileHelper.Close();
                return result;
            }

            ///open subStorage
            var subStorageRes = svccStorageRes.Value.GetStorage(subStorage);
            if (!subStorageRes.Succeeded)
            {
                // A missing substorage is traced at Info level, not Err, because a project need
                // not contain every named data block. The caller still gets a failed result, but
                // the log does not report it as an error.
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Inf(), "Couldn't get storage: \"{0}\"", subStorage);
                _compoundFileHelper.Close();
                return result;
            }

            ///get ioSimulationData in xml format
            IVCCFStorageHelper subStorageHelper = subStorageRes.Value;
            // The subStorage and dataStream arguments are used unchanged as storage and stream
            // names. The same pair given to WriteSVCCSubDataToVCP addresses the same stream under
            // "SVCC".
            string subData = GetStreamDataAsUnicodeString(dataStream, subStorageHelper);
            if (subData == null)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Couldn't get IO simulation xml data from stream: \"{0}\"", dataStream);
                _compoundFileHelper.Close();
                return result;
            }

            // Close happens before the result is built; subData is already a managed string, so it
            // does not depend on the open file.
            _compoundFileHelper.Close();

            return new VCResult<string>(subData, true);
        }

        /// <summary>
        /// Method to write svcc SubData to vcp.
        /// With this method a substorage and a dataStream within
        /// the substorage will be written.
        /// If it does not exist it will be created.
        /// </summary>
        /// <param name="pathVCP">path to the vcp file</param>
        /// <param name="subStorage">storage to access IO simulation data e.g. IOSimulationData</param>
        /// <param name="dataStream">data stream to write data to e.g. Xml</param>
        /// <param name="ioSimulationData">xml of IO simulation data to write</param>                                
        /// <returns><c>true</c>if the operation succeeds otherwise <c>false</c></returns>
        /// <seealso cref="IMWVCPHelper.WriteSVCCSubDataToVCP(string, string, string, string)"/>
        public bool WriteSVCCSubDataToVCP(string pathVCP, string subStorage, string dataStream,  string ioSimulationData)
        {
            // An empty ioSimulationData string is accepted and writes an empty stream; only null
            // is rejected. The storage and stream names must not be blank, because they become
            // element names in the file.
            if (ioSimulationData == null || string.IsNullOrWhiteSpace(subStorage) || string.IsNullOrWhiteSpace(dataStream))
            {
                VMxBTracer.Trace(BTrace.SLBTraceLevelProvider.Err(), "invalid input data.");
                return false;
            }

            if(string.IsNullOrWhiteSpace(pathVCP) == true)
            {
                VMxBTracer.Trace(BTrace.SLBTraceLevelProvider.Err(), "Path to the vcp file is empty.");
                return false;
            }

            bool retVal = false;

            if (_compoundFileHelper == null)
            {
                VMxBTracer.Trace(BTrace.SLBTraceLevelProvider.Err(), "CompoundFileHelper is null.");
                return retVal;
            }

            // false opens the file for writing. The file must already exist; only the storages and
            // the stream inside it are created on demand.
            bool opened = _compoundFileHelper.OpenCompoundFile(pathVCP, false);
            if (!opened)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Could not open compound file \"{0}\"", pathVCP);
                return retVal;
            }

            var rootStorageRes = _compoundFileHelper.OpenRootStorage();
            if (!rootStorageRes.Succeeded)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Could not open root storage of file \"{0}\"", pathVCP);
                _compoundFileHelper.Close();
                return retVal;
            }

            // SVCC and the substorage are created when missing, so the first write to a project
            // builds the whole path. Any failure after this point closes without Commit, so
            // nothing partly written reaches the file.
            var svccStorageRes = rootStorageRes.Value.OpenOrCreateStorageForWriting("SVCC");
            if (!svccStorageRes.Succeeded)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Can't access storage with svcc-specific information of file \"{0}\"", pathVCP);
                _compoundFileHelper.Close();
                return retVal;
            }
            var ioSimulationDataStorageRes = svccStorageRes.Value.OpenOrCreateStorageForWriting(subStorage);
            if (!ioSimulationDataStorageRes.Succeeded)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Can't access storage ({0}) data of file \"{1}\"", subStorage, pathVCP);
                _compoundFileHelper.Close();
                return retVal;
            }
            IVCCFStorageHelper subStorageHelper = ioSimulationDataStorageRes.Value;

            if (!WriteUnicodeStringToStream(ioSimulationData, dataStream, subStorageHelper))
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Could not write stream ({0}) data to compound file \"{1}\"", dataStream, pathVCP);
                _compoundFileHelper.Close();
                return retVal;
            }

            // Changes made through the storages stay pending until this commit; Close alone does
            // not persist them on the failure paths. The flag passed is the same false value every
            // writer in this class uses.
            if (!_compoundFileHelper.Commit(false))
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Could not commit changes to compound file \"{0}\"", pathVCP);
                _compoundFileHelper.Close();
                return retVal;
            }

            _compoundFileHelper.Close();

            return true;
        }

        /// <summary>
        /// Get the VMx backend identification information from VCP
        /// </summary>
        /// <param name="pathVCP">The path to the compound file (.VCP) to get the backend identity information from</param>
        /// <returns>An instance of <see cref="IVMxBackendIdentityV1"/>, might be <c>null</c></returns>
        public IVCResult<IVMxBackendIdentityV1> GetBackendIdentityFromVCP(string pathVCP)
        {
            IVCResult<IVMxBackendIdentityV1> result = new VCResult<IVMxBackendIdentityV1>();
            if (pathVCP == null)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "There is no vcp path given!");
                return result;
            }

            if (_compoundFileHelper == null)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "CompoundFileHelper is null.");
                return result;
            }

            bool opened = _compoundFileHelper.OpenCompoundFile(pathVCP, true);
            if (!opened)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Couldn't open compound file.");
                return result;
            }

            ///open root storage
            var rootStorageRes = _compoundFileHelper.OpenRootStorage();
            if (!rootStorageRes.Succeeded)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Couldn't get root storage.");
                _compoundFileHelper.Close();
                return result;
            }

            ///open svcc storage
            var svccStorageRes = rootStorageRes.Value.GetStorage("SVCC");
            if (!svccStorageRes.Succeeded)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Couldn't get storage with svcc information: \"{0}\"", "SVCC");
                _compoundFileHelper.Close();
                return result;
            }

            ///open cnc software storage
            var softStorageRes = svccStorageRes.Value.GetStorage("CNCSoftware");
            if (!softStorageRes.Succeeded)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Couldn't get storage with cnc software information: \"{0}\"", "CNCSoftware");
                _compoundFileHelper.Close();
                return result;
            }

            ///get product family
            IVCCFStorageHelper cncSoftwareHelper = softStorageRes.Value;
            // Family and "GIV Version" must both exist and be readable; a missing one fails the
            // whole read, even when the other is present.
            string family = GetStreamDataAsUnicodeString("Family", cncSoftwareHelper);
            if (family == null)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Couldn't get backend family from stream: \"{0}\"", "Family");
                _compoundFileHelper.Close();
                return result;
            }

            ///get GIV revision (backend version)
            string version = GetStreamDataAsUnicodeString("GIV Version", cncSoftwareHelper);
            if (version == null)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Couldn't get backend version from stream: \"{0}\"", "GIV Version");
                _compoundFileHelper.Close();
                return result;
            }

            // The stored text must parse as a VMxVersion; a stream holding text that does not
            // parse fails the read just as a missing stream would. WriteBackendIdentityToVCP
            // stores ToVersionString, so a value written by this class is expected to round-trip
            // through Parse.
            VMxVersion parsedVersion = new VMxVersion();
            if (!parsedVersion.Parse(version))
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Couldn't get version from string: \"{0}\"", version);
                _compoundFileHelper.Close();
                return result;
            }

            _compoundFileHelper.Close();

            return new VCResult<IVMxBackendIdentityV1>(new VMxBackendIdentity(family, parsedVersion), true);
        }

        /// <summary>
        /// Write VMx backend identification to VCP
        /// </summary>
        /// <param name="pathVCP">The path to the compound file (.VCP) to write the backend identity information to</param>
        /// <param name="backendId">The backend identity information to write</param>
        /// <returns><c>true</c> if the identity could be written, else <c>false</c></returns>
        public bool WriteBackendIdentityToVCP(string pathVCP, IVMxBackendIdentityV1 backendId)
        {
            // A null Version is rejected here because ToVersionString is read from it in the next
            // call and would otherwise throw.
            if (backendId == null || backendId.Version == null)
            {
                VMxBTracer.Trace(BTrace.SLBTraceLevelProvider.Err(), "BackendInfo is null.");
                return false;
            }

            // The version is stored as text from ToVersionString; GetBackendIdentityFromVCP turns
            // it back into a VMxVersion with Parse.
            return WriteBackendIdentityToVCP(pathVCP, backendId.Family, backendId.Version.ToVersionString);
        }

        /// <summary>
        /// Write VMx backend identification to VCP
        /// </summary>
        /// <param name="pathVCP">The path to the compound file (.VCP)</param>
        /// <param name="family">The product family of the backend (machine configuration)</param>
        /// <param name="version">The version of the backend</param>
        /// <returns><c>true</c> if the identity could be written to file</returns>
        private bool WriteBackendIdentityToVCP(string pathVCP, string family, string version)
        {
            // An empty family string passes this check and is written as an empty stream; only
            // null values are refused.
            if (family == null || version == null)
            {
                VMxBTracer.Trace(BTrace.SLBTraceLevelProvider.Err(), "Family or version is null.");
                return false;
            }

            if(pathVCP == null)
            {
                VMxBTracer.Trace(BTrace.SLBTraceLevelProvider.Err(), "Path to the vcp file is null.");
                return false;
            }

            bool retVal = false;

            if (_compoundFileHelper == null)
            {
                VMxBTracer.Trace(BTrace.SLBTraceLevelProvider.Err(), "CompoundFileHelper is null.");
                return retVal;
            }

            //Do for both (read and write). Otherwise we would loose attributes.
            bool opened = _compoundFileHelper.OpenCompoundFile(pathVCP, false);
            if(!opened)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Could not open compound file \"{0}\"", pathVCP);
                return retVal;
            }

            var rootStorageRes = _compoundFileHelper.OpenRootStorage();
            if(!rootStorageRes.Succeeded)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Could not open root storage of file \"{0}\"", pathVCP);
                _compoundFileHelper.Close();
                return retVal;
            }

            var svccStorageRes = rootStorageRes.Value.OpenOrCreateStorageForWriting("SVCC");
            if(!svccStorageRes.Succeeded)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Can't access storage with svcc-specific information of file \"{0}\"", pathVCP);
                _compoundFileHelper.Close();
                return retVal;
            }
            var cncSoftStorageRes = svccStorageRes.Value.OpenOrCreateStorageForWriting("CNCSoftware");
            if (!cncSoftStorageRes.Succeeded)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Can't access storage with cnc software information of file \"{0}\"", pathVCP);
                _compoundFileHelper.Close();
                return retVal;
            }

            ///create streams for display version and product family
            if (!WriteUnicodeStringToStream(family, "Family", cncSoftStorageRes.Value))
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Could not write product family to compound file \"{0}\"", pathVCP);
                _compoundFileHelper.Close();
                return retVal;
            }
            if (!WriteUnicodeStringToStream(version, "GIV Version", cncSoftStorageRes.Value))
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Could not write backend version to compound file \"{0}\"", pathVCP);
                _compoundFileHelper.Close();
                return retVal;
            }

            // Both streams are committed together, so a reader sees either the old pair or the new
            // pair from this call.
            if (!_compoundFileHelper.Commit(false))
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Could not commit changes to compound file \"{0}\"", pathVCP);
                _compoundFileHelper.Close();
                return retVal;
            }

            _compoundFileHelper.Close();
            return true;
        }

        /// <summary>
        /// Get the VMx display software version
        /// </summary>
        /// <param name="pathVCP">The path to the compound file (.VCP) to get the display version information from</param>
        /// <returns>The display version string if the described file does contain version information, otherwise <c>null</c></returns>
        public IVCResult<string> GetDisplayVersionFromVCP(string pathVCP)
        {
            IVCResult<string> result = new VCResult<string>();
            if (pathVCP == null)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "There is no vcp path given!");
                return result;
            }

            if (_compoundFileHelper == null)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "CompoundFileHelper is null.");
                return result;
            }

            bool opened = _compoundFileHelper.OpenCompoundFile(pathVCP, true);
            if (!opened)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Couldn't open compound file.");
                return result;
            }

            ///open root storage
            var rootStorageRes = _compoundFileHelper.OpenRootStorage();
            if (!rootStorageRes.Succeeded)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Couldn't get root storage.");
                _compoundFileHelper.Close();
                return result;
            }

            ///open svcc storage
            var svccStorageRes = rootStorageRes.Value.GetStorage("SVCC");
            if (!svccStorageRes.Succeeded)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Couldn't get storage with svcc information: \"{0}\"", "SVCC");
                _compoundFileHelper.Close();
                return result;
            }

            ///open cnc software storage
            var softStorageRes = svccStorageRes.Value.GetStorage("CNCSoftware");
            if (!softStorageRes.Succeeded)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Couldn't get storage with cnc software information: \"{0}\"", "CNCSoftware");
                _compoundFileHelper.Close();
                return result;
            }

            ///get display version
            IVCCFStorageHelper cncSoftwareHelper = softStorageRes.Value;
            // The display version sits in the same CNCSoftware storage as family and version but
            // is read on its own. A project without a "Display Version" stream returns a failed
            // result even when its backend identity is present.
            string displayVersionValue = GetStreamDataAsUnicodeString("Display Version", cncSoftwareHelper);
            if (displayVersionValue == null)
            {
                // The message names the backend family, but the stream being read is "Display
                // Version", as the argument shows.
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Couldn't get backend family from stream: \"{0}\"", "Display Version");
                _compoundFileHelper.Close();
                return result;
            }

            _compoundFileHelper.Close();

            return new VCResult<string>(displayVersionValue, true);
        }

        /// <summary>
        /// Write VMx display software version to VCP
        /// </summary>
        /// <param name="pathVCP">The path to the compound file (.VCP) to write the display version information from</param>
        /// <param name="displayVersion">The display version string of the currently set selection of machine components and software</param>
        /// <returns><c>true</c> if the display version related additional information could be written, else <c>false</c></returns>
        public bool WriteDisplayVersionToVCP(string pathVCP, string displayVersion)
        {
            // An empty display version string is accepted and stored; only null is refused.
            if (displayVersion == null)
            {
                VMxBTracer.Trace(BTrace.SLBTraceLevelProvider.Err(), "display version is null.");
                return false;
            }

            if (pathVCP == null)
            {
                VMxBTracer.Trace(BTrace.SLBTraceLevelProvider.Err(), "Path to the vcp file is null.");
                return false;
            }

            bool retVal = false;

            if (_compoundFileHelper == null)
            {
                VMxBTracer.Trace(BTrace.SLBTraceLevelProvider.Err(), "CompoundFileHelper is null.");
                return retVal;
            }

            //Do for both (read and write). Otherwise we would loose attributes.
            bool opened = _compoundFileHelper.OpenCompoundFile(pathVCP, false);
            if (!opened)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Could not open compound file \"{0}\"", pathVCP);
                return retVal;
            }

            var rootStorageRes = _compoundFileHelper.OpenRootStorage();
            if (!rootStorageRes.Succeeded)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Could not open root storage of file \"{0}\"", pathVCP);
                _compoundFileHelper.Close();
                return retVal;
            }

            var svccStorageRes = rootStorageRes.Value.OpenOrCreateStorageForWriting("SVCC");
            if (!svccStorageRes.Succeeded)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Can't access storage with svcc-specific information of file \"{0}\"", pathVCP);
                _compoundFileHelper.Close();
                return retVal;
            }
            var cncSoftStorageRes = svccStorageRes.Value.OpenOrCreateStorageForWriting("CNCSoftware");
            if (!cncSoftStorageRes.Succeeded)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Can't access storage with cnc software information of file \"{0}\"", pathVCP);
                _compoundFileHelper.Close();
                return retVal;
            }

            ///create stream for display version
            if (!WriteUnicodeStringToStream(displayVersion, "Display Version", cncSoftStorageRes.Value))
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Could not write product display version to compound file \"{0}\"", pathVCP);
                _compoundFileHelper.Close();
                return retVal;
            }

            // Without this commit the created storages and the stream write are dropped when Close
            // runs.
            if (!_compoundFileHelper.Commit(false))
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Could not commit changes to compound file \"{0}\"", pathVCP);
                _compoundFileHelper.Close();
                return retVal;
            }

            _compoundFileHelper.Close();
            return true;
        }

        /// <summary>
        /// Gets the data from a stream as unicode string.
        /// Helper method.
        /// </summary>
        /// <param name="streamName">the name of the stream.</param>
        /// <param name="storage">the storage in which the stream is stored.</param>
        /// <returns>the string constructed from the unicode bytes.</returns>
        private string GetStreamDataAsUnicodeString(string streamName, IVCCFStorageHelper storage)
        {
            // Both checks only trace: execution goes on, so a null storage throws at the next line
            // instead of returning null. Callers in this class always pass a non-null storage and
            // a literal or already-validated stream name.
            if (storage == null || streamName == null)
            {
                VMxBTracer.Trace(BTrace.SLBTraceLevelProvider.Err(), "Need a streamName and a storage to get data.");
            }

            var streamRes = storage.GetStream(streamName);
            if (!streamRes.Succeeded)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Couldn't get stream: \"{0}\"", streamName);
                return null;
            }

            var streamDataRes = streamRes.Value.GetData();
            if (!streamDataRes.Succeeded)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Couldn't get data stream: \"{0}\"", streamName);
                return null;
            }

            // The raw stream bytes are decoded as Unicode; a null result is treated like a missing
            // stream, so callers only ever see a string or null.
            string data = VCTypeByteArrayConverter.ToUnicodeString(streamDataRes.Value);
            if (data == null)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Couldn't convert data to unicode string");
                return null;
            }

            return data;
        }

        /// <summary>
        /// Create stream containing meta information about VMx backend in VCP storage
        /// </summary>
        /// <param name="value">The value of the stream (e.g. display version string)</param>
        /// <param name="streamName">The name of the stream (e.g. 'Display Version')</param>
        /// <param name="storageHelper">A helper to access the storage containing the stream</param>
        /// <returns><c>true</c> if the stream could be successfully created in containing storage</returns>
        private bool WriteUnicodeStringToStream(string value, string streamName, IVCCFStorageHelper storageHelper)
        {
            // An existing stream is reused and its data replaced by SetData, so writing the same
            // value twice leaves one stream, not a duplicate. AddStream runs only when GetStream
            // fails, and a failed AddStream falls through to the check below.
            var streamRes = storageHelper.GetStream(streamName);
            if (!streamRes.Succeeded)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Inf(), "Stream did not exist, trying to create it: \"{0}\"", streamName);
                streamRes = storageHelper.AddStream(streamName);
            }
            if (!streamRes.Succeeded)
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Could not open stream \"{0}\"", streamName);
                return false;
            }

            // The value is stored as Unicode bytes with no length prefix.
            // GetStreamDataAsUnicodeString reads it back with the matching converter, so both
            // sides must keep the same encoding, or families and versions written here will not
            // read back equal.
            if (!streamRes.Value.SetData(VCTypeStringConverter.ToUnicodeByteArray(value)))
            {
                VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err(), "Could not write to stream \"{0}\"", streamName);
                return false;
            }

            return true;
        }
    }
}
