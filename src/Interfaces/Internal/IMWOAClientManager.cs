using System;
using System.Collections.ObjectModel;
using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Keeps the OA clients (sessions) and the job list each of them registered.
    /// </summary>
    public interface IMWOAClientManager
    {
        /// <summary>
        /// Registers an OA client and returns an OA ID for this client.
        /// </summary>
        IVCResult<UInt32> RegisterClient();

        /// <summary>
        /// Unregisters an OA client and releases its OA ID.
        /// </summary>
        /// <param name="oaClientId">OA client ID</param>
        /// <returns>false if the OA client ID is unknown</returns>
        bool UnregisterClient(UInt32 oaClientId);

        /// <summary>
        /// Whether at least one client is registered.
        /// </summary>
        bool HasClients();

        /// <summary>
        /// The ids of all registered OA clients.
        /// </summary>
        IVCResult<Collection<UInt32>> GetAllClients();

        /// <summary>
        /// The job list name registered for the given OA client.
        /// </summary>
        /// <param name="oaClientId">OA client ID</param>
        IVCResult<String> GetJobList(UInt32 oaClientId);

        /// <summary>
        /// Sets the job list name for the given OA client.
        /// </summary>
        /// <param name="oaClientId">OA client ID</param>
        /// <param name="jobListName">Name of the job list</param>
        /// <returns>true if the job list was set</returns>
        bool SetJobList(UInt32 oaClientId, String jobListName);
    }
}
