/*
 * Holds an event ticket together with its payload and formats both into one culture-independent
 * line of text.
 */
using System.Globalization;

using Siemens.SAF.Libraries.Infrastructure.BTrace;

using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualPlatform.Middleware
{
	/// <summary>
	/// Event container.
	/// </summary>
	public class VMxEventData : IMWEventData
	{
		public IMWEventTicket Ticket { get; set; }
		public IVMxEventV1 Data { get; set; }

		#region Methods
		public override string ToString()
		{
			// A null Ticket prints as empty text, but Data is dereferenced directly, so ToString
			// throws when Data is null.
			return string.Format(CultureInfo.InvariantCulture, "VMxEventData: Ticket={0}, Data={1}", Ticket, Data.ToString());
		}
		#endregion
	}
}
