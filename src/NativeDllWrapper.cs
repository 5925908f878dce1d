/*
 * Loads a native library from a file path and exposes its exported lifecycle, command, load/save
 * and callback-registration functions as managed methods that return bool. Load opens the library
 * and turns each export, looked up by name, into a cached cdecl delegate through
 * GetDelegateForFunctionPointer. Unload or Dispose releases the library again. Each Fct method
 * checks its cached delegate, traces an error and returns false when it is null, and otherwise
 * reports success only when the native function returns 0. Load must run before any Fct method
 * does real work, and after Unload every Fct method returns false.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using System;
using System.Runtime.InteropServices;

namespace Siemens.VirtualPlatform.Middleware
{
    public class NativeDllWrapper : IMWComponentAccess, IMWComponentAdministration, IDisposable
    {
        /// <summary>
        /// Function delegates for calling function inside the dll
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 NativeDllUInt32ParameterFunctionDelegate(UInt32 nParameter);
        /// <summary>
        /// Same cdecl convention as the other delegates, so the managed signature must match the
        /// native export exactly or the call corrupts the stack.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 NativeDllParameterlessFunctionDelegate();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 NativeDllCallbackFunctionDelegate(IntPtr callback);
        /// <summary>
        /// CharSet.Unicode marshals the string argument as a UTF-16 wide string, so the load, save
        /// and performCommand exports receive wide-character text.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate Int32 NativeDllStringParameterFunctionDelegate(string strParameter);

        /// <summary>
        /// Export names passed to the lookup in Load; each must match the symbol exported by the
        /// library exactly, or that delegate stays null.
        /// </summary>
        private static string _strDllFctRegisterCallback = "registerCallback";
        private static string _strDllFctPerformCommand = "performCommand";
        private static string _strDllFctShutdown = "shutdown";
        private static string _strDllFctTeardown = "teardown";
        private static string _strDllFctExecute = "execute";
        private static string _strDllFctSetup = "setup";
        private static string _strDllFctStart = "start";
        private static string _strDllFctLoad = "load";
        private static string _strDllFctSave = "save";
        private static string _strDllFctStop = "stop";
        private static string _strDllFctBoot = "boot";

        /// <summary>
        /// Set only by the constructor; Load refuses to run when it is null, empty or whitespace.
        /// </summary>
        private string _libraryPath = null;
        /// <summary>
        /// Owns the loaded module; its raw handle is borrowed in Load only for the export lookups.
        /// </summary>
        private VMxNativeLibraryHandle _nativeLibraryHandle = null;

        /// <summary>
        ///  Cached Function Delegates
        /// </summary>
        private NativeDllUInt32ParameterFunctionDelegate _setupFunction = null;
        /// <summary>
        /// Each delegate is null until Load resolves it and again after Unload, and null makes the
        /// matching Fct method fail.
        /// </summary>
        private NativeDllParameterlessFunctionDelegate _startFunction = null;
        private NativeDllParameterlessFunctionDelegate _stopFunction = null;
        private NativeDllParameterlessFunctionDelegate _bootFunction = null;
        private NativeDllParameterlessFunctionDelegate _shutdownFunction = null;
        private NativeDllParameterlessFunctionDelegate _executeFunction = null;
        private NativeDllParameterlessFunctionDelegate _teardownFunction = null;
        private NativeDllCallbackFunctionDelegate _registerCallbackFunction = null;
        private NativeDllStringParameterFunctionDelegate _performCommandFunction = null;
        private NativeDllStringParameterFunctionDelegate _loadFunction = null;
        private NativeDllStringParameterFunctionDelegate _saveFunction = null;

        /// <summary>
        /// Standard Dispose implementation
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Stores the path only; nothing is loaded until Load is called.
        /// </summary>
        public NativeDllWrapper(string libraryPath)
        {
            _libraryPath = libraryPath;
            _disposed = false;
        }

        ~NativeDllWrapper()
        {
            // Passes false so the finalizer does not touch the handle object, which may already
            // have been finalized itself.
            Dispose(false);
        }

        public bool FctStart()
        {
            if (null == _startFunction)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access start function!");
                return false;
            }
            // Native code 0 maps to true; any other value, for example -1 or 1, maps to false.
            return 0 == _startFunction();
        }

        public bool FctStop()
        {
            if (null == _stopFunction)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access stop function!");
                return false;
            }
            return 0 == _stopFunction();
        }

        public bool FctBoot()
        {
            if (null == _bootFunction)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access boot function!");
                return false;
            }
            return 0 == _bootFunction();
        }

        public bool FctShutdown()
        {
            if (null == _shutdownFunction)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access shutdown function!");
                return false;
            }
            return 0 == _shutdownFunction();
        }

        public bool FctExecute()
        {
            if (null == _executeFunction)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access execute function!");
                return false;
            }
            return 0 == _executeFunction();
        }

        public bool FctSetup(UInt32 controllerId)
        {
            if (null == _setupFunction)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access setup function!");
                return false;
            }

            // The controller id is passed through unchanged to the native setup export.
            return 0 == _setupFunction(controllerId);
        }

        public bool FctTeardown()
        {
            if (null == _teardownFunction)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access teardown function!");
                return false;
            }
            return 0 == _teardownFunction();
        }

        public bool FctRegisterCallback(IMWComponentEventSender componentEventSender)
        {
            if (null == _registerCallbackFunction)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access register callback function!");
                return false;
            }
            // The native side receives the raw callback address from the sender. A null sender
            // throws NullReferenceException here instead of returning false.
            return 0 == _registerCallbackFunction(componentEventSender.GetSendEventCallbackAdress());
        }

        public bool FctPerformCommand(string xmlCommand)
        {
            if (null == _performCommandFunction)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access perform command callback function!");
                return false;
            }
            // The XML command text reaches the native side as a wide string; its result code maps
            // to bool as in the other Fct methods.
            return 0 == _performCommandFunction(xmlCommand);
        }

        public bool FctLoadCommand(string compoundFilePath)
        {
            if (null == _loadFunction)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access load function!");
                return false;
            }
            return 0 == _loadFunction(compoundFilePath);
        }

        public bool FctSaveCommand(string compoundFilePath)
        {
            if (null == _saveFunction)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access save function!");
                return false;
            }
            return 0 == _saveFunction(compoundFilePath);
        }


        public void Dispose()
        {
            // Releases the library handle through the disposing path, then stops the finalizer
            // from running a second time.
            Dispose(true);
            // Take yourself off of the Finalization queue 
            GC.SuppressFinalize(this);
        }

        public bool Load()
        {
            // Checked first so an unusable path fails with a trace instead of an exception from
            // the handle constructor.
            if (String.IsNullOrWhiteSpace(_libraryPath))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Empty library path!");
                return false;
            }

            try
            {
                // Only ArgumentNullException is caught below; any other exception from opening the
                // library propagates to the caller.
                _nativeLibraryHandle = new VMxNativeLibraryHandle(_libraryPath);
            }
            catch (ArgumentNullException ane)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}", ane.ToString());
                return false;
            }

            // The raw module handle is used only while the handle object is alive and is not
            // stored.
            IntPtr hModule = _nativeLibraryHandle.DangerousGetHandle();

            // A failed lookup leaves the delegate null without failing Load, so Load returns true
            // even when some exports are missing, and only the matching Fct methods report the
            // gap.
            _setupFunction = GetDelegateForFunctionPointer<NativeDllUInt32ParameterFunctionDelegate>(hModule, _strDllFctSetup);
            _startFunction = GetDelegateForFunctionPointer<NativeDllParameterlessFunctionDelegate>(hModule, _strDllFctStart);
            _stopFunction = GetDelegateForFunctionPointer<NativeDllParameterlessFunctionDelegate>(hModule, _strDllFctStop);
            _bootFunction = GetDelegateForFunctionPointer<NativeDllParameterlessFunctionDelegate>(hModule, _strDllFctBoot);
            _shutdownFunction = GetDelegateForFunctionPointer<NativeDllParameterlessFunctionDelegate>(hModule, _strDllFctShutdown);
            _executeFunction = GetDelegateForFunctionPointer<NativeDllParameterlessFunctionDelegate>(hModule, _strDllFctExecute);
            _teardownFunction = GetDelegateForFunctionPointer<NativeDllParameterlessFunctionDelegate>(hModule, _strDllFctTeardown);
            _registerCallbackFunction = GetDelegateForFunctionPointer<NativeDllCallbackFunctionDelegate>(hModule, _strDllFctRegisterCallback);
            _performCommandFunction = GetDelegateForFunctionPointer<NativeDllStringParameterFunctionDelegate>(hModule, _strDllFctPerformCommand);
            _loadFunction = GetDelegateForFunctionPointer<NativeDllStringParameterFunctionDelegate>(hModule, _strDllFctLoad);
            _saveFunction = GetDelegateForFunctionPointer<NativeDllStringParameterFunctionDelegate>(hModule, _strDllFctSave);

            return true;
        }

        public bool Unload()
        {
            // Delegates are cleared before the module is released, so no cached delegate keeps
            // pointing into unloaded code; any later Fct call returns false.
            _setupFunction = null;
            _startFunction = null;
            _stopFunction = null;
            _bootFunction = null;
            _shutdownFunction = null;
            _executeFunction = null;
            _teardownFunction = null;
            _registerCallbackFunction = null;
            _performCommandFunction = null;
            _loadFunction = null;
            _saveFunction = null;

            // Safe to call repeatedly or before Load: a null handle is skipped and the method
            // still returns true.
            if (null != _nativeLibraryHandle)
            {
                _nativeLibraryHandle.Dispose();
                _nativeLibraryHandle = null;
            }
            return true;
        }

        protected virtual void Dispose(bool disposing)
        {

            // Guards against releasing the handle twice when Dispose is called more than once.
            if (_disposed)
            {
                return;
            }

            // Only the explicit Dispose path releases the handle; the finalizer path only marks
            // the instance disposed.
            if (disposing)
            {
                if (null != _nativeLibraryHandle)
                {
                    _nativeLibraryHandle.Dispose();
                    _nativeLibraryHandle = null;
                }
            }

            // Indicate that the instance has been disposed.
            _disposed = true;
        }

        /// <summary>
        /// Resolves one export and returns it as a delegate of type T, or default(T), which is null
        /// for delegate types, when the lookup or the conversion fails.
        /// </summary>
        private T GetDelegateForFunctionPointer<T>(IntPtr hModule, string functionName)
        {
            T delegateFunction = default(T);
            // A zero pointer is treated as a failed lookup.
            IntPtr functionPointer = VCWin32NativeDllWrapper.GetProcAddress(hModule, functionName);

            if (functionPointer == IntPtr.Zero)
            {
                // Read right after the lookup, so the code in the trace belongs to this failed
                // call.
                int dwError = Marshal.GetLastWin32Error();
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't get proc adress {0} (code={1})", functionName, dwError);
                return delegateFunction;
            }

            try
            {
                // Marshal.GetDelegateForFunctionPointer throws ArgumentException when T is generic
                // or not a delegate type. Catching it returns null instead, which Load then treats
                // like a missing export.
                delegateFunction = Marshal.GetDelegateForFunctionPointer<T>(functionPointer);
            }
            catch (ArgumentException ae)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentException: {0}", ae.ToString());
            }
            return delegateFunction;
        }
    }
}
