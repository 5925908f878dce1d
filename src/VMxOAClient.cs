using System;

namespace Siemens.VirtualPlatform.Middleware
{
    /************************************************************************************//**
    * @brief Represents an OA client
    * 
    * @ingroup middleware-components-VMxMiddleware-OA
    ***************************************************************************************/
    public class VMxOAClient
    {
        /// <summary>The client ID</summary>
        public UInt32 Id
        {
            // The id is fixed at construction so it stays the dictionary key the manager stores
            // the client under.
            get;
            private set;
        }

        /// <summary>The joblist which was registered by the client</summary>
        public String JobListName
        {
            // Stays null until a job list is set; the manager only assigns non-blank names.
            get;
            set;
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="id">ID of client</param>
        public VMxOAClient(UInt32 id)
        {
            Id = id;
        }
    }
}
