/*
 * Base class for a device module that runs one Operation at a time. ExecuteCommand and
 * ExecuteOperation both store the operation as the current one, block until
 * Util.PauseProtocolManualResetEvent is signalled, clear the user-stop flag and call the derived
 * parameterless Execute, then clear the current operation in finally. ExecuteCommand lets
 * exceptions reach the caller. ExecuteOperation turns them into an OperationResult and reports
 * failures through OperationCompleted. The protected On helpers raise the two events and return
 * what handlers wrote into the event arguments, which is how a subscriber asks for a retry or a
 * cancellation.
 */
using System;
using Agilent.Common.Compact.Logging;
using System.Threading;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;
using Agilent.Exquisitor.Compact.Infrastructure.RetryManager;

namespace Agilent.Exquisitor.Compact.Infrastructure.Modules
{
    public abstract class ModuleBase : ICloneable, ICleanable
    {
        #region Members Data
        protected string m_name;
        protected string m_imagePath;
        protected Type m_operationType;
        protected Type m_modulesControllerType;
        /// <summary>
        /// Set at the start of ExecuteCommand and ExecuteOperation and reset to null in their
        /// finally blocks; the public CurrentOperation setter can also change it.
        /// </summary>
        protected Operation m_operation;

        #endregion

        #region Events

        private EventHandler<OperationCompletedEventArgs> m_OperationCompleted;
        public event EventHandler<OperationCompletedEventArgs> OperationCompleted
        {
            // Subscription changes lock on the module instance so concurrent add and remove calls
            // do not lose handlers.
            add { lock (this) { m_OperationCompleted += value; } }
            remove { lock (this) { m_OperationCompleted -= value; } }
        }

        private EventHandler<OperationInterruptedEventArgs> m_OperationInterrupted;
        public event EventHandler<OperationInterruptedEventArgs> OperationInterrupted
        {
            add { lock (this) { m_OperationInterrupted += value; } }
            remove { lock (this) { m_OperationInterrupted -= value; } }
        }

        #endregion

        #region Constructors
        #endregion

        #region Interface Members
        #region Public Abstract/Virtual Methods
        public abstract bool IsUpdateCalibrationFromEepromSuccess { get;}
        public abstract bool IsWriteCalibrationToEepromSuccess { get;}
        #endregion

        #region Private Abstract/Virtual Methods
        protected abstract void Execute();
        protected abstract void Execute(Operation operation);
        #endregion

        #region Abstract/Virtual Methods
        public abstract void Initialize();
        public abstract void CleanUp();
        public abstract bool Abort();
        public abstract bool UpdateCalibrationSettingsFromEeprom();
        public abstract bool WriteCalibrationToEeprom();
        public abstract bool UpdateCalibrationSettingsFromEeprom(bool isAutoUpdate);
        public abstract void FirmwareErrorHandler(byte deviceID);
        public abstract void FirmwareErrorHandler();
        #endregion
        #endregion

        #region Properties

        /// <summary>
        /// Get the current operation
        /// </summary>
        public Operation CurrentOperation
        {
            get { return m_operation; }
            set { m_operation = value; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public string ImagePath
        {
            get { return m_imagePath; }
        }

        public Type ModulesControllerType
        {
            get { return m_modulesControllerType; }
        }
        
        /// <summary>
        /// Get or Set the IsUserStopDiagnosticOperation flag
        /// </summary>
        public virtual bool IsUserStopDiagnosticOperation { get; set; }

        public Action<string> ShowDebugMessageAction { get; set; }
        public Action<string> ShowMessageAction { get; set; }
        public Action<string> ShowDebugMessageAction2 { get; set; }
        public Action<string> ShowMessageAction2 { get; set; }

        /// <summary>
        /// Does nothing when no debug action is assigned, so modules can call it without checking.
        /// </summary>
        public void ShowDebugMessage(string message)
        {
            if (ShowDebugMessageAction != null)
            {
                ShowDebugMessageAction(message);
            }
        }

        public void ShowDebugMessage2(string message)
        {
            if (ShowDebugMessageAction2 != null)
            {
                ShowDebugMessageAction2(message);
            }
        }


        #endregion

        #region Public Methods
        /// <summary>
        /// Has no catch: any exception from the wait or from Execute reaches the caller, and no
        /// OperationCompleted event is raised here.
        /// </summary>
        public void ExecuteCommand(Operation operation)
        {
            if (operation == null)
            {
                throw new ArgumentNullException("operation", "The operation cannot be null!");
            }

            string moduleName = this.Name;
            try
            {
                this.m_operationType = operation.GetType();
                this.m_operation = operation;
                // ManualResetEvent.WaitOne blocks while the event is reset, so a paused protocol
                // holds the operation here until another thread signals it.
                Util.PauseProtocolManualResetEvent.WaitOne(); //Wait the completed opertion to unlock, then excute the next operation.
                // Cleared before each run so a stop request left over from an earlier operation
                // does not end this one.
                this.IsUserStopDiagnosticOperation = false;
                this.Execute();
            }
            finally
            {
                this.m_operation = null;
                this.m_operationType = null;
            }
        }

        public void ExecuteOperation(Operation operation)
        {
            if (operation == null)
            {
                throw new ArgumentNullException("operation", "The operation cannot be null!");
            }
            // Stays Success only if Execute returns normally; a successful run raises no event
            // from this method.
            OperationResult result = OperationResult.Success;
            Exception exception = null;
            string moduleName = this.Name;
            try
            {
                this.m_operationType = operation.GetType();
                this.m_operation = operation;
                Util.PauseProtocolManualResetEvent.WaitOne(); //Wait the completed opertion to unlock, then excute the next operation.
                this.IsUserStopDiagnosticOperation = false;
                this.Execute();
            }
            catch (ThreadAbortException ex)
            {
                result = OperationResult.Aborted;
            }
            catch (OverRetryLimitException ex)
            {
                result = OperationResult.RetryFailed;
                moduleName = ex.ModuleName;
                exception = ex;
            }
            catch (AbortOperationException ex)
            {
                result = OperationResult.Aborted;
                exception = ex;
            }
            catch (Exception ex)
            {
               result = OperationResult.SystemError;
               exception = ex;
            }
            finally
            {
                // The current operation is reported before it is cleared. For example, an
                // exception from Execute raises OperationCompleted with SystemError, that
                // exception and this module's name.
                if (result != OperationResult.Success)
                {
                    OnOperationCompleted(this.m_operation, result, exception, moduleName);

                }
                this.m_operation = null;
                this.m_operationType = null;
            }
        }

        /// <summary>
        /// Reset Module's Communication Port
        /// </summary>
        public virtual void ResetCommunication()
        {
                
        }

        /// <summary>
        /// Get the devices of the Module
        /// </summary>
        /// <returns>Devices</returns>
        public virtual byte[] GetModuleDevices()
        {
            return null;
        }

        /// <summary>
        /// Returns the IsRetry value a handler left in the event arguments, or Ignore when nobody
        /// is subscribed. The debug line is written only when an operation is given.
        /// </summary>
        protected RetryAction OnOperationCompleted(Operation operation, OperationResult result, Exception exception, string moduleName)
        {
            if (m_OperationCompleted != null)
            {
                if (operation != null)
                {
                    ShowDebugMessage(string.Format(" {0}, ID:[{1}] Operation completed : {2}", SystemDateTime.Now.ToString("hh:mm:ss.ffff tt"), operation.ID, result));
                }
                OperationCompletedEventArgs eventArgs = new OperationCompletedEventArgs(operation, result, exception, moduleName);
                m_OperationCompleted(this, eventArgs);
                return eventArgs.IsRetry;
            }
            return RetryAction.Ignore;
        }

        /// <summary>
        /// Works like the overload with a module name, but reports this module's Name and writes no
        /// debug message.
        /// </summary>
        protected RetryAction OnOperationCompleted(Operation operation, OperationResult result, Exception exception)
        {
            if (m_OperationCompleted != null)
            {

                OperationCompletedEventArgs eventArgs = new OperationCompletedEventArgs(operation, result, exception, this.Name);
                m_OperationCompleted(this, eventArgs);
                return eventArgs.IsRetry;
                        
            }
            return RetryAction.Ignore;
        }

        protected RetryAction OnOperationCompleted(Operation operation, OperationResult result)
        {
            return OnOperationCompleted(operation, result, null);
        }

        /// <summary>
        /// The arguments are returned even without subscribers, so callers can always read
        /// IsCancel, which then stays false.
        /// </summary>
        protected OperationInterruptedEventArgs OnOperationInterrupted(Operation operation)
        {
            OperationInterruptedEventArgs eventArgs = new OperationInterruptedEventArgs(operation);
            if (m_OperationInterrupted != null)
            {
                m_OperationInterrupted(this, eventArgs);
            }
            return eventArgs;
        }

        /// <summary>
        /// Returns null unless a derived module overrides it.
        /// </summary>
        public virtual object Clone()
        {
            return null;
        }
        #endregion
    }
}
