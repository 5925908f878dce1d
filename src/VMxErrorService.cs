namespace Siemens.VirtualPlatform.Middleware
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Interfaces.Internal;
    using Interfaces;
    using SAF.Libraries.Infrastructure.BTrace;
    using System.ServiceModel;
    using VirtualCommisioning.Utilities;
    using VirtualCommisioning.Utilities.Interfaces;

    /// <summary>
	/// VMxErrorService implementation
	/// </summary>
	///
	/// <remarks>with following ueber-rules :
	/// - the VMx error handling is defined in [2], we can handle errors comming as configured by this limits
	/// - the VMx Middleware has no logging system, so all errors must be stored in a way,s so that the middleware can directly react on it
	/// - the erros detection is done, like in the other services, by an own component, that sends the messages to this error handler service
	/// - the service itself is a stateless service </remarks>
	[ServiceBehavior(
        IgnoreExtensionDataObject = true, 
        InstanceContextMode = InstanceContextMode.Single,
        IncludeExceptionDetailInFaults = true
    ), 
	MWErrorBehavior(typeof(MWServiceErrorHandler))]
    public class VMxErrorService : 
		IMWErrorService,
		IVMxErrorServiceV1,
	    IVMxEventListener
    {
        /// <summary>
        /// Errors grouped by type; each value holds the inserted elements in arrival order.
        /// </summary>
        private readonly VCDictionary<MWErrorType, VCCollection<object>> _errorContainer;
        private readonly VMxErrorDataCollector _errorDataCollection;
        private readonly IMWServiceProvider _serviceProvider;

        /// <summary>
        /// ctor
        /// defines the error container
        /// </summary>
        public VMxErrorService(IMWServiceProvider serviceProvider)
        {
            // With InstanceContextMode.Single, this one container is shared by every client call
            // for the lifetime of the service.
            _errorContainer = new VCDictionary<MWErrorType, VCCollection<object>>();
            _errorDataCollection = new VMxErrorDataCollector();
            this._serviceProvider = serviceProvider;
        }

        #region IMWErrorService

        /// <summary>
        /// Returns a reference to the error data collector
        /// </summary>
        public IMWInsertErrorData ErrorDataCollection => _errorDataCollection;

        /// <summary>
        /// 
        /// public bool HasErrors(MWErrorType requestedErrorType)
        /// </summary>
        /// <param name="requestedErrorType"> error type</param>
        /// <returns>
        /// true if error type in the error container
        /// </returns>
        public bool HasErrors(MWErrorType requestedErrorType)
        {
            // None and Undefined are never stored, so asking for them is reported as an error and
            // answered with false.
            if (!IsValidErrorType(requestedErrorType))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), @"Invalid error type!");
                return false;
            }

            // A key is only ever added together with its first element and only ever removed as a
            // whole, so the key's presence is enough to mean at least one error of that type is
            // stored.
            return null != GetErrorIterator(requestedErrorType);
        }

        /// <summary>
        ///  public bool HasErrorsAndClear(MWErrorType requestedErrorType)
        ///  checks if errors are available, and if yes, erases these errors
        /// </summary>
        /// <param name="requestedErrorType"> error type against which the check is to be perform</param>
        /// <returns>true if errors of parsed type are available</returns>
        public bool HasErrorsAndClear(MWErrorType requestedErrorType)
        {
            var hasError = HasErrors(requestedErrorType);
            if (false == hasError)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Inf(), @"No errors of type {0} are available -> nothing to clear", requestedErrorType.ToString());

                return false;
            }

            if (false == ClearErrors(requestedErrorType))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Inf(), @"Failed to clear errors of type {0}!", requestedErrorType.ToString());
            }
            // This returns true whenever errors existed beforehand, even if removing them failed;
            // the failure is only traced.
            return hasError;
        }

        /// <summary>
        /// IEnumerator<object> GetErrorIterator(Interfaces.Internal.MWErrorType requestedErrorType)
        /// returns an iterator to the list of error elements of the requested error type
        /// </summary>
        /// <param name="requestedErrorType"> error type</param>
        /// <returns>
        /// null of no error of requested type found 
        /// an IEnumerable if matching error found
        /// </returns>
        public IEnumerator<object> GetErrorIterator(MWErrorType requestedErrorType)
        {
            // Unlike HasErrors, this does not reject None or Undefined; they simply find no key
            // and yield null.
            if (!_errorContainer.Keys.Contains(requestedErrorType))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Inf(),
                                @"No error of requested type {0} has been found.",
                                requestedErrorType.ToString());

                return null;
            }

            // The enumerator runs over the stored collection itself, not over a snapshot.
            return _errorContainer[requestedErrorType].GetEnumerator();
        }

        /// <summary>
        /// boolean ClearErrors (Interfaces.Internal.MWErrorType errorType)
        /// </summary>
        /// <param name="errorType"> error type</param>
        /// <returns>
        /// True if the error could be removed, or if there was no error in container
        /// False if the list of error could not be cleared
        /// </returns>
        public bool ClearErrors(MWErrorType errorType)
        {
            // An invalid type also takes this path, so ClearErrors returns true for None and
            // Undefined without touching the container.
            if (!HasErrors(errorType))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Inf(),
                                @"No errors of type {0} are available, nothing to clear.",
                                errorType.ToString());

                return true;
            }

            // This removes every element of the type at once; there is no way to clear single
            // errors.
            return _errorContainer.Remove(errorType);
        }

        #endregion

        #region IVMxEventListener

        /// <summary>
        /// Gets the error events from VC, shall be only OS errors and component errors reformed as errors of type VMxError
        /// </summary>
        /// <param name="sender"> ignored </param>
        /// <param name="args">contains the error </param>
        public void OnVCEvent(object sender, IVMxEventArgsV1 args)
        {
            if ((args == null) || (args.Event == null))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), @"Invalid event args!");
                return;
            }

            switch (args.Event.EventType)
            {
				case VMxEventTypeEnum.ComponentApiError:
					// For this event type, LParam carries the id of the component that raised the
					// error.
					CheckAndRegisterComponentApiError(args.Event.LParam);
				    break;
                // All other event types are deliberately ignored by this listener.
                default:
                    // do nothing
                    break;
            }
        }

        #endregion

        bool IsValidErrorType(MWErrorType errorType)
        {
            return (false == errorType.Equals(MWErrorType.None) && (false == errorType.Equals(MWErrorType.Undefined)));
        }

        void CheckAndRegisterComponentApiError(UInt32 componentId)
        {
            // If reading fails, nothing is stored, so a component error that cannot be read leaves
            // no trace in the container.
            var componentError = ReadComponentsLastErrorData(componentId);
            if (false == componentError.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), @"Can't read last error data for component %d!", (int)componentId);
                return;
            }

            // The error type read from the component decides which group the element lands in.
            if (!InsertComponentErrorElement(componentId, componentError.Value.Type, componentError.Value))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), @"Can't insert last error element {0}!", componentError.ToString());
                return;
            }
        }

        bool InsertComponentErrorElement(UInt32 componentId, MWErrorType errorType, object errorElement)
        {
            // The element is wrapped so that the id of the reporting component stays attached to
            // the stored error.
            return InsertErrorElement(errorType, new VMxComponentErrorElement(componentId, errorType, errorElement));
        }

        bool InsertErrorElement(MWErrorType errorType, object errorElement)
       	{
    	    if (null == _errorContainer)
    	    {
    	        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), @"Can't access last error container!");
    	        return false;
    	    }

            // A further error of a known type is appended; for example, two errors of one type
            // give a single key holding two elements.
            if (_errorContainer.ContainsKey(errorType))
            {
                _errorContainer[errorType].Add(errorElement);
            }
            else
            {
                // The first error of a type creates its collection already holding that element,
                // so no key ever maps to an empty collection.
                var collection = new VCCollection<object> {errorElement};
                _errorContainer.Add(errorType, collection);
            }
    
            return true;
       	}

        IVCResult<VMxErrorWithInt32Parameter> ReadComponentsLastErrorData(UInt32 componentId)
        {
            // This default result is returned on every failure path below; callers rely on its
            // Succeeded flag rather than on Value.
            var errorResult = new VCResult<VMxErrorWithInt32Parameter>();

            if (null == _serviceProvider ||
                null == _serviceProvider.DataDictionaryAccessService ||
                null == _serviceProvider.ComponentService)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), @"Can't access service(s)!");
                return errorResult;
            }

            // The component name is the key under which its LastError and LastErrorData values are
            // read.
            var componentName = _serviceProvider.ComponentService.GetComponentNameById(componentId);
            if (!componentName.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), @"Can't read component shared memory name!");
                return errorResult;
            }

            // LastError is read as a signed byte and then cast to MWErrorType, so its value must
            // match a member of that enum.
            var lastError = _serviceProvider.DataDictionaryAccessService.GetValue<sbyte>(componentName.Value, @"LastError");
            if (!lastError.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(),
                                @"Can't read last error at {0}!",
                                componentName.Value);

                return errorResult;
            }

            // LastErrorData is only read after LastError succeeded; if either read fails, no
            // partial result is returned.
            var lastErrorData = _serviceProvider.DataDictionaryAccessService.GetValue<Int32>(componentName.Value, @"LastErrorData");
            if (!lastErrorData.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(),
                                @"Can't read last error data at {0}!",
                                componentName.Value);

                return errorResult;
            }

            // The second argument marks this result as succeeded.
            return new VCResult<VMxErrorWithInt32Parameter>(new VMxErrorWithInt32Parameter((MWErrorType)lastError.Value,
                                                                                  lastErrorData.Value), true);
        }

        string GetComponentName(UInt32 componentId)
        {
            // An empty string is returned when the service, the component list or the component is
            // unavailable, so callers cannot tell these cases apart.
            if ((null == _serviceProvider) ||
                (null == _serviceProvider.ComponentService) ||
                (null == _serviceProvider.ComponentService.GetComponentList()))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), @"Can't access component service!");
                return string.Empty;
            }

            var comp = _serviceProvider.ComponentService.GetComponentList().GetComponentById(componentId);
            if (null == comp)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), @"Can't access component!");
                return string.Empty;
            }

            return comp.Info.Name;
        }

        public IVCResult<object> GetErrorData(uint ticketId)
        {
            // Returns a default result rather than throwing when the collector is absent.
            if (_errorDataCollection == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), @"error data missing!");
                return new VCResult<object>();
            }

            return _errorDataCollection.GetErrorData(ticketId);
        }

        public string GetBlockingProcesses()
        {
            // A new helper is created on every call, so nothing about locking processes is kept
            // between calls.
            var helper = new VMxErrorHelper(_serviceProvider);
            return helper.ReadLockingProcessNames();
        }

    }
}
