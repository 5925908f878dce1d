using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /************************************************************************************//**
    * @brief Handles different OA clients and gives information about them. 
    * 
    * @ingroup middleware-components-VMxMiddleware-OA
    ***************************************************************************************/
    public class VMxOAClientManager : IMWOAClientManager
    {
        /// <summary>Cookie handler for admitting client id's</summary>
        private readonly VCCookieHandler _cookieHandler;   
        /// <summary>Client dictionary with a unsigned int id as key and a VMxOAClient as value</summary>
        private readonly VCDictionary<UInt32, VMxOAClient> _clientDictionary;

        /// <summary>
        /// Ctor
        /// </summary>
        public VMxOAClientManager()
        {
            // Cookie ids are handed out by the handler starting from the value passed here, and
            // every registered id must be released through it again on unregister.
            _cookieHandler = new VCCookieHandler(1);
            _clientDictionary = new VCDictionary<UInt32, VMxOAClient>();
        }
 
        /// <summary>
        /// Registers an OA client and returns an OA ID for this client
        /// </summary>
        /// <returns>A VCResult object containing an UInt32 OA Client ID</returns>
        public IVCResult<UInt32> RegisterClient()
        {
            IVCResult<UInt32> retVal = new VCResult<UInt32>();

            // Both fields are readonly and assigned in the constructor, so this branch returns the
            // default result with no id.
            if ((null == _cookieHandler) ||
                (null == _clientDictionary))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid objects!");

                return retVal;
            }

            // The id is taken before the dictionary insert; if the insert fails, the id is not
            // released here.
            UInt32 id = _cookieHandler.FreeCookie;
            VMxOAClient client = new VMxOAClient(id);

            try
            {
                // Add throws ArgumentException when the id is already a key, which would mean the
                // cookie handler handed out an id still in use.
                _clientDictionary.Add(id, client);
            }
            catch (System.ArgumentException ex)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentException: {0}", ex.ToString());

                return retVal;
            }

            VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "OA client {0} has been registered.", id);

            // Only this path yields a successful result carrying the new id.
            return new VCResult<UInt32>(id, true);
        }

        /// <summary>
        /// Unregisters an OA client and releases the OA ID of this client
        /// </summary>
        /// <param name="oaClientId">OA client ID</param>
        /// <returns>true if OA client was unregistered, false otherwise (for example if the OA client ID is unknown)</returns>
        public bool UnregisterClient(UInt32 oaClientId)
        {
            // Unknown ids are rejected before anything is removed, so a cookie that was never
            // handed out is not released.
            if (!IsKnownClient(oaClientId))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Client {0} is not known!", oaClientId);

                return false;
            }

            try
            {
                // Removal comes before releasing the cookie, so the id cannot be handed out again
                // while it is still a key.
                _clientDictionary.Remove(oaClientId);
            }
            catch (System.ArgumentNullException ex)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}", ex.ToString());

                return false;
            }

            _cookieHandler.ReleaseCookie(oaClientId);

            VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "OA client {0} has been removed.", oaClientId);

            return true;
        }

        /// <summary>
        /// Gets a flag if there are some clients 
        /// </summary>
        /// <returns>true if there is at least on client, false otherwise</returns>
        public bool HasClients()
        {
            return _clientDictionary.Count > 0;
        }

        /// <summary>
        /// Returns if the given client is known
        /// </summary>
        /// <param name="oaClientId">OA client ID which should be checked</param>
        /// <returns>true if OA client ID is known, false otherwise</returns>
        private bool IsKnownClient(UInt32 oaClientId)
        {
            // Every public lookup and change goes through this check first.
            if (null == _clientDictionary)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access client dictionary!");

                return false;
            }

            // A linear scan over the keys, so the cost grows with the number of registered
            // clients.
            foreach (UInt32 id in _clientDictionary.Keys)
            {
                if (id == oaClientId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns all OA clients
        /// </summary>
        /// <returns>Returns the OA client ids as a Collection of UInts</returns>
        public IVCResult<Collection<UInt32>> GetAllClients()
        {
            Collection<UInt32> idCollection = new Collection<UInt32>();

            // No clients is not an error: the result is successful with an empty collection.
            if (!HasClients())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "No clients available!");

                return new VCResult<Collection<UInt32>>(idCollection, true);
            }

            foreach (UInt32 id in _clientDictionary.Keys)
            {
                idCollection.Add(id);
            }

            return new VCResult<Collection<UInt32>>(idCollection, true);
        }

        /// <summary>
        /// Gets the joblist for the given OA client
        /// </summary>
        /// <param name="oaClientId">OA client ID for which the joblist should be found</param>
        /// <returns>A string containing the corresponding joblist name</returns>
        public IVCResult<String> GetJobList(UInt32 oaClientId)
        {
            IVCResult<String> retResult = new VCResult<String>();

            // An unknown id returns the default result; a known client with no job list set yields
            // a successful result holding null.
            if (!IsKnownClient(oaClientId))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid client id!");

                return retResult;
            }

            VMxOAClient client = null;

            try
            {
                client = _clientDictionary[oaClientId];
            }
            catch (System.ArgumentNullException ex)
            {

                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}", ex.ToString());

                return retResult;
            }
            catch (KeyNotFoundException ex)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "KeyNotFoundException: {0}", ex.ToString());

                return retResult;
            }

            return new VCResult<String>(client.JobListName, true);
        }

        /// <summary>
        /// Sets the joblist for the given OA client
        /// </summary>
        /// <param name="oaClientId">OA client ID for which the joblist should be set</param>
        /// <param name="jobListName">Name of the joblist which should be set</param>
        /// <returns>true if the joblist was set, false otherwise</returns>
        public bool SetJobList(UInt32 oaClientId, String jobListName)
        {
            if (!IsKnownClient(oaClientId))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Client {0} is not known!", oaClientId);

                return false;
            }

            // Null, empty and whitespace-only names are refused, so a set job list is never blank.
            if (String.IsNullOrWhiteSpace(jobListName))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid job list name!");

                return false;
            }

            VMxOAClient client = null;

            try
            {
                client = _clientDictionary[oaClientId];
            }
            catch (System.ArgumentNullException ex)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}", ex.ToString());

                return false;
            }
            catch (KeyNotFoundException ex)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "KeyNotFoundException: {0}", ex.ToString());

                return false;
            }

            // A null value stored under a known id would otherwise fail on the assignment below.
            if (null == client)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid client info!");

                return false;
            }

            client.JobListName = jobListName;

            return true;
        }
    }
}
