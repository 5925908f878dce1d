using System;
using System.ComponentModel.Composition;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using Siemens.VirtualCommisioning.Utilities;


namespace Siemens.VirtualPlatform.Middleware
{
    //! <summary>
    //! Class represents command, which provides procedure to accesss
    //! OA dictionary and read its content.
    //! </summary>
    internal class VMxOAGetDictionaryInfoCommand
    {
        /// <summary>
        /// This lock is static, so it serialises registrations across all instances of the command,
        /// not just within one.
        /// </summary>
        static readonly object _getDictionaryOperationLocker = new object();
        private readonly IMWServiceProvider _serviceProvider;

        //! <summary>
        //! Constructor
        //! </summary>
        //! <param name="serviceProvider">
        //! Provider of all available MW-Services used.
        //! is encapsulated
        //! </param>
        public VMxOAGetDictionaryInfoCommand(IMWServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Checks run in a fixed order: service availability, precondition, lookup, search-result
        /// constraint, pattern registration, then link resolution. The first failure returns an
        /// empty result paired with a return-details code. A failed constraint returns its own
        /// Value as that code. Only a full success returns "VC_CMD_RET_SUCCESS" with a populated
        /// record.
        /// </summary>
        public Tuple<IVCResult<IMWOADictionaryRecord>, string> ExecuteGetDictionaryCommand(string searchedEntryName,
                                                                                           Func<IVCResult<string>> preconditionConstraint,
                                                                                           Func<IVMxOADictionaryRecordV1, IVCResult<string>> searchResultConstraint)
        {
            // This unset result is returned on every failure path, so callers must use the string
            // code and not the record.
            IVCResult<IMWOADictionaryRecord> result = new VCResult<IMWOADictionaryRecord>();

            if (_serviceProvider?.DataDictionaryAccessService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access service!");
                return Tuple.Create(result, "VC_CMD_RETDETAILS_INTERNAL_ERROR");
            }

            // The precondition runs before any dictionary access, so a failed precondition causes
            // no lookup and no registration.
            if (preconditionConstraint != null)
            {
                IVCResult<string> constraintResult = preconditionConstraint();

                if (!constraintResult.Succeeded)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Precondition failed!");
                    return Tuple.Create(result, constraintResult.Value);
                }
            }

            IVCResult<IMWOADictionaryMatch> lookupResult = _serviceProvider.DataDictionaryAccessService.SearchAccessPath(searchedEntryName);

            if (!lookupResult.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Catalog entry {0} was not found!", searchedEntryName);
                return Tuple.Create(result, "VC_CMD_RETDETAILS_UNKNOWN_ELEMENT");
            }

            if(searchResultConstraint != null)
            {
                // The constraint sees the matched record before any pattern registration, so for
                // pattern matches it checks the pattern entry and not the concrete registered
                // symbol.
                IVCResult<string> searchResultConstraintResult = searchResultConstraint(lookupResult.Value.Record);

                if (!searchResultConstraintResult.Succeeded)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Search result constraint failed!");
                    return Tuple.Create(result, searchResultConstraintResult.Value);
                }
            }

            // The record defaults to the direct match. It is replaced only when a pattern match
            // has registered a concrete entry.
            IMWOADictionaryRecord matchedDictionaryRecord = lookupResult.Value.Record;

            if (lookupResult.Value.RegularExpressionMatch)
            {
                // The lock serialises the whole add-then-read sequence: registration writes one
                // entry into the owner component, then LastError and LastAddedVariable are read
                // back from that same component. Without the lock, a second caller's add could
                // overwrite those values between the write and the reads, and this call would
                // return the other caller's record.
                lock (_getDictionaryOperationLocker)
                {
                    // The owning component comes from the pattern-matched record, so the concrete
                    // name is registered with the component that holds the pattern, not with a
                    // fixed component.
                    IVCResult<IMWOADictionaryRecord> registrationResult = RegisterNewEntryAtOwnerCatalog(searchedEntryName, lookupResult.Value.Record.ComponentNameThisRecordBelongsTo);

                    if (!registrationResult.Succeeded)
                    {
                        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't register new entry!");
                        return Tuple.Create(result, "VC_CMD_RETDETAILS_INTERNAL_ERROR");
                    }

                    // A succeeded result with a null value means the component reported the symbol
                    // as unknown. That case maps to UNKNOWN_ELEMENT rather than INTERNAL_ERROR, so
                    // callers can tell a missing symbol apart from a failed registration.
                    if (registrationResult.Value == null)
                    {
                        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "dict element not registered, because it wasnt found!");
                        return Tuple.Create(result, "VC_CMD_RETDETAILS_UNKNOWN_ELEMENT");
                    }

                    matchedDictionaryRecord = registrationResult.Value;
                }
            }

            // Links are resolved after registration, so a freshly registered entry that is itself
            // a link is also followed.
            IVCResult<IMWOADictionaryRecord> resolveLinkResult = CheckAndResolveLinks(matchedDictionaryRecord);

            if (!resolveLinkResult.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Catalog entry {0} can't be read!", searchedEntryName);
                return Tuple.Create(result, "VC_CMD_RETDETAILS_INTERNAL_ERROR");
            }

            return Tuple.Create(resolveLinkResult, "VC_CMD_RET_SUCCESS");
        }

        /// <summary>
        /// Procedure to register a symbol name to OA for searching and reading
        /// </summary>
        /// <param name="newEntryName">
        /// Symbol name to add to dictionary
        /// </param>
        /// <param name="componentName">
        /// Name of companent where dict entry is located in
        /// </param>
        /// <returns>
        /// result with error information in case of falure, or with registered OI in case of success.
        /// </returns>
        IVCResult<IMWOADictionaryRecord> RegisterNewEntryAtOwnerCatalog(string newEntryName, string componentName)
        {
            IVCResult<IMWOADictionaryRecord> result = new VCResult<IMWOADictionaryRecord>();

            if (!RegisterEntryAtComponent(newEntryName, componentName))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Catalog entry {0} can't be registered!", newEntryName);
                return result;
            }

            // LastError is checked before LastAddedVariable is read, because after a rejected add
            // LastAddedVariable does not name the entry just requested.
            if (HasUnknownSymbolNameLastError(componentName))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "Can't register entry, element is unknown!");
                // Success with a null value is deliberate: the caller treats it as "element
                // unknown" and fails quietly instead of reporting an internal error.
                return new VCResult<IMWOADictionaryRecord>(null, true);
            }

            IVCResult<IMWOADictionaryRecord> getRecordResult = GetAccessPathByLastVariableAdded(componentName);

            if (!getRecordResult.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't register catalog entry to main dictionary!");
                return result;
            }

            return new VCResult<IMWOADictionaryRecord>(getRecordResult.Value, true);
        }

        /// <summary>
        /// Set symbol name to register to PLC
        /// </summary>
        /// <param name="entryName">
        /// Variable name to register
        /// </param>
        /// <param name="componentName">
        /// Name of component to register variable to.
        /// </param>
        /// <returns>
        /// Indication, whether procedure was successful.
        /// </returns>
        private bool RegisterEntryAtComponent(string entryName, string componentName)
        {
            // Empty or null names are rejected before any command is sent to the component, and
            // this is reported as a registration failure.
            if (string.IsNullOrEmpty(entryName) || string.IsNullOrEmpty(componentName))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Invalid input data!");
                return false;
            }

            MWPerformCommandTool performCommandRunner = new MWPerformCommandTool(_serviceProvider.ComponentService);

            // Sends the "AddCatalogEntry" command to the component, passing the entry name. A
            // false return stops registration before any values are read back.
            if(!performCommandRunner.SendPerformCommand("AddCatalogEntry", componentName, entryName))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't add catalog entry!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Procedure to check, whether the passed dict entry is a link onto other variable.
        /// If yes, target variable record will be read and returned, otherwise same dict entry
        /// is returned back.
        /// </summary>
        /// <param name="dictionaryRecord">
        /// Record to check (if link element or not)
        /// </param>
        /// <returns>
        /// Target element in case of link element, or even record user has passed initially.
        /// Procedure returns error message if something wents wrong.
        /// </returns>
        private IVCResult<IMWOADictionaryRecord> CheckAndResolveLinks(IMWOADictionaryRecord dictionaryRecord)
        {
            VCResult<IMWOADictionaryRecord> errorResult = new VCResult<IMWOADictionaryRecord>();

            if (dictionaryRecord == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid dictionary match!");
                return errorResult;
            }

            // A record that is not a link is returned as it is, wrapped as a success.
            IVCResult<IMWOADictionaryRecord> resolvedDictionaryRecord = new VCResult<IMWOADictionaryRecord>(dictionaryRecord, true);

            if (IsLinkElement(dictionaryRecord))
            {
                // The link is read from the component that owns the record, using the record's own
                // name, not the name the caller searched for.
                resolvedDictionaryRecord = ResolveLinkElement(dictionaryRecord.Name, dictionaryRecord.ComponentNameThisRecordBelongsTo);

                if (!resolvedDictionaryRecord.Succeeded)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't resolve link element!");
                    return errorResult;
                }
            }

            return resolvedDictionaryRecord;
        }

        //! <summary>
        //! Procedure to resolve dictionary link elements by
        //! returning target element
        //! </summary>
        //! <param name="entryName">
        //! Name of input link element
        //! </param>
        //! <param name="componentName">
        //! Name of component we want to read target element from
        //! </param>
        //! <returns>
        //! Target element record will be returned back when resolving
        //! was successful
        //! </returns>
        private IVCResult<IMWOADictionaryRecord> ResolveLinkElement(string entryName, string componentName)
        {
            IVCResult<IMWOADictionaryRecord> errorResult = new VCResult<IMWOADictionaryRecord>();

            if (string.IsNullOrEmpty(entryName) || string.IsNullOrEmpty(componentName))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid entry name!");
                return errorResult;
            }

            if ((_serviceProvider == null) || (_serviceProvider.DataDictionaryAccessService == null))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
                return errorResult;
            }

            // A link entry's value is the unique ID of its target, read as uint. Resolution
            // follows only one step: if the target is itself a link, it is returned as found.
            IVCResult<uint> idResult = _serviceProvider.DataDictionaryAccessService.GetValue<uint>(componentName, entryName);

            if (!idResult.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid entry name!");
                return errorResult;
            }

            IVCResult<IMWOADictionaryRecord> entryResult = _serviceProvider.DataDictionaryAccessService.GetRecordByUniqueID(idResult.Value);

            if (!entryResult.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't resolve link target!");
                return errorResult;
            }

            return entryResult;
        }

        //! <summary>
        //! Procedure to check whether symbol name is accessed with a link symbol
        //! name or not
        //! </summary>
        //! <param name="dictionaryRecord">
        //! Record to check
        //! </param>
        //! <returns>
        //! Indication, whether provided symbol name is a link element
        //! </returns>
        private bool IsLinkElement(IMWOADictionaryRecord dictionaryRecord)
        {
            if (dictionaryRecord == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid dictionary record to check!");
                return false;
            }

            // Only the LINK source counts as a link; every other source is returned unchanged by
            // CheckAndResolveLinks.
            return (MWOASourceEnum.MWOASourceEnum_LINK == dictionaryRecord.Source);
        }

        //! <summary>
        //! Procedure to check, whether PLC variable with given 
        //! component name has last error read bit set to indicate, that
        //! given symbol name is unknown
        //! </summary>
        //! <param name="componentName">
        //! Name of component to check
        //! </param>
        //! <returns>
        //! Indication, whether given symbol name is known or not.
        //! This is needed to finetune symbol register operation in order
        //! to fail silently when symbol name is not known.
        //! </returns>
        private bool HasUnknownSymbolNameLastError(string componentName)
        {
            const string lastErrorSymbol = "LastError";
            IVCResult<sbyte> symbolenginePLCErrorResult = _serviceProvider.DataDictionaryAccessService.GetValue<sbyte>(componentName, lastErrorSymbol);

            // If LastError can't be read, the method returns false and does not report an unknown
            // symbol. Registration then continues, and the read of LastAddedVariable decides the
            // outcome.
            if (!symbolenginePLCErrorResult.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't read {0}", lastErrorSymbol);
                return false;
            }

            // The record is unknown only when LastError equals this value exactly. Any other
            // nonzero code is not treated as unknown here, and the method goes on to read
            // LastAddedVariable.
            const int unknownSymbolNameError = 0x00000004;
            return (unknownSymbolNameError == symbolenginePLCErrorResult.Value);
        }

        //! <summary>
        //! Procedure to read dictionary entry by last variable added
        //! e.g. to read just added variable, when variable is added
        //! to symbolengine component
        //! </summary>
        //! <param name="componentName">
        //! Name of component to read last value for
        //! </param>
        //! <returns>
        //! Record of last element added
        //! </returns>
        private IVCResult<IMWOADictionaryRecord> GetAccessPathByLastVariableAdded(string componentName)
        {
            IVCResult<IMWOADictionaryRecord> result = new VCResult<IMWOADictionaryRecord>();

            if (_serviceProvider?.DataDictionaryAccessService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service(s)!");
                return result;
            }

            const string lastAddedVariable = "LastAddedVariable";
            IVCResult<uint> lastAddedElement = _serviceProvider.DataDictionaryAccessService.GetValue<uint>(componentName, lastAddedVariable);

            if (!lastAddedElement.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't read {0}", lastAddedVariable);
                return result;
            }

            // LastAddedVariable holds the unique ID of the entry just added. The record is fetched
            // by that ID, so it is the registered entry and not the pattern record.
            return _serviceProvider.DataDictionaryAccessService.GetRecordByUniqueID(lastAddedElement.Value);
        }
    }
}
