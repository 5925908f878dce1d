/*
 * Publishes station values into a data dictionary under the "SVCC" group. Initialize first
 * registers eleven typed entries through FillDictionary and then writes false into
 * EngineeringEnabled, stopping at the first step that reports false. After that, each Set method
 * checks for the injected service, writes one value into its entry by key, and turns a failed
 * write into false plus an error trace. Every write except EngineeringEnabled goes through a cast
 * to IVMxOADataDictionaryAccessServiceV1 to reach a type-specific setter. The only shared state is
 * the service reference stored once by the constructor.
 */
namespace Siemens.VirtualPlatform.Middleware
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Siemens.SAF.Libraries.Infrastructure.BTrace;
    using Siemens.VirtualPlatform.Middleware.Interfaces;
    using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

    /// <summary>
    /// VMx implementation of the <see cref="IMWOAStation"/>.
    /// </summary>
    internal class VMxOAStation : IMWOAStation
    {
        /// <summary>
        /// Reference to the OA service (HMI -> VSC)
        /// </summary>
        private readonly IMWOADataDictionaryAccessService _dataDictionaryAccessService;

        /// <summary>
        /// Initializes a new instance of the <see cref="VMxOAStation"/> class.
        /// </summary>
        /// <param name="dataDictionaryAccessService">The <see cref="IMWOADataDictionaryAccessService"/> to be operated by this station.</param>
        public VMxOAStation([SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen", Justification = "<Ausstehend>")] IMWOADataDictionaryAccessService dataDictionaryAccessService)
        {
            // The reference is kept as given and a null service is not rejected here, so each Set
            // method checks it again before use.
            this._dataDictionaryAccessService = dataDictionaryAccessService;
        }

        /// <inheritdoc/>
        public bool Initialize()
        {
            // Registration has to come first because the EngineeringEnabled write below targets
            // the last entry FillDictionary adds; if registration fails, Initialize returns before
            // any value is written.
            if (!this.FillDictionary())
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Cannot fill the dictionary!");
                return false;
            }

            // Starts the station with engineering disabled; if this write fails, Initialize still
            // reports false even though every entry has already been registered.
            if (!this.SetEngineeringEnabledValue(false))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "couldn't initialize value!");
                return false;
            }

            // This info trace is reached only when both registration and the initial write
            // succeeded.
            VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "VMx OA Station has been created.");

            return true;
        }
      
        /// <inheritdoc/>
        public bool SetEvents(IEnumerable<ulong> events)
        {
            // A null sequence is rejected before the service check, while an empty sequence passes
            // and is written as a zero-length array.
            if (events == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "No events!");
                return false;
            }

            // The same null-service guard opens every Set method, so each one fails with false and
            // a trace instead of throwing on a missing service.
            if (this._dataDictionaryAccessService == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access service!");
                return false;
            }

            // @info: this conversion between ulong[] and ulong[]
            // is needed because data dictionary is intelligent
            // slot based and need the ulong[] to determine
            // size for the different arrays.
            ulong[] eventArray = events.ToArray();

            // The explicit cast throws InvalidCastException, rather than returning false, if the
            // service does not implement the V1 interface. The array goes to the entry registered
            // as UnsignedInt64Array with a trailing argument of 16.
            if (!((IVMxOADataDictionaryAccessServiceV1)this._dataDictionaryAccessService).SetUIntegerArray_64Bit("SVCC", "EventContainer", eventArray))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't update {0}!", "EventContainer");
                return false;
            }

            return true;
        }

        /// <inheritdoc/>
        public bool SetWriteNumericDataValue(ulong numericValue)
        {
            if (this._dataDictionaryAccessService == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access service!");
                return false;
            }

            // Any ulong fits the UnsignedInt64 entry, so the value is passed through with no range
            // check.
            if (!((IVMxOADataDictionaryAccessServiceV1)this._dataDictionaryAccessService).SetUInteger_64Bit("SVCC", "WriteNumericDataValue", numericValue))
            {
               VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't update {0}!", "WriteNumericDataValue");
                return false;
            }

            return true;
        }

        /// <inheritdoc/>
        public bool SetHasRegisteredEvents(bool boolValue)
        {
            if (this._dataDictionaryAccessService == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access service!");
                return false;
            }

            // Writes into the entry registered as Boolean, matching SetBool.
            if (!((IVMxOADataDictionaryAccessServiceV1)this._dataDictionaryAccessService).SetBool("SVCC", "HasRegisteredEvents", boolValue))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't update {0}!", "HasRegisteredEvents");
                return false;
            }

            return true;
        }

        /// <inheritdoc/>
        public bool SetMachineState(MWMachineStateEnum sessionState)
        {
            if (this._dataDictionaryAccessService == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access service!");
                return false;
            }

            // The enum is narrowed to a byte for the UnsignedInt8 entry. In the default unchecked
            // context only the low 8 bits are kept, so an underlying value of 256 would be stored
            // as 0 and 257 as 1.
            if (!((IVMxOADataDictionaryAccessServiceV1)this._dataDictionaryAccessService).SetUInteger_8Bit("SVCC", "SessionState", (byte)sessionState))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't update {0}!", "SessionState");
                return false;
            }

            return true;
        }

        /// <inheritdoc/>
        public bool SetAvailableHMIResolutionNames(string[] availableHmiResolutionNames)
        {
            if (this._dataDictionaryAccessService == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access service!");
                return false;
            }

            // The array is not checked for null or length here; it goes straight to the
            // StringArray entry, and only the service's return value decides success.
            if (!((IVMxOADataDictionaryAccessServiceV1)this._dataDictionaryAccessService).SetStringArray("SVCC", "AvailableHMIResolutionNames", availableHmiResolutionNames))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't update {0}!", "AvailableHMIResolutionNames");
                return false;
            }

            return true;
        }

        /// <inheritdoc/>
        public bool SetAvailableHMIResolutionValues(string[] availableHmiResolutionValues)
        {
            if (this._dataDictionaryAccessService == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access service!");
                return false;
            }

            // Writes the parallel Values entry the same way the Names setter does, and nothing
            // here keeps the two arrays the same length.
            if (!((IVMxOADataDictionaryAccessServiceV1)this._dataDictionaryAccessService).SetStringArray("SVCC", "AvailableHMIResolutionValues", availableHmiResolutionValues))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't update {0}!", "AvailableHMIResolutionValues");
                return false;
            }

            return true;
        }

        /// <inheritdoc/>
        public bool SetDefaultHMIResolutionValue(string defaultHmiResolutionValue)
        {
            if (this._dataDictionaryAccessService == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access service!");
                return false;
            }

            // Writes a single string into the entry registered as String, again with no null check
            // in this method.
            if (!((IVMxOADataDictionaryAccessServiceV1)this._dataDictionaryAccessService).SetString("SVCC", "DefaultHMIResolutionValue", defaultHmiResolutionValue))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't update {0}!", "DefaultHMIResolutionValue");
                return false;
            }

            return true;
        }

        /// <inheritdoc/>
        public bool SetEngineeringEnabledValue(bool engineeringEnabled)
        {
            if (this._dataDictionaryAccessService == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access service!");
                return false;
            }

            // Unlike the other setters, this one uses the generic SetValue<bool> on the base
            // interface, so it needs no V1 cast. Initialize calls it with false right after
            // registration.
            if (!this._dataDictionaryAccessService.SetValue<bool>("SVCC", "EngineeringEnabled", engineeringEnabled))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't update {0}!", "EngineeringEnabled");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Private method to fill the Dictionary with neccessary values
        /// This is moved to the station as these messages are exclusively
        /// used with VSC.
        /// </summary>
        /// <returns>bool, whether the call was successful or not</returns>
        private bool FillDictionary()
        {
            // @info: this pointer is an pointer to a shared memory container
            // setting an other value before deletes all events
            // therefore: event container must always be the first call
            // a data dictionary does not allow rewriting callbacks
            if (!this._dataDictionaryAccessService.AddDataDictionaryEntry("SVCC", "EventContainer", VMxOAVisibilityEnum.Public, VMxOAAccessEnum.ReadWrite, VMxOADataTypeEnum.UnsignedInt64Array, 16))
            {
                // The service is used here without a null check, so Initialize needs a non-null
                // service. Each add that fails returns at once, leaving the entries added before
                // it in place and never creating the ones after it.
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't add {0} data dictionary entry!", "EventContainer");
                return false;
            }

            // A single UnsignedInt64 entry that backs SetWriteNumericDataValue.
            if (!this._dataDictionaryAccessService.AddDataDictionaryEntry("SVCC", "WriteNumericDataValue", VMxOAVisibilityEnum.Public, VMxOAAccessEnum.ReadWrite, VMxOADataTypeEnum.UnsignedInt64))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't add {0} data dictionary entry!", "WriteNumericDataValue");
                return false;
            }

            // Registered as UnsignedInt8, matching the byte cast in SetMachineState.
            if (!this._dataDictionaryAccessService.AddDataDictionaryEntry("SVCC", "SessionState", VMxOAVisibilityEnum.Public, VMxOAAccessEnum.ReadWrite, VMxOADataTypeEnum.UnsignedInt8))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't add {0} data dictionary entry!", "SessionState");
                return false;
            }

            // Registered as Boolean, matching the SetBool call in SetHasRegisteredEvents.
            if (!this._dataDictionaryAccessService.AddDataDictionaryEntry("SVCC", "HasRegisteredEvents", VMxOAVisibilityEnum.Public, VMxOAAccessEnum.ReadWrite, VMxOADataTypeEnum.Boolean))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't add {0} data dictionary entry!", "HasRegisteredEvents");
                return false;
            }

            // Registered as SignedInt64; none of the setters in this class writes to it.
            if (!this._dataDictionaryAccessService.AddDataDictionaryEntry("SVCC", "CycleCounter", VMxOAVisibilityEnum.Public, VMxOAAccessEnum.ReadWrite, VMxOADataTypeEnum.SignedInt64))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't add {0} data dictionary entry!", "CycleCounter");
                return false;
            }

            // An unsigned 32-bit entry that no method in this class writes.
            if (!this._dataDictionaryAccessService.AddDataDictionaryEntry("SVCC", "AveragePerformance", VMxOAVisibilityEnum.Public, VMxOAAccessEnum.ReadWrite, VMxOADataTypeEnum.UnsignedInt32))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't add {0} data dictionary entry!", "AveragePerformance");
                return false;
            }

            // A signed 32-bit entry, also left to whatever code reads or writes the dictionary
            // outside this class.
            if (!this._dataDictionaryAccessService.AddDataDictionaryEntry("SVCC", "SchedulingVelocityState", VMxOAVisibilityEnum.Public, VMxOAAccessEnum.ReadWrite, VMxOADataTypeEnum.SignedInt32))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't add {0} data dictionary entry!", "SchedulingVelocityState");
                return false;
            }

            // The two resolution arrays are registered as consecutive StringArray entries, and
            // both carry the trailing argument 8.
            if (!this._dataDictionaryAccessService.AddDataDictionaryEntry("SVCC", "AvailableHMIResolutionNames", VMxOAVisibilityEnum.Public, VMxOAAccessEnum.ReadWrite, VMxOADataTypeEnum.StringArray, 8))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't add {0} data dictionary entry!", "AvailableHMIResolutionNames");
                return false;
            }

            if (!this._dataDictionaryAccessService.AddDataDictionaryEntry("SVCC", "AvailableHMIResolutionValues", VMxOAVisibilityEnum.Public, VMxOAAccessEnum.ReadWrite, VMxOADataTypeEnum.StringArray, 8))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't add {0} data dictionary entry!", "AvailableHMIResolutionValues");
                return false;
            }

            // A single String entry that holds the default resolution value written by
            // SetDefaultHMIResolutionValue.
            if (!this._dataDictionaryAccessService.AddDataDictionaryEntry("SVCC", "DefaultHMIResolutionValue", VMxOAVisibilityEnum.Public, VMxOAAccessEnum.ReadWrite, VMxOADataTypeEnum.String))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't add {0} data dictionary entry!", "DefaultHMIResolutionValue");
                return false;
            }

            // Added last, and Initialize writes to it only after this method returns true.
            if (!this._dataDictionaryAccessService.AddDataDictionaryEntry("SVCC", "EngineeringEnabled", VMxOAVisibilityEnum.Public, VMxOAAccessEnum.ReadWrite, VMxOADataTypeEnum.Boolean))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't add {0} data dictionary entry!", "EngineeringEnabled");
                return false;
            }

            // Logged only after all eleven entries were added without a failure.
            VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "DataDictionary has been created.");
            return true;
        }
    }
}
