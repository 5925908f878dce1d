/*
 * Runs named procedures, which are ordered lists of component actions. ExecuteProcedure looks up
 * the procedure through the provider and hands it to Execute. Execute optionally suspends
 * scheduling, runs each action through ExecuteAction, then restores the blocking state and the
 * scheduler before reporting. ExecuteAction resolves the target component by module name and
 * dispatches on the action's function string to the matching component call. On success the
 * performance service's time measurement is reset.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;


namespace Siemens.VirtualPlatform.Middleware
{
   public class VCProcedureProcessor : IMWProcedureProcessor
   {
      readonly IVMxStateOperationManagerV1 _stateOperationManager;
      readonly IMWProcedureProvider _procedureProvider;
      readonly IMWComponentService _componentService;
      readonly IMWProcedureTools _procedureTools;
      readonly IMWNCUPerformanceService _performanceService;

      /// <summary>
      /// No argument is checked here; a missing service is detected when a procedure is executed,
      /// and that call then fails with a trace.
      /// </summary>
      public VCProcedureProcessor(IMWProcedureProvider procedureProvider, IMWProcedureTools procedureTools, IMWComponentService componentService, IVMxStateOperationManagerV1 stateOperationManager, IMWNCUPerformanceService performanceService)
      {
         _procedureProvider = procedureProvider;
         _procedureTools = procedureTools;
         _componentService = componentService;
         _stateOperationManager = stateOperationManager;
         _performanceService = performanceService;
      }


      public bool ExecuteProcedure(string procedureName)
      {
         if (_procedureProvider == null)
         {
            VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access helper objects!");
            return false;
         }

         VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "Execute procedure {0}", procedureName);

         // A null result and a failed result are both treated as an unknown procedure name.
         var result = _procedureProvider.GetProcedure(procedureName);

         if ((result == null) || (false == result.Succeeded))
         {
            VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Invalid procedure {0} specified!", procedureName); 
            return false;
         }

         // Execute rejects a null procedure too, which covers a successful result whose value is
         // null.
         return Execute(result.Value);
      }


      bool Execute(IMWXmlProcedureElement procedure)
      {
         if (procedure == null)
         {
            VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid procedure specified!");
            return false;
         }

         if (null == _procedureTools)
         {
            VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't procedure tools!");
            return false;
         }

         if (null == _stateOperationManager) 
         {
            VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "state controller unavailable!");
            return false;
         }

         if (_performanceService == null)
         {
            VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access performance service!");
            return false;
         }

         // These flags record whether the suspension step actually unblocked the OA and paused a
         // running scheduler, so the cleanup later reverses only what was changed here.
         bool resumeScheduler = false;
         bool leaveBlockingState = false;
         // Unblocking happens before pausing the scheduler; the cleanup restores the blocking
         // state, resets the scheduling counter and then resumes the scheduler.
         if (true == procedure.SuspendScheduling)
         {
            var resultBlockingState = _procedureTools.UnblockOAIfBlocked();
            if (resultBlockingState.Succeeded == false)
            {
               VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "UnblockOAIfBlocked failed!");
               return false;
            }
            leaveBlockingState = resultBlockingState.Value;

            var result = _procedureTools.PauseSchedulingIfRunning();
            if (result.Succeeded == false)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "StopSchedulerIfWorked failed!");
                // The blocking state left above is restored before giving up.
                if (leaveBlockingState)
                {
                    _procedureTools.RestoreOALeaveBlockingState();
                }
                return false;
            }
            resumeScheduler = result.Value;
         }

         // Stops at the first failing action; the remaining actions are skipped, but the restore and
         // resume steps below still run before the failure is returned.
         bool actionsSucceeded = true;
         foreach (VMxXmlAction procedureAction in procedure.Actions)
         {
            if (!ExecuteAction(procedureAction))
            {
               VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ExecuteAction {0} failed!", procedureAction.ToString());
               actionsSucceeded = false;
               break;
            }
         }
         
         // Cleanup runs even when an action failed, so a failing procedure does not leave
         // scheduling paused. Each cleanup failure returns false at once and skips the later
         // steps: for example, if restoring the blocking state fails, the counter is not reset and
         // a paused scheduler is not resumed.
         if (true == procedure.SuspendScheduling)
         {
            if (leaveBlockingState)
            {
               VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "restore leaveBlockingstate smeaphor");
               if (false == _procedureTools.RestoreOALeaveBlockingState())
               {
                  VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "RestoreOALeaveBlockingState failed!");
                  return false;
               }
            }
            // The scheduling counter is reset on every suspended run, whether or not the scheduler
            // was running before.
            if (false == _procedureTools.ResetSchedulingCounter())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "ResetSchedulingCounter failed!");
                return false;
            }

            if (true == resumeScheduler)
            {
               var resultStartScheduling = _procedureTools.ContinueScheduling();
               if (resultStartScheduling == false)
               {
                  VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "StartScheduling failed!");
                  return false;
               }
            }
         }

         // An action failure is reported only after cleanup, and it also skips the time
         // measurement reset.
         if (!actionsSucceeded)
         {
            return false;
         }

         // Reached only when all actions and cleanup steps succeeded; a procedure with no actions
         // also gets here.
         if (false == _performanceService.ResetTimeMeasurement())
         {
            VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "ResetTimeMeasurement failed!");
            return false;
         }
         VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "Procedure {0} has finished successfull", procedure.Name);
         return true;
      }


      /// <summary>
      /// Returns the component call's own result. It returns false for an unresolved component,
      /// failed command parsing, the unsupported load and save functions, and any unrecognized
      /// function string, since executionResult then stays false.
      /// </summary>
      bool ExecuteAction(VMxXmlAction item)
      { 
         if (null == _procedureTools || null == _componentService)
         {
            VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't procedure tools and/or component service!");
            return false;
         }

         // ModuleName selects the component; a null lookup fails the action before any function is
         // dispatched.
         var component = _procedureTools.GetVMxComponent(item.ModuleName);
         if (null == component)
         {
            VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access component for item {0}!", item.ToString());
            return false;
         }

         VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "ExecuteAction: {0} ====>", item.ToString());

         var executionResult = false;

         // Function names are compared exactly with ==, so case matters: "Start" matches no branch
         // and the action fails.
         if ("execute" == item.Function)
            executionResult = component.ExecuteComponent();
         else if ("start" == item.Function)
            executionResult = component.StartComponent();
         else if ("stop" == item.Function)
            executionResult = component.StopComponent();
         else if ("boot" == item.Function)
            executionResult = component.BootComponent();
         else if ("shutdown" == item.Function)
            executionResult = component.ShutdownComponent();
         else if ("performCommand" == item.Function)
         {
            // For each performCommand action, a new reader over the current component list parses
            // the FunctionParameter string into a command.
            VCXmlProcedureReader procedureReader = new VCXmlProcedureReader(_componentService.GetComponentList());
            var perfomaCommandBuilderResult = procedureReader.ReadPerformaCommandFromString(item.FunctionParameter);
            if (!perfomaCommandBuilderResult.Succeeded)
            {
               VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "ReadPerformaCommandFromString failed!");
               return false;
            }
            executionResult = component.PerformCommand(perfomaCommandBuilderResult.Value.GetXmlPerfomCommand());
         }
         else if ("load" == item.Function)
         {
            VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "load-Function isn't supported!");
            executionResult = false;
         }
         else if ("save" == item.Function)
         {
            VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "save-Function isn't supported!");
            executionResult = false;
         }

         VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "<=== Execution done, result: {0}", executionResult);

         return executionResult;
      }
   }
}
