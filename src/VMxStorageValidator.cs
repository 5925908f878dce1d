/*
 * Checks whether a file is a structured storage file by calling the native StgIsStorageFile
 * wrapper and treating only an S_OK result as valid.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    internal class VMxStorageValidator: IMWStorageValidator
    {
        public VMxStorageValidator()
        {
        }

        public bool ValidateFile(string filePath)
        {
            int resultCode = 0;
            resultCode = VMxNativeStorageFileWrapper.StgIsStorageFile(filePath);
            if (resultCode == (int)EnumVMxNativeStorageResultHresult.S_OK)
            {
                return true;
            }
            // Any other code is traced with its value and reported as false.
            VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "StgIsStorageFile (code=%d) failed!", resultCode);            
            return false;
        }
    }
}
