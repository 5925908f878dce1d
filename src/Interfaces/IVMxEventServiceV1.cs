using System.ServiceModel;

namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// WCF contract of the event service (VMxEventService): sends middleware events. Overloads
    /// carry distinct operation names, as WCF needs. Events reach in-process listeners through
    /// IMWEventService.RegisterForEvents, subscribed WCF clients through their callback.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IVMxEventServiceCallbackV1))]
    public interface IVMxEventServiceV1
    {
        /// <summary>
        /// Sends an event of controller 0 with parameters 0.
        /// </summary>
        [OperationContract(Name = "SendEvent")]
        bool SendEvent(VMxEventTypeEnum eventType);

        /// <summary>
        /// Sends an event of controller 0 with the given parameters.
        /// </summary>
        [OperationContract(Name = "SendEventWithParameters")]
        bool SendEvent(VMxEventTypeEnum eventType, uint lParam, uint wParam);

        /// <summary>
        /// Sends an event of controller 0 with the given parameters and silent flag.
        /// </summary>
        [OperationContract(Name = "SendEventWithParametersSilent")]
        bool SendEvent(VMxEventTypeEnum eventType, uint lParam, uint wParam, bool silent);

        /// <summary>
        /// Sends an event of the given controller.
        /// </summary>
        [OperationContract(Name = "SendControllerEvent")]
        bool SendEvent(uint nControllerId, VMxEventTypeEnum eventType, uint lParam, uint wParam);

        /// <summary>
        /// Sends an event of the given controller with the silent flag.
        /// </summary>
        [OperationContract(Name = "SendControllerEventSilent")]
        bool SendEvent(uint nControllerId, VMxEventTypeEnum eventType, uint lParam, uint wParam, bool silent);

        /// <summary>
        /// Sends an event of controller 0 with parameters 0 and waits until it is processed.
        /// </summary>
        [OperationContract(Name = "SendEventAndWaitForProcessing")]
        bool SendEventAndWaitForProcessing(VMxEventTypeEnum eventType);

        /// <summary>
        /// Sends an event of controller 0 with the given parameters and waits until it is
        /// processed.
        /// </summary>
        [OperationContract(Name = "SendEventWithParametersAndWaitForProcessing")]
        bool SendEventAndWaitForProcessing(VMxEventTypeEnum eventType, uint lParam, uint wParam);

        /// <summary>
        /// Sends an event of controller 0 with the given parameters and silent flag and waits
        /// until it is processed.
        /// </summary>
        [OperationContract(Name = "SendEventWithParametersSilentAndWaitForProcessing")]
        bool SendEventAndWaitForProcessing(VMxEventTypeEnum eventType, uint lParam, uint wParam, bool silent);

        /// <summary>
        /// Sends an event of the given controller with the silent flag and waits until it is
        /// processed.
        /// </summary>
        [OperationContract(Name = "SendControllerEventSilentAndWaitForProcessing")]
        bool SendEventAndWaitForProcessing(uint nControllerId, VMxEventTypeEnum eventType, uint lParam, uint wParam, bool silent);

        /// <summary>
        /// Same as SendEventAndWaitForProcessing with parameters and silent flag.
        /// </summary>
        [OperationContract]
        bool SendEventSilentAndWaitForProcessing(VMxEventTypeEnum eventType, uint lParam, uint wParam, bool silent);

        /// <summary>
        /// Subscribes the calling client to the events through its callback.
        /// </summary>
        [OperationContract]
        void Subscribe();

        /// <summary>
        /// Ends the subscription of the client.
        /// </summary>
        [OperationContract]
        void Unsubscribe();
    }
}
