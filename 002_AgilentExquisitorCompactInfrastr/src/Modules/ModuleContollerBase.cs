/*
 * Base for a controller that owns a set of modules and routes each Operation to the module whose
 * Name equals operation.Module. It also turns module completion reports into error handling.
 * OnOperationCompleted takes the (sender, args) shape of a module's OperationCompleted handler.
 * For a failed operation it looks up ErrorLibrary entries through GetErrorHandlingData, then asks
 * for a retry, reports the operation as ignored, raises ErrorDelegated, or passes the result on to
 * its own subscribers. Retry decisions travel back to the raising module through IsRetry on the
 * same event arguments it raised.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;
using Agilent.Exquisitor.Compact.Infrastructure.RetryManager;

namespace Agilent.Exquisitor.Compact.Infrastructure.Modules
{
    public abstract class ModuleContollerBase : IModuleController
    {
        #region Members Data

        /// <summary>
        /// Filled by AddModules. The order of addition is the order in which InitializeController
        /// and CloseController visit the modules.
        /// </summary>
        protected List<ModuleBase> m_modules;
        /// <summary>
        /// Holds exact runtime types; IsSupportedOperation does not match subclasses of a listed
        /// type.
        /// </summary>
        protected List<Type> m_supportedOperationsType;
        /// <summary>
        /// The last operation handed to a module by ExecuteCommand or ExecuteOperation; it is not
        /// cleared when the module finishes.
        /// </summary>
        protected Operation m_executedOperation;
        #endregion

        #region Events
        private EventHandler<OperationCompletedEventArgs> m_OperationCompleted;
        public event EventHandler<OperationCompletedEventArgs> OperationCompleted
        {
            add { lock(this) { m_OperationCompleted += value; } }
            remove { lock (this) { m_OperationCompleted -= value; } }
        }

        private EventHandler<ErrorDelegatedEventArgs> m_ErrorDelegated;
        public event EventHandler<ErrorDelegatedEventArgs> ErrorDelegated
        {
            add { lock (this) { m_ErrorDelegated += value; } }
            remove { lock (this) { m_ErrorDelegated -= value; } }
        }
        #endregion

        #region Interface Members
        #region Private Abstract/Virtual Methods
        protected abstract void Initialization();
        #endregion

        #region Abstract/Virtual Methods
        public abstract void SystemErrorHandler();
        protected abstract bool InitializeConnection();
        protected abstract bool CloseConnection();
        #endregion
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ModuleContollerBase()
        {
            // The lists are created before Initialization runs, so a derived Initialization can
            // add modules and supported types. That virtual call happens before the derived
            // constructor body, so fields set in that body are not yet assigned.
            m_modules = new List<ModuleBase>();
            m_supportedOperationsType = new List<Type>();
            Initialization();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get the modules controller name
        /// </summary>
        public string Name { get; protected set; }
        /// <summary>
        /// Get / set the device name
        /// </summary>
        public string Device { get; set; }
        /// <summary>
        /// Get / set the device setting
        /// </summary>
        public string DeviceSetting { get; set; }
        /// <summary>
        /// Get / set the modules controller initialized value
        /// </summary>
        public bool IsControllerInitialized { get; protected set; }
        /// <summary>
        /// Get / set the to let FW handling value
        /// </summary>
        public bool IsControllerFWHandling { get; set; }
        /// <summary>
        /// Get / set the ShowExecutionSummaryAfterCompleted
        /// </summary>
        public bool ShowExecutionSummaryAfterCompleted { get; set; }
        /// <summary>
        /// Get / set the Execution summary
        /// </summary>
        public virtual string ExecutionSummary { get; protected set; }
        
        #endregion

        #region Public Methods
        /// <summary>
        /// Add the modules
        /// </summary>
        /// <param name="modules">Modules</param>
        protected void AddModules(params ModuleBase[] modules)
        {
            foreach (ModuleBase module in modules)
            {
                m_modules.Add(module);
            }
        }

        /// <summary>
        /// Get a module
        /// </summary>
        /// <typeparam name="T">Type of module</typeparam>
        /// <returns>ModuleBase</returns>
        public T GetModule<T>() where T : ModuleBase
        {
            if (m_modules == null || m_modules.Count == 0)
            {
                return null;
            }
            // Matches the exact runtime type, so a module of a subclass of T is not returned. With
            // several matches, the first one added wins.
            return m_modules.FirstOrDefault(n => n.GetType() == typeof(T)) as T;
        }

        /// <summary>
        /// Get a module
        /// </summary>
        /// <param name="name">Full name</param>
        /// <returns>ModuleBase</returns>
        public ModuleBase GetModule(string name)
        {
            if (m_modules == null || m_modules.Count == 0)
            {
                return null; 
            }
            // Uses ordinal string equality on Name. Duplicate names resolve to the first module
            // added.
            return m_modules.FirstOrDefault(n => n.Name == name);
        }

        /// <summary>
        /// Get the modules list
        /// </summary>
        /// <returns>List of ModuleBase</returns>
        public List<ModuleBase> GetModules()
        {
            // Returns the live list, so changes made by the caller affect dispatch.
            return m_modules;
        }

        /// <summary>
        /// Interface to execute command
        /// </summary>
        /// <param name="operation">Operation object</param>
        public void ExecuteCommand(Operation operation)
        {
            //Check out the suitable module type
            ModuleBase module = GetModule(operation.Module);
            // An operation whose Module names no registered module is rejected with
            // InvalidOperationException before anything is logged or recorded.
            if (module != null)
            {
                 string logInfo = string.Empty;
                 if (!string.IsNullOrEmpty(operation.Description))
                {
                     logInfo = operation.Description;
                     // A trace record is sent only when the operation has a description and a
                     // LogData delegate is set on the logger.
                     if (Logger.Instance.LogData != null)
                     {
                         Logger.Instance.LogData.Invoke(new LogData()
                         {
                             Class = LogDataType.Trace,
                             Description = logInfo,
                         });
                     }
                     
                 }
                
                m_executedOperation = operation;
                // The module's ExecuteCommand lets exceptions through, so failures reach this
                // method's caller instead of OperationCompleted.
                module.ExecuteCommand(operation);
            }
            else
            {
                throw new InvalidOperationException("Cannot find the appropriate module to execute the operation.");
            }
        }

        public void ExecuteOperation(Operation operation)
        {
            //Check out the suitable module type
            ModuleBase module = GetModule(operation.Module);
            if (module != null)
            {
                string logInfo = string.Empty;

                if (!string.IsNullOrEmpty(operation.Description))
                {
                    logInfo = operation.Description;
                    if (Logger.Instance.LogData != null)
                    {
                        Logger.Instance.LogData.Invoke(new LogData()
                        {
                            Class = LogDataType.Trace,
                            Description = logInfo,
                        });
                    }

                }

                m_executedOperation = operation;
                // Exceptions from the run become failure reports through the module's
                // OperationCompleted event rather than reaching this caller.
                module.ExecuteOperation(operation);
            }
            else
            {
                throw new InvalidOperationException("Cannot find the appropriate module to execute the operation.");
            }
        }

        /// <summary>
        /// Is it the supported operaton
        /// </summary>
        /// <param name="operation">Operation object</param>
        /// <returns>Supported value</returns>
        public bool IsSupportedOperation(Operation operation)
        {
            if (operation == null)
            {
                throw new ArgumentNullException("operation", "operation object cannot be null!");
            }
            if (m_supportedOperationsType == null)
            {
                return false;
            }
            return m_supportedOperationsType.Contains(operation.GetType());
        }

        /// <summary>
        /// Get the supported operation list
        /// </summary>
        /// <returns>Operation list</returns>
        public List<Type> GetSupportedOperationsType()
        {
            return m_supportedOperationsType;
        }

        /// <summary>
        /// Initialize Modules Controller
        /// </summary>
        public virtual void InitializeController()
        {
            Logger.Instance.Log(new LogData()
            {
                Description = "Initializing modules",
                Device = this.Device
            });
            foreach (ModuleBase module in m_modules)
            {
                module.Initialize();
            }
            Logger.Instance.Log(new LogData()
            {
                Description = "Modules initialization completed.",
                Device = this.Device
            });
            // Set only after every module's Initialize returns. If one throws, the flag keeps its
            // earlier value and the later modules are not initialized.
            IsControllerInitialized = true;
        }

        /// <summary>
        /// Close Modules Controller
        /// </summary>
        public virtual void CloseController()
        {
            Logger.Instance.Log(new LogData()
            {
                Description = "Closing modules",
                Device = this.Device
            });
            foreach (ModuleBase module in m_modules)
            {
                module.CleanUp();
            }
            Logger.Instance.Log(new LogData()
            {
                Description = "Modules closing completed.",
                Device = this.Device
            });
            // Cleared only after all modules are cleaned up; an exception from CleanUp stops the
            // loop and leaves the flag set.
            IsControllerInitialized = false;
        }
        #endregion

        #region Proteced Method
        /// <summary>
        /// Reports the operation to OperationCompleted subscribers as Ignored, with no exception
        /// and an empty module name.
        /// </summary>
        protected void Ignore(Operation operation)
        {
            if (m_OperationCompleted != null)
            {
                m_OperationCompleted(this, new OperationCompletedEventArgs(operation, OperationResult.Ignored, null, string.Empty));
            }
        }

        /// <summary>
        /// Success, Aborted and reports without an operation are forwarded unchanged; for other
        /// results the ErrorLibrary entries decide. A RetryFailed result, or no entries at all,
        /// raises ErrorDelegated. A single entry is logged and then ignored, retried or delegated
        /// by its ActionType. Several entries are retried only if every one is Retry. For example,
        /// one entry with ActionType Retry sets e.IsRetry to Retry and returns, so the raising
        /// module's OnOperationCompleted returns Retry and nothing is forwarded.
        /// </summary>
        protected void OnOperationCompleted(object sender, OperationCompletedEventArgs e)
        {

            if (e.Operation != null)
            {
                if (e.Result != OperationResult.Success && e.Result != OperationResult.Aborted)
                {
                    List<ErrorHandlingData> errorHandlingData = GetErrorHandlingData(e, e.ModuleName);
                    if (errorHandlingData == null)
                    {
                        // A null lookup result is treated as no matches, so the Count checks below
                        // never see null.
                        errorHandlingData = new List<ErrorHandlingData>();

                    }
                    if (e.Result != OperationResult.RetryFailed)
                    {
                        if (errorHandlingData.Count == 0)
                        {
                            // No entries means no library guidance: the exception is delegated
                            // with null data, and the completion is not forwarded.
                            OnErrorDelegated(e.Exception, null, e);
                            return;
                        }
                        else if (errorHandlingData.Count == 1)
                        {
                            ErrorHandlingData erh = errorHandlingData[0];

                            string exMessage = string.Empty;
                            // A catalogue match may come from error bits alone, so e.Exception
                            // can be null here.
                            if (e.Exception != null && e.Exception.InnerException != null)
                            {
                                exMessage = string.Format("{0}  {1}", Environment.NewLine, e.Exception.InnerException.Message);
                            }

                            Logger.Instance.Log(new LogData()
                            {
                                Class = LogDataType.DebugError,
                                Description = string.Format("Error Library : {0} - [{1}]{2}.{3}  Details:{4}{5}", erh.ActionType, erh.ErrorCode, erh.Name, Environment.NewLine, erh.ErrorText, exMessage)
                            });

                            // Ignore replaces the failure with a fresh Ignored completion instead
                            // of forwarding the original arguments.
                            if (erh.ActionType == ErrorAction.Ignore)
                            {
                                this.Ignore(e.Operation);
                                return;
                            }
                            else if (erh.ActionType == ErrorAction.Retry)
                            {
                                // Returning without forwarding leaves only the Retry value for the
                                // module that raised the event to act on.
                                e.IsRetry = RetryManager.RetryAction.Retry;
                                return;
                            }
                            else
                            {
                                OnErrorDelegated(e.Exception, errorHandlingData, e);
                                return;
                            }
                        }
                        else
                        {
                            foreach (ErrorHandlingData erh in errorHandlingData)
                            {
                                Logger.Instance.Log(new LogData()
                                {
                                    Class = LogDataType.DebugError,
                                    Description = string.Format("Error Library : {0} - [{1}]{2}.{3}  Details:{4}", erh.ActionType, erh.ErrorCode, erh.Name, Environment.NewLine, erh.ErrorText)
                                });
                            }
                            // The list has at least two entries here. Two Retry entries ask for a
                            // retry, while any entry with another action type sends the error to
                            // ErrorDelegated.
                            bool result = errorHandlingData.All(n => n.ActionType == ErrorAction.Retry);
                            if (result)
                            {
                                e.IsRetry = RetryManager.RetryAction.Retry;
                                return;
                            }
                            else
                            {
                                OnErrorDelegated(e.Exception, errorHandlingData, e);
                            }
                        }
                    }
                    else
                    {
                        // A RetryFailed result is not retried again; it goes to ErrorDelegated
                        // with whatever entries were found, possibly none.
                        OnErrorDelegated(e.Exception, errorHandlingData, e);
                        return;
                    }
                    
                }
            }
            if (m_OperationCompleted != null)
            {
                m_OperationCompleted(sender, e);
            }
           
        }

        /// <summary>
        /// Falls back to UNKNOWN names and ID -1 when the report has no operation. The handler's
        /// IsRetry is copied into e, so the module that raised the completion sees the decision.
        /// With no subscribers, e.IsRetry is left as it was.
        /// </summary>
        protected void OnErrorDelegated(Exception exception, List<ErrorHandlingData> data, OperationCompletedEventArgs e)
        {
            if (m_ErrorDelegated != null)
            {
                string moduleName = "UNKNOWN";
                string opName = "UNKNOWN";
                string processName = "UNKNOWN";
                int opId = -1;
                if (e.Operation != null)
                {
                    moduleName = e.ModuleName;
                    opId = e.Operation.ID;
                    opName = e.Operation.Name;
                    processName = e.Operation.ProcessName;
                }
                ErrorDelegatedEventArgs args = new ErrorDelegatedEventArgs(exception, data, moduleName, opId, opName, processName, e.ErrorBits);
                m_ErrorDelegated(this, args);
                e.IsRetry = args.IsRetry;   
            }
        }

        /// <summary>
        /// Handles firmware errors reported outside any operation. It wraps the raw bytes in a
        /// FirmwareErrorException whose message shows them as hyphen-separated hex, such as 01-AB
        /// for bytes 0x01 and 0xAB, with operation ID 0 and the names None and System. No retry
        /// decision is read back.
        /// </summary>
        protected void OnErrorDelegated(List<ErrorHandlingData> data, string moduleName, BitArray errorBits, byte[] databBytes, bool isIdleError)
        {
            if (m_ErrorDelegated != null)
            {
                FirmwareErrorException ex = new FirmwareErrorException(moduleName, string.Format("Received error from {0} :{1}", moduleName, BitConverter.ToString(databBytes)), errorBits, databBytes);
                ErrorDelegatedEventArgs args = new ErrorDelegatedEventArgs(ex, data, moduleName, 0, "None", "System",errorBits,isIdleError);
                m_ErrorDelegated(this, args);
            }
        }

        /// <summary>
        /// Error bits are checked first, then the exception type. Bits paired with a
        /// FirmwareErrorException use the error table, and any other bits use the warning table.
        /// Without bits, a null exception gives null, and the exception type selects a system,
        /// error, warning or text lookup. An OverRetryLimitException with an inner exception is
        /// classified by that inner exception, under the module name it carries. Without an inner
        /// exception, and for any unlisted type, the outer exception's message is matched by text.
        /// </summary>
        protected List<ErrorHandlingData> GetErrorHandlingData(OperationCompletedEventArgs e, string moduleName)
        {
            // The OperationCompletedEventArgs constructor already copies bits out of firmware
            // error and warning exceptions, so those exceptions usually end up in this branch.
            if (e.ErrorBits != null)
            {
                if (e.Exception is FirmwareErrorException)
                {
                    return ErrorLibrary.Instance.GetErrorHandling(moduleName, e.ErrorBits);
                }

                return ErrorLibrary.Instance.GetWarningHandling(moduleName, e.ErrorBits);
            }

            if (e.Exception == null)
            {
                return null;
            }
            
            if (e.Exception is SystemErrorException)
            {
                SystemErrorException exception = (SystemErrorException)e.Exception;
                return ErrorLibrary.Instance.GetSystemHandling(moduleName, exception.ErrorName);
               
            }
            else if (e.Exception is OverRetryLimitException && e.Exception.InnerException != null)
            {
                OverRetryLimitException ovEx = e.Exception as OverRetryLimitException;
                moduleName = ovEx.ModuleName;
                if (ovEx.InnerException is FirmwareErrorException)
                {
                    BitArray incomingErrorBits = ((FirmwareErrorException)(ovEx.InnerException)).ErrorBits;
                    return ErrorLibrary.Instance.GetErrorHandling(moduleName, incomingErrorBits);
                }
                else if (ovEx.InnerException is FirmwareWarningException)
                {
                    BitArray warningErrorBits = ((FirmwareWarningException)(ovEx.InnerException)).ErrorBits;
                    return ErrorLibrary.Instance.GetWarningHandling(moduleName, warningErrorBits);
                }
                else if (ovEx.InnerException is SystemErrorException)
                {
                    string errorName = ((SystemErrorException)(ovEx.InnerException)).ErrorName;
                    return ErrorLibrary.Instance.GetSystemHandling(moduleName, errorName);
                }
                else
                {
                    return ErrorLibrary.Instance.GetErrorHandlingByText(moduleName, e.Exception.Message);
                }
            }
            else if (e.Exception is FailedResetException)
            {
                FailedResetException ex = e.Exception as FailedResetException;
                return ErrorLibrary.Instance.GetSystemHandling(moduleName, ex.ErrorName);
            }
            else if (e.Exception is AbortOperationException)
            {
                AbortOperationException ex = e.Exception as AbortOperationException;
                return ErrorLibrary.Instance.GetSystemHandling(moduleName, ex.ErrorName);
            }
            else
            {
                return ErrorLibrary.Instance.GetErrorHandlingByText(moduleName, e.Exception.Message);
            }
        }

        #endregion


    }
}
