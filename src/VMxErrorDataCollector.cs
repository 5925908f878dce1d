/*
 * Stores error data objects under uint ids drawn from a ticket dispenser, so a caller holds only
 * the id and can fetch the object later. InsertErrorData draws an id, rejects a failed draw or id
 * 0, and files the object under that id. GetErrorData hands the id back to the dispenser, then
 * looks up the object and removes it from the dictionary.
 */
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using System;
using System.Collections.Generic;
using Siemens.SAF.Libraries.Infrastructure.BTrace;


namespace Siemens.VirtualPlatform.Middleware
{
	public class VMxErrorDataCollector : IMWInsertErrorData
	{
		// insert an error data object
		public IVCResult<uint> InsertErrorData(object errorData)
		{
			if (errorData == null)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "no error data!");
				// Every rejection in this class returns a default-constructed VCResult instead of
				// a value.
				return new VCResult<uint>();
			}

			IVCResult<uint> result = _ticketDispenser.GetTicket();
			if (!result.Succeeded)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "can't get ticket!");
				return new VCResult<uint>();
			}

			uint ticketId = result.Value;
			// Id 0 counts as invalid here and in GetErrorData, so nothing is ever stored under it.
			if (ticketId == 0)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "invalid ticket!");
				return new VCResult<uint>();
			}

			_errorDataDictionary.Add(ticketId, errorData);
			return new VCResult<uint>(ticketId, true);
		}


		// get the error data object depending on the ticket
		public IVCResult<object> GetErrorData(uint tickeId)
		{
			if (tickeId == 0)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "invalid ticket!");
				return new VCResult<object>();
			}

			// The id is handed back before the lookup, so this happens even when no data is stored
			// under it.
			if (!_ticketDispenser.ReturnTicket(tickeId))
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "invalid ticket!");
				return new VCResult<object>();
			}

			if (!_errorDataDictionary.ContainsKey(tickeId))
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "no error data available!");
				return new VCResult<object>();
			}

			var errorData = new object();
			try
			{
				_errorDataDictionary.TryGetValue(tickeId, out errorData);
				// Removing the entry means each stored object can be retrieved only once.
				_errorDataDictionary.Remove(tickeId);
			}
			catch (ArgumentNullException)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "GetErrorData -> can't get ticket value!");
				return new VCResult<object>();
			}

			return new VCResult<object>(errorData, true);
		}

		// data members
		private VCDictionary<uint, object> _errorDataDictionary = new VCDictionary<uint, object>();
		private IMWTicketDispenser _ticketDispenser = new VMxTicketDispenser();
	}	// class
}	// namespace
