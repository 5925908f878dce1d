/*
 * Holds one action read from procedure XML: the target module, the function to call and its raw
 * parameter XML, with a culture-invariant text form.
 */
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using System.Globalization;

namespace Siemens.VirtualPlatform.Middleware
{
    public class VMxXmlAction : IMWXmlAction
    {
        public string ModuleName { get; set; }
        public string Function { get; set; }
        public string FunctionParameter { get; set; }
        public VMxXmlAction()
        {
        }
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "VCXmlAction: ModuleName={0}, Function={1}, FunctionParameter={2}", ModuleName, Function, FunctionParameter);
        }
    }
}
