using System.ServiceModel;
using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// WCF contract of the OA command interpreter (VMxOACommandInterpreter): the OA commands as
    /// direct calls: dictionary look-up, sessions and job lists. Records travel as
    /// OA.VMxOADictionaryRecord, results as VCResult.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(OA.VMxOADictionaryRecord))]
    [ServiceKnownType(typeof(VCResult<uint>))]
    [ServiceKnownType(typeof(VCResult<IVMxOADictionaryRecordV1>))]
    public interface IVMxOACommandServiceV1
    {
        /// <summary>
        /// Record of a public dictionary entry.
        /// </summary>
        [OperationContract]
        IVCResult<IVMxOADictionaryRecordV1> GetDictionaryIdCommand(string entryName);

        /// <summary>
        /// Record of a dictionary entry, whatever its visibility.
        /// </summary>
        [OperationContract]
        IVCResult<IVMxOADictionaryRecordV1> GetDictionaryIdIgnoreVisibilityCommand(string entryName);

        /// <summary>
        /// Ends the OA session.
        /// </summary>
        [OperationContract]
        bool EndSessionCommand(uint sessionId);

        /// <summary>
        /// Starts an OA session and registers its job list; answers the session id.
        /// </summary>
        [OperationContract]
        IVCResult<uint> StartSessionCommand(string jobListName);

        /// <summary>
        /// Creates a job list; answers its id.
        /// </summary>
        [OperationContract]
        IVCResult<uint> CreateJobListInstance(string jobListName, ulong jobListSize);

        /// <summary>
        /// Removes the job list.
        /// </summary>
        [OperationContract]
        bool ReleaseJobListInstance(uint listID);

        /// <summary>
        /// Creates the storage of the job list.
        /// </summary>
        [OperationContract]
        bool CreateJobList(uint listID);

        /// <summary>
        /// Closes the job list.
        /// </summary>
        [OperationContract]
        bool CloseJobList(uint listID);

        /// <summary>
        /// Empties the job list.
        /// </summary>
        [OperationContract]
        bool ClearJobList(uint listID);

        /// <summary>
        /// Adds one job to the job list.
        /// </summary>
        [OperationContract]
        bool InsertJobIntoJobList(uint listID, uint jobID);

        /// <summary>
        /// Replaces the jobs of the job list.
        /// </summary>
        [OperationContract]
        bool SetJobArrayOfJobList(uint listID, uint[] jobArray);

        /// <summary>
        /// Adds the jobs to the job list.
        /// </summary>
        [OperationContract]
        bool InsertJobArrayIntoJobList(uint listID, uint[] jobArray);
    }
}
