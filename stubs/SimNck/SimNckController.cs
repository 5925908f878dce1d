// Stand-in for the NC kernel ("simNCK") of the virtual machine: the managed simulation
// component that the middleware loads through MEF. It simulates no machine; it owns the
// catalog NCK_CATALOG with the variables the jobs read back and the NCU's catalog NCU_CATALOG
// with the path of its memory card (the folder card/ of the backend), answers the perform commands,
// raises the controller events and keeps its machine variables in the project file.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.SimNck
{
    /// <summary>
    /// The NC kernel. Life cycle: Load, FctRegisterCallback, FctSetup (makes the catalogs, so that
    /// the middleware can open it on OwnershipGranted), FctStart, FctLoadCommand, FctBoot (raises
    /// NcuIsStarted, then MachineParChangedAkn), FctExecute each scheduler cycle, FctShutdown
    /// (raises MachineParUnderChangedAkn, then NcuIsStopped), FctStop, FctTeardown (closes the
    /// catalog), Unload. Thread-safe: the scheduler, the event thread and OA commands call in.
    /// </summary>
    [Export(typeof(IMWManagedController))]
    public sealed class SimNckController : IMWManagedController
    {
        /// <summary>Name of the component in vmxbackend.xml; owner of the catalog's records.</summary>
        public const string ComponentName = "simNCK";

        /// <summary>Name of the catalog's memory-mapped file (catalogs/catalog in vmxbackend.xml).</summary>
        public const string CatalogName = "NCK_CATALOG";

        /// <summary>Unique ids of the records: this base plus the record's index (below 0x80000000).</summary>
        public const uint UniqueIdBase = 0x00100000;

        /// <summary>The NCU's catalog (component "NCU" in vmxbackend.xml) and its one entry, the
        /// memory card folder; the card is the folder card/ beside the backend's bin/.</summary>
        public const string NcuComponentName = "NCU";
        public const string NcuCatalogName = "NCU_CATALOG";
        public const string CardPathEntryName = "CardPath";
        private const uint NcuUniqueIdBase = 0x00200000;

        /// <summary>The middleware's dynamic catalog (VMxOACommService) that holds WriteNumericDataValue.</summary>
        private const string MailboxCatalogName = "OA_SVCC";
        private const string MailboxEntryName = "WriteNumericDataValue";

        /// <summary>Storage and stream of the machine variables in the project's compound file.</summary>
        private const string ProjectStorageName = "simNCK";
        private const string ProjectStreamName = "MachineData";

        private const uint RecordCapacity = 256;

        private readonly object _syncRoot = new object();
        private readonly Dictionary<string, SimNckRecord> _records = new Dictionary<string, SimNckRecord>();
        private readonly HashSet<string> _jobLists = new HashSet<string>();
        private SimNckEventSender _eventSender;
        private SimNckCatalog _catalog;
        private SimNckCatalog _ncuCatalog;
        private uint _controllerId;
        private bool _loaded;
        private bool _booted;
        private bool _firstCycleAfterBoot;

        #region IMWComponentAdministration

        /// <summary>
        /// Nothing to bind for a managed part; marks the component as loaded.
        /// </summary>
        public bool Load()
        {
            lock (_syncRoot)
            {
                _loaded = true;
                return true;
            }
        }

        /// <summary>
        /// Closes what is still open; may be called more than once.
        /// </summary>
        public bool Unload()
        {
            lock (_syncRoot)
            {
                CloseCatalog();
                _eventSender = null;
                _loaded = false;
                return true;
            }
        }

        #endregion

        #region IMWComponentAccess life cycle

        /// <summary>
        /// Binds the event callback.
        /// </summary>
        public bool FctRegisterCallback(IMWComponentEventSender componentEventSender)
        {
            SimNckEventSender sender = SimNckEventSender.Bind(componentEventSender);
            if (sender == null)
            {
                return false;
            }

            lock (_syncRoot)
            {
                _eventSender = sender;
                return true;
            }
        }

        /// <summary>
        /// Takes the controller id and makes the catalog with its initial records and default
        /// values.
        /// </summary>
        public bool FctSetup(uint controllerId)
        {
            lock (_syncRoot)
            {
                if (!_loaded)
                {
                    SLBTracer.Trace(BTraceLevel.Err, "simNCK: setup before load!");
                    return false;
                }

                CloseCatalog();
                _controllerId = controllerId;
                _catalog = SimNckCatalog.Create(CatalogName, RecordCapacity, SimNckVariables.SlotCount * SimNckVariables.SlotSize);
                if (_catalog == null)
                {
                    return false;
                }

                foreach (Tuple<string, VMxOADataTypeEnum, VMxOAAccessEnum, int> initial in SimNckVariables.InitialRecords)
                {
                    if (!AddRecord(initial.Item1, initial.Item2, initial.Item3, initial.Item4).HasValue)
                    {
                        CloseCatalog();
                        return false;
                    }
                }

                ResetMachineVariables();
                if (!CreateNcuCatalog())
                {
                    CloseCatalog();
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Closes the catalogs and forgets the job lists.
        /// </summary>
        public bool FctTeardown()
        {
            lock (_syncRoot)
            {
                CloseCatalog();
                return true;
            }
        }

        /// <summary>
        /// Starts the kernel; needs the catalog (FctSetup).
        /// </summary>
        public bool FctStart()
        {
            lock (_syncRoot)
            {
                if (_catalog == null)
                {
                    SLBTracer.Trace(BTraceLevel.Err, "simNCK: start before setup!");
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Stops the kernel; nothing to do, it keeps its variables.
        /// </summary>
        public bool FctStop()
        {
            return true;
        }

        /// <summary>
        /// Boots the kernel: the cycle counter starts at 0; the first cycle reports boot and
        /// communication ready. Raises NcuIsStarted and MachineParChangedAkn (ready for tool-data
        /// registration).
        /// </summary>
        public bool FctBoot()
        {
            lock (_syncRoot)
            {
                if (_catalog == null || _eventSender == null)
                {
                    SLBTracer.Trace(BTraceLevel.Err, "simNCK: boot before setup or without event callback!");
                    return false;
                }

                if (_booted)
                {
                    return true;
                }

                WriteSlot(SimNckVariables.CycleCounter, 0UL);
                WriteSlot(SimNckVariables.Events, 0UL);
                _booted = true;
                _firstCycleAfterBoot = true;
            }

            RaiseEvents(VMxEventTypeEnum.NcuIsStarted, VMxEventTypeEnum.MachineParChangedAkn);
            return true;
        }

        /// <summary>
        /// Shuts the kernel down; raises MachineParUnderChangedAkn and NcuIsStopped.
        /// </summary>
        public bool FctShutdown()
        {
            lock (_syncRoot)
            {
                if (!_booted)
                {
                    return true;
                }

                _booted = false;
                WriteSlot(SimNckVariables.Events, 0UL);
            }

            RaiseEvents(VMxEventTypeEnum.MachineParUnderChangedAkn, VMxEventTypeEnum.NcuIsStopped);
            return true;
        }

        /// <summary>
        /// One interpolation cycle: counts it (CycleCounter) and publishes the cycle's event bits
        /// (Events: IPO every cycle, boot and communication ready in the first cycle after boot).
        /// </summary>
        public bool FctExecute()
        {
            lock (_syncRoot)
            {
                if (!_booted || _catalog == null)
                {
                    SLBTracer.Trace(BTraceLevel.Err, "simNCK: execute while not booted!");
                    return false;
                }

                ulong cycles = (ulong)ReadSlot(SimNckVariables.CycleCounter);
                WriteSlot(SimNckVariables.CycleCounter, unchecked(cycles + 1));
                ulong events = VMxOAEvents.VMXOA_EVENT_NCK_IPO;
                if (_firstCycleAfterBoot)
                {
                    events |= VMxOAEvents.VMXOA_EVENT_NCK_BOOT_READY | VMxOAEvents.VMXOA_EVENT_NCK_COMMUNICATION_READY;
                    _firstCycleAfterBoot = false;
                }
                WriteSlot(SimNckVariables.Events, events);
                return true;
            }
        }

        #endregion

        #region Perform commands

        /// <summary>
        /// Carries out the commands of a perform-command list in order
        /// (&lt;commands&gt;&lt;command name parameterCount parameter1 parameter2 parameter3/&gt;...).
        /// After each command LastError holds its result and LastErrorData the position (from 1)
        /// of a failing command; the first failure ends the list and the call returns false.
        /// AddCatalogEntry of an unknown name is the exception: it reports LastError 4 and
        /// succeeds, as the middleware reads the answer from the entries.
        /// </summary>
        public bool FctPerformCommand(string xmlCommand)
        {
            List<Tuple<string, string[]>> commands = ParseCommands(xmlCommand);
            if (commands == null)
            {
                return false;
            }

            var events = new List<VMxEventTypeEnum>();
            bool result = true;
            lock (_syncRoot)
            {
                if (_catalog == null)
                {
                    SLBTracer.Trace(BTraceLevel.Err, "simNCK: perform command before setup!");
                    return false;
                }

                for (int i = 0; i < commands.Count; i++)
                {
                    SimNckErrorCode error = Perform(commands[i].Item1, commands[i].Item2, events);
                    WriteSlot(SimNckVariables.LastError, (sbyte)error);
                    WriteSlot(SimNckVariables.LastErrorData, error == SimNckErrorCode.None ? 0 : i + 1);
                    if (error != SimNckErrorCode.None)
                    {
                        SLBTracer.Text(BTraceLevel.Wrn, "simNCK: command {0} failed: {1}", commands[i].Item1, error);
                    }
                    if (error != SimNckErrorCode.None && !(error == SimNckErrorCode.UnknownSymbol && commands[i].Item1 == "AddCatalogEntry"))
                    {
                        result = false;
                        break;
                    }
                }
            }

            RaiseEvents(events.ToArray());
            return result;
        }

        /// <summary>
        /// One command; events to raise (after the lock is left) are added to the list.
        /// </summary>
        private SimNckErrorCode Perform(string name, string[] parameters, List<VMxEventTypeEnum> events)
        {
            switch (name)
            {
                case "ReadNumericData":
                    return parameters.Length < 2 ? SimNckErrorCode.InvalidParameter : ReadNumericData(parameters[0], parameters[1]);
                case "WriteNumericData":
                    return parameters.Length < 2 ? SimNckErrorCode.InvalidParameter : WriteNumericData(parameters[0], parameters[1], events);
                case "AddCatalogEntry":
                    return parameters.Length < 1 ? SimNckErrorCode.InvalidParameter : AddCatalogEntry(parameters[0]);
                case "SetTimeout":
                    return StoreNumber(SimNckVariables.Timeout, parameters, false);
                case "RegisterForeignProcessID":
                    return StoreNumber(SimNckVariables.ForeignProcessId, parameters, true);
                case "RegisterForToolDataChange":
                    return StoreNumber(SimNckVariables.ToolDataChangeArea, parameters, true);
                case "UnregisterFromToolDataChange":
                    WriteSlot(SimNckVariables.ToolDataChangeArea, 0u);
                    return SimNckErrorCode.None;
                case "UploadToolData":
                    return parameters.Length < 1 ? SimNckErrorCode.InvalidParameter : UploadToolData(parameters[0]);
                case "RegisterJobList":
                case "UnregisterJobList":
                    if (parameters.Length < 1)
                    {
                        return SimNckErrorCode.InvalidParameter;
                    }
                    if (name == "RegisterJobList")
                    {
                        _jobLists.Add(parameters[0]);
                    }
                    else
                    {
                        _jobLists.Remove(parameters[0]);
                    }
                    WriteSlot(SimNckVariables.JobListCount, (uint)_jobLists.Count);
                    return SimNckErrorCode.None;
                case "VCEvent":
                    // An event of another controller (type, lParam, wParam); the kernel has no
                    // reaction to any of them, it only checks the numbers.
                    return parameters.Length < 3 || parameters.Take(3).Any(p => !TryParseUInt(p, out _))
                        ? SimNckErrorCode.InvalidParameter : SimNckErrorCode.None;
                case "ResetShmSection":
                    foreach (string entry in new[] { SimNckVariables.LastAddedVariable, SimNckVariables.Events, SimNckVariables.ReadNumericDataResult })
                    {
                        SimNckRecord record = _records[entry];
                        _catalog.WriteValue(record.DataType, record.Offset, Activator.CreateInstance(SimNckNumericWord.ClrType(record.DataType)));
                    }
                    return SimNckErrorCode.None;
                default:
                    return SimNckErrorCode.UnknownCommand;
            }
        }

        /// <summary>
        /// Puts the value of the entry into ReadNumericDataResult, as a word of the given type.
        /// </summary>
        private SimNckErrorCode ReadNumericData(string entryName, string typeName)
        {
            VMxOADataTypeEnum wordType;
            if (!SimNckNumericWord.TryParseType(typeName, out wordType))
            {
                return SimNckErrorCode.InvalidParameter;
            }

            SimNckRecord entry = ResolveEntry(entryName);
            if (entry == null)
            {
                return SimNckErrorCode.UnknownSymbol;
            }

            ulong word;
            if (!SimNckNumericWord.TryToWord(_catalog.ReadValue(entry.DataType, entry.Offset), wordType, out word))
            {
                return SimNckErrorCode.ValueDoesNotFit;
            }

            WriteSlot(SimNckVariables.ReadNumericDataResult, word);
            return SimNckErrorCode.None;
        }

        /// <summary>
        /// Stores the word that the middleware left in its mailbox (OA_SVCC, WriteNumericDataValue),
        /// read as the given type, into the entry. A changed tool offset raises
        /// MachineParChangedNewValues while tool-data changes are registered.
        /// </summary>
        private SimNckErrorCode WriteNumericData(string entryName, string typeName, List<VMxEventTypeEnum> events)
        {
            VMxOADataTypeEnum wordType;
            if (!SimNckNumericWord.TryParseType(typeName, out wordType))
            {
                return SimNckErrorCode.InvalidParameter;
            }

            SimNckRecord entry = ResolveEntry(entryName);
            if (entry == null)
            {
                return SimNckErrorCode.UnknownSymbol;
            }
            if (entry.Access != VMxOAAccessEnum.ReadWrite)
            {
                return SimNckErrorCode.ReadOnly;
            }

            ulong word;
            using (SimNckCatalog mailbox = SimNckCatalog.OpenExisting(MailboxCatalogName))
            {
                SimNckRecord mailboxEntry;
                if (mailbox == null || !mailbox.TryFindRecord(MailboxEntryName, out mailboxEntry) || mailboxEntry.DataType != VMxOADataTypeEnum.UnsignedInt64)
                {
                    return SimNckErrorCode.NoMailbox;
                }
                word = (ulong)mailbox.ReadValue(VMxOADataTypeEnum.UnsignedInt64, mailboxEntry.Offset);
            }

            object value;
            if (!SimNckNumericWord.TryFromWord(word, wordType, entry.DataType, out value))
            {
                return SimNckErrorCode.ValueDoesNotFit;
            }

            object before = _catalog.ReadValue(entry.DataType, entry.Offset);
            _catalog.WriteValue(entry.DataType, entry.Offset, value);
            int slot = (int)((entry.Offset - _catalog.ValueAreaOffset) / SimNckVariables.SlotSize);
            if (SimNckVariables.IsToolDataSlot(slot) && !value.Equals(before) && _booted && (uint)ReadSlot(SimNckVariables.ToolDataChangeArea) != 0)
            {
                events.Add(VMxEventTypeEnum.MachineParChangedNewValues);
            }
            return SimNckErrorCode.None;
        }

        /// <summary>
        /// Adds the record of a variable that a pattern record stands for and reports its id in
        /// LastAddedVariable; a name the kernel does not have gives UnknownSymbol.
        /// </summary>
        private SimNckErrorCode AddCatalogEntry(string entryName)
        {
            SimNckRecord existing;
            if (_records.TryGetValue(entryName, out existing))
            {
                WriteSlot(SimNckVariables.LastAddedVariable, existing.UniqueId);
                return SimNckErrorCode.None;
            }

            int slot;
            bool isToolData;
            if (!SimNckVariables.TryGetFamilySlot(entryName, out slot, out isToolData))
            {
                return SimNckErrorCode.UnknownSymbol;
            }

            uint? uniqueId = AddRecord(entryName, VMxOADataTypeEnum.Double, VMxOAAccessEnum.ReadWrite, slot);
            if (!uniqueId.HasValue)
            {
                return SimNckErrorCode.CatalogFull;
            }

            WriteSlot(SimNckVariables.LastAddedVariable, uniqueId.Value);
            return SimNckErrorCode.None;
        }

        /// <summary>
        /// Stores the unsigned number of the first parameter in a kernel entry.
        /// </summary>
        private SimNckErrorCode StoreNumber(string entryName, string[] parameters, bool mustBePositive)
        {
            uint number;
            if (parameters.Length < 1 || !TryParseUInt(parameters[0], out number) || (mustBePositive && number == 0))
            {
                return SimNckErrorCode.InvalidParameter;
            }

            WriteSlot(entryName, number);
            return SimNckErrorCode.None;
        }

        /// <summary>
        /// Writes the tool offsets as a TO_INI part program: one line $TC_DPp[t,d]=value for every
        /// offset that is not 0, between CHANDATA(1) and M17.
        /// </summary>
        private SimNckErrorCode UploadToolData(string destination)
        {
            var text = new StringBuilder();
            text.Append("; TO_INI of simNCK\r\nCHANDATA(1)\r\n");
            foreach (Tuple<string, int> variable in SimNckVariables.MachineVariables.Where(v => SimNckVariables.IsToolDataSlot(v.Item2)))
            {
                double value = (double)_catalog.ReadValue(VMxOADataTypeEnum.Double, SlotOffset(variable.Item2));
                if (value != 0.0)
                {
                    text.Append('$').Append(variable.Item1.Substring("NCK.".Length)).Append('=')
                        .Append(value.ToString("R", CultureInfo.InvariantCulture)).Append("\r\n");
                }
            }
            text.Append("M17\r\n");

            try
            {
                File.WriteAllText(destination, text.ToString(), Encoding.ASCII);
                return SimNckErrorCode.None;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                SLBTracer.Text(BTraceLevel.Err, "simNCK: can't write tool data to {0}: {1}", destination, e.Message);
                return SimNckErrorCode.FileError;
            }
        }

        #endregion

        #region Project file

        /// <summary>
        /// Writes the machine variables (one "name=value" line each, UTF-8) into the stream
        /// simNCK/MachineData of the project's compound file; the middleware's own storage SVCC
        /// is left alone.
        /// </summary>
        public bool FctSaveCommand(string compoundFilePath)
        {
            byte[] data;
            lock (_syncRoot)
            {
                if (_catalog == null)
                {
                    SLBTracer.Trace(BTraceLevel.Err, "simNCK: save before setup!");
                    return false;
                }

                var text = new StringBuilder();
                foreach (Tuple<string, int> variable in SimNckVariables.MachineVariables)
                {
                    double value = (double)_catalog.ReadValue(VMxOADataTypeEnum.Double, SlotOffset(variable.Item2));
                    text.Append(variable.Item1).Append('=').Append(value.ToString("R", CultureInfo.InvariantCulture)).Append('\n');
                }
                data = Encoding.UTF8.GetBytes(text.ToString());
            }

            IVCCompoundFileHelper file = new VCCompoundFileHelper();
            if (!file.OpenCompoundFile(compoundFilePath, false))
            {
                return false;
            }

            try
            {
                IVCResult<IVCCFStorageHelper> root = file.OpenRootStorage();
                IVCResult<IVCCFStorageHelper> storage = root.Succeeded ? root.Value.OpenOrCreateStorageForWriting(ProjectStorageName) : root;
                if (!storage.Succeeded)
                {
                    return false;
                }

                IVCResult<IVCCFStreamHelper> stream = storage.Value.GetStream(ProjectStreamName);
                if (!stream.Succeeded)
                {
                    stream = storage.Value.AddStream(ProjectStreamName);
                }

                return stream.Succeeded && stream.Value.SetData(data) && file.Commit(false);
            }
            finally
            {
                file.Close();
            }
        }

        /// <summary>
        /// Sets the machine variables to their defaults, then to the values of the project file's
        /// stream simNCK/MachineData when there is one (a new project has none). Names the kernel
        /// does not know are skipped; a line that is not "name=number" fails the load.
        /// </summary>
        public bool FctLoadCommand(string compoundFilePath)
        {
            string text = null;
            IVCCompoundFileHelper file = new VCCompoundFileHelper();
            if (!file.OpenCompoundFile(compoundFilePath, true))
            {
                return false;
            }

            try
            {
                IVCResult<IVCCFStorageHelper> root = file.OpenRootStorage();
                if (!root.Succeeded)
                {
                    return false;
                }

                IVCResult<IVCCFStorageHelper> storage = root.Value.GetStorage(ProjectStorageName);
                IVCResult<IVCCFStreamHelper> stream = storage.Succeeded ? storage.Value.GetStream(ProjectStreamName) : null;
                if (stream != null && stream.Succeeded)
                {
                    IVCResult<byte[]> data = stream.Value.GetData();
                    if (!data.Succeeded)
                    {
                        return false;
                    }
                    text = Encoding.UTF8.GetString(data.Value);
                }
            }
            finally
            {
                file.Close();
            }

            Dictionary<string, int> slots = SimNckVariables.MachineVariables.ToDictionary(v => v.Item1, v => v.Item2);
            lock (_syncRoot)
            {
                if (_catalog == null)
                {
                    SLBTracer.Trace(BTraceLevel.Err, "simNCK: load before setup!");
                    return false;
                }

                ResetMachineVariables();
                if (text == null)
                {
                    SLBTracer.Trace(BTraceLevel.Inf, "simNCK: project has no machine data, defaults kept.");
                    return true;
                }

                foreach (string line in text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int separator = line.IndexOf('=');
                    double value;
                    if (separator <= 0 || !double.TryParse(line.Substring(separator + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    {
                        SLBTracer.Text(BTraceLevel.Err, "simNCK: invalid machine data line \"{0}\"!", line);
                        return false;
                    }

                    int slot;
                    if (!slots.TryGetValue(line.Substring(0, separator), out slot))
                    {
                        SLBTracer.Text(BTraceLevel.Wrn, "simNCK: unknown machine variable \"{0}\" skipped.", line.Substring(0, separator));
                        continue;
                    }
                    _catalog.WriteValue(VMxOADataTypeEnum.Double, SlotOffset(slot), value);
                }
                return true;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Parses the perform-command list; null when it is not one.
        /// </summary>
        private static List<Tuple<string, string[]>> ParseCommands(string xmlCommand)
        {
            var document = new XmlDocument();
            try
            {
                document.LoadXml(xmlCommand ?? string.Empty);
            }
            catch (XmlException e)
            {
                SLBTracer.Text(BTraceLevel.Err, "simNCK: perform command is no XML: {0}", e.Message);
                return null;
            }

            if (document.DocumentElement == null || document.DocumentElement.Name != "commands")
            {
                SLBTracer.Trace(BTraceLevel.Err, "simNCK: perform command without <commands>!");
                return null;
            }

            var commands = new List<Tuple<string, string[]>>();
            foreach (XmlElement command in document.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "command"))
            {
                int count;
                if (!int.TryParse(command.GetAttribute("parameterCount"), NumberStyles.None, CultureInfo.InvariantCulture, out count))
                {
                    count = 3;
                }
                string[] parameters = Enumerable.Range(1, Math.Min(count, 3))
                                                .Select(i => command.GetAttribute("parameter" + i.ToString(CultureInfo.InvariantCulture)))
                                                .TakeWhile(p => !string.IsNullOrEmpty(p))
                                                .ToArray();
                commands.Add(Tuple.Create(command.GetAttribute("name"), parameters));
            }
            return commands;
        }

        private static bool TryParseUInt(string text, out uint number)
        {
            return uint.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out number);
        }

        /// <summary>
        /// The exact record of an entry, or (not yet added) the member of a variable family.
        /// </summary>
        private SimNckRecord ResolveEntry(string entryName)
        {
            SimNckRecord record;
            if (!string.IsNullOrEmpty(entryName) && !entryName.StartsWith("^", StringComparison.Ordinal) && _records.TryGetValue(entryName, out record))
            {
                return record;
            }

            int slot;
            bool isToolData;
            return SimNckVariables.TryGetFamilySlot(entryName, out slot, out isToolData)
                ? new SimNckRecord(entryName, 0, VMxOADataTypeEnum.Double, VMxOAAccessEnum.ReadWrite, SlotOffset(slot))
                : null;
        }

        /// <summary>
        /// Adds a record whose value is in the given slot; its unique id, or null when the
        /// table is full.
        /// </summary>
        private uint? AddRecord(string name, VMxOADataTypeEnum dataType, VMxOAAccessEnum access, int slot)
        {
            var record = new SimNckRecord(name, UniqueIdBase + _catalog.RecordCount, dataType, access, SlotOffset(slot));
            if (!_catalog.AddRecord(record, ComponentName))
            {
                return null;
            }

            _records[name] = record;
            return record.UniqueId;
        }

        private uint SlotOffset(int slot)
        {
            return _catalog.ValueAreaOffset + (uint)(slot * SimNckVariables.SlotSize);
        }

        private object ReadSlot(string entryName)
        {
            SimNckRecord record = _records[entryName];
            return _catalog.ReadValue(record.DataType, record.Offset);
        }

        private void WriteSlot(string entryName, object value)
        {
            SimNckRecord record = _records[entryName];
            _catalog.WriteValue(record.DataType, record.Offset, value);
        }

        /// <summary>
        /// All machine variables to their defaults (0, MD10050 2 ms).
        /// </summary>
        private void ResetMachineVariables()
        {
            foreach (Tuple<string, int> variable in SimNckVariables.MachineVariables)
            {
                _catalog.WriteValue(VMxOADataTypeEnum.Double, SlotOffset(variable.Item2), 0.0);
            }
            WriteSlot(SimNckVariables.SysClockCycleTime, SimNckVariables.DefaultSysClockCycleTime);
        }

        /// <summary>
        /// Makes the NCU's catalog with the String entry CardPath, the memory card folder (made
        /// when missing).
        /// </summary>
        private bool CreateNcuCatalog()
        {
            string cardPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(SimNckController).Assembly.Location), "..", "card"));
            try
            {
                Directory.CreateDirectory(cardPath);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                SLBTracer.Text(BTraceLevel.Err, "simNCK: can't make the memory card {0}: {1}", cardPath, e.Message);
                return false;
            }

            _ncuCatalog = SimNckCatalog.Create(NcuCatalogName, 1, SimNckCatalog.StringSize);
            if (_ncuCatalog == null)
            {
                return false;
            }

            var record = new SimNckRecord(CardPathEntryName, NcuUniqueIdBase, VMxOADataTypeEnum.String, VMxOAAccessEnum.Read, _ncuCatalog.ValueAreaOffset);
            return _ncuCatalog.AddRecord(record, NcuComponentName) && _ncuCatalog.WriteString(record.Offset, cardPath);
        }

        private void CloseCatalog()
        {
            _catalog?.Dispose();
            _catalog = null;
            _ncuCatalog?.Dispose();
            _ncuCatalog = null;
            _records.Clear();
            _jobLists.Clear();
            _booted = false;
        }

        /// <summary>
        /// Sends events through the registered callback, outside the lock: the middleware may
        /// call back into the kernel while it handles them.
        /// </summary>
        private void RaiseEvents(params VMxEventTypeEnum[] events)
        {
            SimNckEventSender sender;
            uint controllerId;
            lock (_syncRoot)
            {
                sender = _eventSender;
                controllerId = _controllerId;
            }

            foreach (VMxEventTypeEnum eventType in events)
            {
                if (sender == null)
                {
                    SLBTracer.Text(BTraceLevel.Err, "simNCK: no event callback, event {0} not sent!", eventType);
                    continue;
                }
                sender.Send(controllerId, eventType, 0, 0);
            }
        }

        #endregion
    }
}
