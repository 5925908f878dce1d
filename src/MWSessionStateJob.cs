/*
 * Hands one state operation and its parameter to a handler and lets the caller block until that
 * handler reports completion. The caller calls Wait, and the handler sets Result and then calls
 * SignalFinished, which releases the semaphore both sides share. After Wait returns, the caller
 * reads Result.
 */
using System;
using System.Threading;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualPlatform.Middleware
{
    public class MWSessionStateJob : IDisposable
    {
        #region properties

        public VMxStateOperationEnum Type { get; private set; }

        public object Parameter { get; private set; }

        public IVCResult<IVMxErrorInfoV1> Result { get; set; }

        private readonly SemaphoreSlim _waitObject;

        #endregion properties

        #region constructor

        public MWSessionStateJob(VMxStateOperationEnum type, object param)
        {
            Type = type;
            Parameter = param;

            // Starts at zero with a maximum of one, so Wait blocks until SignalFinished; a second
            // Release before a Wait throws SemaphoreFullException.
            _waitObject = new SemaphoreSlim(0, 1);

            // Default result with error code None, kept if the handler never replaces it.
            Result = new VCResult<IVMxErrorInfoV1>(new VCErrorInfo(VMxErrorCodes.None), false);
        }

        #endregion constructor

        #region methods

        public bool Wait()
        {
            if (_waitObject == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "no waitObject!");
                return false;
            }

            // With no timeout this returns true only after a release.
            return _waitObject.Wait(Timeout.Infinite);
        }

        public void SignalFinished()
        {
            if (_waitObject == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "no waitObject!");
                return;
            }

            _waitObject.Release();
        }

        #endregion methods

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _waitObject != null)
            {
                _waitObject.Dispose();
            }
        }
        #endregion
    }
}
