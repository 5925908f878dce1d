namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// A job list that an OA client fills with job ids (CreateJobListInstance and the job list
    /// calls of IVMxOACommandServiceV1).
    /// </summary>
    public interface IMWOAJobList
    {
        /// <summary>
        /// Creates (opens) the job list.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        bool Create();

        /// <summary>
        /// Closes the job list.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        bool Close();

        /// <summary>
        /// Removes all jobs.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        bool Clear();

        /// <summary>
        /// Appends one job.
        /// </summary>
        /// <param name="jobID">Id of the job.</param>
        /// <returns><c>true</c> on success</returns>
        bool InsertJob(uint jobID);

        /// <summary>
        /// Replaces the jobs by the given ones.
        /// </summary>
        /// <param name="jobArray">Ids of the jobs.</param>
        /// <returns><c>true</c> on success</returns>
        bool SetJobArray(uint[] jobArray);

        /// <summary>
        /// Appends the given jobs.
        /// </summary>
        /// <param name="jobArray">Ids of the jobs.</param>
        /// <returns><c>true</c> on success</returns>
        bool InsertJobArray(uint[] jobArray);
    }
}
