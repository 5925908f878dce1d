using System.Collections.Generic;
using System.ServiceModel;
using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// WCF contract of the component service (VMxComponentService): component lookup, the
    /// monitoring samples and a callback subscription for the component list. Samples travel as
    /// MWSampleDataEntry; results as VCResult.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IVMxComponentServiceCallbackV1))]
    [ServiceKnownType(typeof(MWSampleDataEntry))]
    [ServiceKnownType(typeof(List<IVMxSampleDataEntryV1>))]
    [ServiceKnownType(typeof(VCResult<IList<IVMxSampleDataEntryV1>>))]
    [ServiceKnownType(typeof(VCResult<string>))]
    public interface IVMxComponentServiceV1
    {
        /// <summary>
        /// Takes the caller's callback channel; a later Subscribe replaces it.
        /// </summary>
        [OperationContract]
        void Subscribe();

        /// <summary>
        /// Drops the callback channel.
        /// </summary>
        [OperationContract]
        void Unsubscribe();

        /// <summary>
        /// Name of the component with the given id.
        /// </summary>
        [OperationContract]
        IVCResult<string> GetComponentNameById(uint componentId);

        /// <summary>
        /// True if a component of that name is loaded.
        /// </summary>
        [OperationContract]
        bool IsKnownComponent(string componentName);

        /// <summary>
        /// Samples changed since the last call.
        /// </summary>
        [OperationContract]
        IVCResult<IList<IVMxSampleDataEntryV1>> GetChangedSampleItems();
    }
}
