using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// What VMxXmlSchedulerSettingReader read from the scheduling part of vmxbackend.xml. A failed
    /// read has the strategy Undefined and no elements.
    /// </summary>
    public class VMxXmlSchedulerSettingReaderResult
    {
        /// <summary>
        /// A failed read.
        /// </summary>
        public VMxXmlSchedulerSettingReaderResult()
            : this(false, MWSchedulerStrategyEnum.Undefined, new VMxXmlSchedulingElementContainer())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VMxXmlSchedulerSettingReaderResult"/> class.
        /// </summary>
        /// <param name="succeeded">Whether the settings were read and are valid</param>
        /// <param name="schedulingStrategy">The configured strategy</param>
        /// <param name="xmlSchedulingElements">The configured module entries</param>
        public VMxXmlSchedulerSettingReaderResult(bool succeeded, MWSchedulerStrategyEnum schedulingStrategy, VMxXmlSchedulingElementContainer xmlSchedulingElements)
        {
            Succeeded = succeeded;
            SchedulingStrategy = schedulingStrategy;
            XmlSchedulingElements = xmlSchedulingElements;
        }

        /// <summary>
        /// Gets whether the settings were read and are valid.
        /// </summary>
        public bool Succeeded { get; private set; }

        /// <summary>
        /// Gets the configured scheduling strategy.
        /// </summary>
        public MWSchedulerStrategyEnum SchedulingStrategy { get; private set; }

        /// <summary>
        /// Gets the configured module entries, in file order.
        /// </summary>
        public VMxXmlSchedulingElementContainer XmlSchedulingElements { get; private set; }
    }
}
