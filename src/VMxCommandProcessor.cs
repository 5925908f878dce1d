using System;
using System.Collections.ObjectModel;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// This class allows the execution of an arbitrary stack of commands.
    /// For instance it allows an execution with retrogressive.
    /// All command entities are added to this object and single command objects 
    /// are executed one after the other by this object.
    /// If necessary this command object executes the retrogressive-functions of the command.        
    /// </summary>
    public class VMxCommandProcessor
    {
        /// <summary>
        /// Collection of commands (implement IMWCommand interface)
        /// </summary>
        private Collection<IMWCommand> _commandContainer;

        /// <summary>
        /// Index to current command
        /// </summary>
        private int _currentCommand;
 
        /// <summary>
        /// Constructor
        /// </summary>
        public VMxCommandProcessor()
        {
            _commandContainer = new Collection<IMWCommand>();
            _currentCommand = 0;
        }

        /// <summary>
        /// Adds a command to performe.
        /// </summary>
        /// <param name="command">IMWCommand</param>
        /// <returns>returns true in case of adding operation completed successfully</returns>
        public bool AddCommand(IMWCommand command)
        {
            if (command == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Empty commands can't be added!");
                return false;                
            }

            if (_commandContainer == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No command container!");
                return false;                
            }

            _commandContainer.Add(command);

            return true;
        }

        /// <summary>
        /// Executes all added command in ascending order
        /// if an error occurs, the remaining commands will
        /// not be executed and a retrogressive executing is invoked,
        /// which performes retrogressive actions for the last commands
        /// </summary>
        /// <returns>true if commands where successful</returns>
        public bool Execute()
        {
            // With no commands the loop never runs and the result stays false, so an empty stack
            // reports failure.
            bool result = false;

            _currentCommand = 0;
            while (_currentCommand < GetNumCommands())
            {
                // Commands run in insertion order. The index is kept in a field so that rollback
                // starts from the failed command.
                result = _commandContainer[_currentCommand].Execute();
                if (result == false)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Execution failed, perform rollback!");
                    // The rollback result is ignored; the caller only sees false.
                    ExecuteRetrogressive();
                    break;
                }

                _currentCommand++;
            }

            return result;
        }

        /// <summary>
        /// returns the number of commands 
        /// </summary>
        /// <returns>int number of commands
        /// 0 if no commands added or container doesn't exist </returns>
        private int GetNumCommands()
        {
            if (_commandContainer == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No command container!");
                return 0;                
            }

            return _commandContainer.Count;
        }

        /// <summary>
        /// Invoke retrogressive executing
        /// </summary>
        /// <returns>true if retrogressive execution was successful</returns>
        private bool ExecuteRetrogressive()
        {
            // Rollback starts at the failed command and walks back to index 0. Example: a failure
            // at index 1 of 2 runs rollback for index 1, then index 0.
            VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Try to execute retrogressive ({0} of {1})", _currentCommand, GetNumCommands());

            if (_commandContainer == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No command container!");
                return false;
            }

            // A failed rollback step is only logged, and the earlier steps are still rolled back.
            // This method always returns true.
            while (_currentCommand >= 0)
            {
                if (!_commandContainer[_currentCommand].ExecuteRetrogressive())
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ExecuteRetrogressive failed for idx= {0}!", _currentCommand);
                }
                // The index ends at -1, and Execute resets it to 0 before the next run.
                _currentCommand--;
            }
            
            return true;
        }

    }
}
