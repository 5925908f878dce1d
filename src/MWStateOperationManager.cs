/*
 * Runs session state operations one at a time, in request order, on a single worker thread. Each
 * request wraps an operation type and an optional parameter in a job and adds it to a blocking
 * FIFO queue. The worker started by the constructor takes jobs off the queue, dispatches them to
 * the state controller, stores the outcome on the job and signals it. RequestAndWaitForOperation
 * blocks its caller until that signal arrives, while RequestOperation returns as soon as the job
 * is queued. Dispose closes the queue, joins the worker and then disposes the queue, and Subscribe
 * records a WCF callback channel that Callback exposes.
 */
using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.Threading;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Controls the execution of state machine operations. A state machine invokes methods of
    /// this class to perform a specific operation, e. g. to open/close/save sessions.
    /// Internally, the requested operation is added to a queue. The operations will be executed
    /// in the order they were added/requested.
    /// </summary>
    [ServiceBehavior(
        IgnoreExtensionDataObject = true,
        InstanceContextMode = InstanceContextMode.Single,
        IncludeExceptionDetailInFaults = true)]
    [MWErrorBehavior(typeof(MWServiceErrorHandler))]
    public class MWStateOperationManager :
        IMWStateOperationManager, IVMxStateOperationManagerV1, IDisposable
    {
        /// <summary>
        /// Provides access to the state machine/state controller instance.
        /// </summary>
        public IMWSessionStateController StateController { get => _stateController; }

        /// <summary>
        /// Store a job queue in which the operations will be saved until they get executed in
        /// the background.
        /// </summary>
        private readonly MWSessionStateController _stateController;
        /// <summary>
        /// Shared between any number of request callers, which add jobs, and the single worker
        /// thread, which consumes them; the ConcurrentQueue backing keeps first-in, first-out
        /// order.
        /// </summary>
        private readonly BlockingCollection<MWSessionStateJob> _jobQueue;
        /// <summary>
        /// IsBackground is never set, so this is a foreground thread and keeps the process alive
        /// until Dispose ends its loop.
        /// </summary>
        private readonly Thread _thread;
        /// <summary>
        /// Holds only one channel: each successful Subscribe overwrites the previous one.
        /// </summary>
        private IVMxStateOperationManagerCallbackV1 _wcfClient;

        /// <summary>
        /// The wcf client is meant to access the manager with its callback.
        /// </summary>
        public IVMxStateOperationManagerCallbackV1 Callback { get => _wcfClient; }

        /// <summary>
        /// The controller is built before the worker starts, so the worker always finds it
        /// assigned, and jobs can be consumed as soon as construction returns.
        /// </summary>
        public MWStateOperationManager(IMWServiceProvider serviceProvider,
                                       IMWBackendServiceProvider backendServiceProvider,
                                       Action shutDownAction, 
                                       IMWAnotherAppHelper anotherAppHelper,
                                       MWModeEnum mwMode)
        {
            _stateController = new MWSessionStateController(serviceProvider, backendServiceProvider, 
                                                            shutDownAction, anotherAppHelper, mwMode);

            // unbounded concurrent queue, blocking consumer only, thread safe
            _jobQueue = new BlockingCollection<MWSessionStateJob>(new ConcurrentQueue<MWSessionStateJob>());
            // The thread is created only after the queue is assigned, because JobExecutionMainLoop
            // enumerates the queue as soon as it starts.
            _thread = new Thread(JobExecutionMainLoop);
            _thread.Start();
        }

        /// <summary>
        /// Request and wait for an operation on the state machine.
        /// </summary>
        public IVCResult<IVMxErrorInfoV1> RequestAndWaitForOperation(VMxStateOperationEnum operationType)
        {
            // A null parameter suits only Create, Save, Close, TurnOff, TurnOn and Close_V130;
            // Open, Reset, SetSchedulerVelocity and PrepareNewFile reject null in ExecuteJob.
            return RequestAndWaitForOperation(operationType, null);
        }

        public IVCResult<IVMxErrorInfoV1> RequestAndWaitForOperation(VMxStateOperationEnum operationType,
                                                                     object param)
        {
            if (_jobQueue == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "no job queue!");

                return new VCResult<IVMxErrorInfoV1>
                    (new VCErrorInfo(VMxErrorCodes.NOK), false);
            }

            // The local reference is kept so the caller waits on the same job instance that the
            // worker later fills and signals.
            MWSessionStateJob newJob = new MWSessionStateJob(operationType, param);
            if (!AddNewJob(newJob))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "requesting new job failed!");

                return new VCResult<IVMxErrorInfoV1>
                    (new VCErrorInfo(VMxErrorCodes.NOK), false);
            }

            // Blocks until the worker calls SignalFinished on this job; a false return from Wait
            // is reported as NOK.
            if (!newJob.Wait())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "waiting for job failed!");

                return new VCResult<IVMxErrorInfoV1>
                    (new VCErrorInfo(VMxErrorCodes.NOK), false);
            }

            // If ExecuteJob rejected the job, for example an Open whose parameter is not a string,
            // it returned before assigning Result, so the caller gets whatever Result the job held
            // before.
            return newJob.Result;
        }

        /// <summary>
        /// Request an operation on the state machine.
        /// </summary>
        public bool RequestOperation(VMxStateOperationEnum operationType)
        {
            // Fire-and-forget: true means only that the job was queued, and nobody reads the
            // Result stored on it.
            return RequestOperation(operationType, null);
        }
        /// <summary>
        /// Request an operation on the state machine.
        /// </summary>
        public bool RequestOperation(VMxStateOperationEnum operationType, object param)
        {
            if (_jobQueue == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "no job queue!");
                return false;
            }

            // A parameter of the wrong type is not caught here; it surfaces later on the worker
            // only as a logged failure.
            return AddNewJob(new MWSessionStateJob(operationType, param));
        }

        /// <summary>
        /// Tries to add a new job to the queue.
        /// </summary>
        /// <param name="job">The job to add.</param>
        /// <returns>false if job cannot be added.</returns>
        private bool AddNewJob(MWSessionStateJob job)
        {
            try
            {
                // Add never blocks on this unbounded collection; it throws after CompleteAdding or
                // after Dispose, and both cases are turned into false below.
                _jobQueue.Add(job);
                return true;
            }
            catch (ObjectDisposedException)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "jobqueue already disposed!");
                return false;
            }
            catch (InvalidOperationException)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "job queue has been marked as complete with regards to additions!");
                return false;
            }
        }

        /// <summary>
        /// Runs in a background thread while the application is running.
        /// Waits, if queue is empty.
        /// Executes operation if queue is not empty.
        /// </summary>
        private void JobExecutionMainLoop()
        {
            // GetConsumingEnumerable blocks while the queue is empty and ends once CompleteAdding
            // was called and the queue is drained, so jobs queued before shutdown still run.
            foreach (MWSessionStateJob job in _jobQueue.GetConsumingEnumerable())
            {
                if (job != null)
                {
                    // SignalFinished runs whether or not execution succeeded, so a waiting caller
                    // is released in both cases and can tell failure only from Result.
                    if (!ExecuteJob(job))
                    {
                        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "job execution ended with error!");
                    }
                    job.SignalFinished();
                }
            }
        }

        /// <summary>
        /// Executes a single job on the controller.
        /// </summary>
        /// <param name="job">the job (operation on controller) to execute</param>
        /// <returns>true if successfull</returns>
        private bool ExecuteJob(MWSessionStateJob job)
        {
            if (job == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "job is null!");
                return false;
            }
            if (_stateController == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "stateController not available!");
                return false;
            }

            // For example, Open with a string parameter calls OpenSessionWithFile, while Open with
            // an integer parameter logs the wrong-type error and returns false without a Result.
            switch (job.Type)
            {
                case VMxStateOperationEnum.Create:
                    // For Create, TurnOff, TurnOn and PrepareNewFile, the controller's return
                    // value becomes the success flag while the error code is always OK, so callers
                    // must check the flag and not only the code.
                    job.Result = new VCResult<IVMxErrorInfoV1>
                        (new VCErrorInfo(VMxErrorCodes.OK), _stateController.CreateNewSession());
                    break;

                case VMxStateOperationEnum.Open:
                    if (job.Parameter == null)
                    {
                        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "parameter missing!");
                        return false;
                    }

                    if (!(job.Parameter is string))
                    {
                        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "parameter is of wrong type!");
                        return false;
                    }

                    // The is-check above guarantees that the as-cast yields a non-null string
                    // here.
                    job.Result = _stateController.OpenSessionWithFile(job.Parameter as string);
                    break;

                case VMxStateOperationEnum.Save:
                    // Save, Close, Close_V130, Open and Reset pass the controller's own result
                    // through unchanged, error code included.
                    job.Result = _stateController.SaveSession();
                    break;

                case VMxStateOperationEnum.Close:
                    job.Result = _stateController.CloseSession();
                    break;

                case VMxStateOperationEnum.Reset:
                    if (job.Parameter == null)
                    {
                        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "parameter missing!");
                        return false;
                    }

                    if (!(job.Parameter is string))
                    {
                        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "parameter is of wrong type!");
                        return false;
                    }

                    job.Result = _stateController.Reset(job.Parameter as string);
                    break;

                case VMxStateOperationEnum.TurnOff:
                    job.Result = new VCResult<IVMxErrorInfoV1>
                        (new VCErrorInfo(VMxErrorCodes.OK), _stateController.TurnOff());
                    break;

                case VMxStateOperationEnum.TurnOn:
                    job.Result = new VCResult<IVMxErrorInfoV1>
                        (new VCErrorInfo(VMxErrorCodes.OK), _stateController.TurnOn());
                    break;
                case VMxStateOperationEnum.SetSchedulerVelocity:
                    if (job.Parameter == null)
                    {
                        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "parameter missing!");
                        return false;
                    }

                    // The parameter arrives boxed as object; without this check the unboxing cast
                    // below would throw InvalidCastException on the worker thread.
                    if (!(job.Parameter is VMxSchedulingVelocityEnum))
                    {
                        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "parameter is of wrong type!");
                        return false;
                    }

                    _stateController.SetSchedulerVelocity((VMxSchedulingVelocityEnum)job.Parameter);
                    // Reported as success in every case, because SetSchedulerVelocity gives back
                    // nothing that is checked.
                    job.Result = new VCResult<IVMxErrorInfoV1>
                        (new VCErrorInfo(VMxErrorCodes.OK), true);

                    break;
                case VMxStateOperationEnum.PrepareNewFile:
                    if (job.Parameter == null)
                    {
                        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "parameter missing!");
                        return false;
                    }

                    if (!(job.Parameter is string))
                    {
                        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "parameter is of wrong type!");
                        return false;
                    }

                    job.Result = new VCResult<IVMxErrorInfoV1>
                        (new VCErrorInfo(VMxErrorCodes.OK), _stateController.PrepareNewFile(job.Parameter as string));
                    break;

                case VMxStateOperationEnum.Close_V130:
                    job.Result = _stateController.Close();
                    break;
                // invalidEmpty and any value not listed leave Result unassigned and count as a
                // failed execution.
                case VMxStateOperationEnum.invalidEmpty:
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Signals background thread to shut down and afterwards joins the thread.
        /// </summary>
        /// <returns>true if it was possible to shut down the thread</returns>
        private bool ShutDownThread()
        {
            if (_jobQueue == null || _thread == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "thread or jobqueue null!");
                return false;
            }

            // CompleteAdding must come before Join: it lets the consuming loop end once the queue
            // is drained, and without it Join would wait forever. It must not be called from the
            // worker thread itself, because Join would then wait on the current thread.
            _jobQueue.CompleteAdding();
            // Waits for every job already queued to finish, so Dispose can block for as long as
            // those operations take.
            _thread.Join();
            return true;
        }

        /// <summary>
        /// implements IDisposable
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// implements IDisposable
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // With disposing false nothing is released; no finalizer is declared in this class.
            if (disposing)
            {
                // The result is ignored; if the thread or queue were missing, disposal still goes
                // on with the queue below.
                ShutDownThread();

                if (_jobQueue != null)
                {
                    // The queue is disposed only after the worker has been joined, so it is no
                    // longer enumerating it; later requests hit ObjectDisposedException and get
                    // false from AddNewJob.
                    _jobQueue.Dispose();
                }
            }
        }

        /// <summary>
        /// subscribes the manager with its callback, which will be used for GUI updates
        /// </summary>
        public void Subscribe()
        {
            // OperationContext.Current is null when Subscribe is called outside a WCF operation,
            // for example directly in-process, and then no channel is recorded.
            if (OperationContext.Current == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access OperationContext.");
                return;
            }

            // The channel belongs to the client whose call is being served, so the most recent
            // subscriber replaces any earlier one.
            _wcfClient = OperationContext.Current.GetCallbackChannel<IVMxStateOperationManagerCallbackV1>();
            if (_wcfClient == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Someone subscribed but couldnt get callback channel");
                return;
            }
            VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "WCF client subscribed to manager!");
        }
        /// <summary>
        /// Only logs: _wcfClient is not cleared, so Callback keeps returning the last subscribed
        /// channel after this call.
        /// </summary>
        public void Unsubscribe()
        {
            if (_wcfClient == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "Someone unsubscribed but there isnt anyone subscribed in the first place");
                return;
            }
            VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "WCF client unsubscribed from manager!");
        }
    }
}
