using System.ServiceModel;

namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Callback contract of IVMxComponentServiceV1: keeps a subscribed client's component list
    /// up to date.
    /// </summary>
    public interface IVMxComponentServiceCallbackV1
    {
        /// <summary>
        /// A component got its id.
        /// </summary>
        /// <param name="name">Name of the component</param>
        /// <param name="id">Id of the component</param>
        /// <param name="isScheduled">True if the scheduler cycles the component</param>
        [OperationContract(IsOneWay = true)]
        void AddComponent(string name, uint id, bool isScheduled);

        /// <summary>
        /// The components were torn down; the list is empty again.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ResetComponentList();
    }
}
