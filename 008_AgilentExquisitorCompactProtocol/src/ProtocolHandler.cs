/*
 * Runs protocols, each a list of processes made of operations, on background threads and reports
 * progress through events. Host operations (dwell, pause, process invocation, conditional
 * invocation, wait and loop markers) are handled here; every other operation goes to the first
 * registered module controller that supports it. Invoked processes run either inline on the
 * calling thread or on extra threads tracked in m_threadTable. Pausing works through the shared
 * Util.PauseProtocolManualResetEvent, which every process loop waits on after each operation. An
 * abort is a thread abort that carries a Result; its catch block stops child threads, releases
 * pending waits, aborts and resets modules and runs error handling, and a failed main run then
 * runs the error-handler process named by the last started process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.Modules;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;
using Agilent.Exquisitor.Compact.Infrastructure.RetryManager;
using Agilent.Common.Compact.Logging;

namespace Agilent.Exquisitor.Compact.ProtocolServices
{
	public class ProtocolHandler
	{
		/// <summary>
		/// Run executes this protocol, and ConditionInvoke looks up conditions in its
		/// ConditionTable even when the completion or error protocol is the one running.
		/// </summary>
		private Protocol m_mainProtocol;
		private Protocol m_errorInterruptProtocol;
		private Protocol m_completionProtocol;

		/// <summary>
		/// Registration order matters, because GetModuleController returns the first controller in
		/// this list that supports an operation.
		/// </summary>
		private List<IModuleController> m_modulesController = new List<IModuleController>();    
		/// <summary>
		/// Holds either the main or the completion protocol thread; AbortProtocol aborts it for
		/// those two areas.
		/// </summary>
		private Thread m_runProtocolThread;
		/// <summary>
		/// RunErrorHandler joins this thread, so its caller blocks until the error handler
		/// finishes.
		/// </summary>
		private Thread m_errorHandlerProtocolThread;
		/// <summary>
		/// Maps each parallel invoked-process thread to its Process. RunParallelProcess finds its
		/// work by looking up Thread.CurrentThread here, so an entry must be added before its
		/// thread starts. Changes are made under a lock on this table.
		/// </summary>
		private Dictionary<Thread, Process> m_threadTable = new Dictionary<Thread, Process>();
		/// <summary>
		/// Process list being run; InvokeProcess and ConditionInvoke only search this list for
		/// their target ID.
		/// </summary>
		private List<Process> m_currentProtocol;
		/// <summary>
		/// Set by Retry and checked only after a module operation returns. When it is set, the loop
		/// index steps back by one so the same operation runs again, and the flag is cleared.
		/// </summary>
		private bool m_retryOperation;
		private ProtocolArea m_runningProtocolArea;
		/// <summary>
		/// Operations reported complete during this run, kept only in Protocol mode. A Wait whose
		/// target is already listed here does not block.
		/// </summary>
		private List<Operation> m_completedOperation = new List<Operation>();
		/// <summary>
		/// Per module name, whether its Abort call reported success during the latest abort. It is
		/// cleared on a new run and at the start of each abort cleanup.
		/// </summary>
		private Dictionary<string, bool> m_abortModuleTable = new Dictionary<string, bool>();
		/// <summary>
		/// Wait operations blocked on a target that has not completed yet; CheckWaitingList signals
		/// them and removes them.
		/// </summary>
		private List<Wait> m_waitingList = new List<Wait>();
		/// <summary>
		/// ErrHandler value of the most recently started process from RunProcess. While it is still
		/// -1, RunErrorHandler does nothing. CleanupForNewRun does not reset it.
		/// </summary>
		private int m_errorHandlerID = -1;
		/// <summary>
		/// Backing field for IsRunning, whose setter raises ProtocolRunning on every assignment.
		/// </summary>
		private RunningState m_isRunning;
        /// <summary>
        /// With ConnectionType.Simulator, a Dwell sleeps one second instead of its full Duration.
        /// </summary>
        private ConnectionType m_connectionType;
        

		/// <summary>
		/// Receives operation and process completions only when ValidateRunTimeCalculator passes;
		/// RemainingTime reads its estimate.
		/// </summary>
		private RunTimeCalculator m_runTimeCalculator = new RunTimeCalculator();

		public event EventHandler<RunCompletedEventArgs> RunCompleted;
		public event EventHandler<ErrorDelegatedEventArgs> ErrorDelegated;
		public event EventHandler<OperationCompletedEventArgs> OperationCompleted;
		public event EventHandler<OperationStartedEventArgs> OperationStarted;
		public event EventHandler<ProcessStartedEventArgs> ProcessStarted;
		public event EventHandler<ProcessCompletedEventArgs> ProcessCompleted;
		public event EventHandler<PausedEventArgs> Paused;
		public event EventHandler ProtocolRunning;
		public event EventHandler ProtocolAborted;

        public ProtocolArea RunningProtocolArea
        {
            get { return m_runningProtocolArea; }
            set { m_runningProtocolArea = value; }
        }

        public ProtocolMode ProtocolMode { get; set; }

		/// <summary>
		/// Used as the source name in the OperationCompletedEventArgs for host operations.
		/// </summary>
		public string Name
		{
			get
			{
				return "SYSTEM";
			}
		}
   
		/// <summary>
		/// True after RunErrorHandler finds an ErrorInterruptProtocol; CleanupForNewRun clears it.
		/// </summary>
		public bool HasErrorHandler { get; private set; }

    	///<summary>
		///  To indicate whether the errorhanlder protocol is successfully executed.
		///  This information can be used by external caller.
		///</summary>
		public bool SuccessExecuteErrorHandler { get; private set; }

		/// <summary>
		/// Gets the abort module table.
		/// </summary>
		/// <value>The abort module table.</value>
		public Dictionary<string, bool> AbortModuleTable
		{
			get { return m_abortModuleTable; }
		}

		/// <summary>
		/// Null and already registered controllers are ignored. A newly added controller is
		/// subscribed to both events, so its errors and completions go through this handler.
		/// </summary>
		public void AddModulesController(IModuleController modulesController)
		{
			if (modulesController != null)
			{
				if (!m_modulesController.Contains(modulesController))
				{
					modulesController.ErrorDelegated += ModulesController_ErrorDelegated;
					modulesController.OperationCompleted += ModulesController_OperationCompleted;
					m_modulesController.Add(modulesController);
				}
			}
		}

		/// <summary>
		/// Unsubscribes only a controller that is registered, so the events of an unknown one stay
		/// attached.
		/// </summary>
		public void RemoveModulesController(IModuleController modulesController)
		{
			if (modulesController != null)
			{
				if (m_modulesController.Contains(modulesController))
				{
					modulesController.ErrorDelegated -= ModulesController_ErrorDelegated;
					modulesController.OperationCompleted -= ModulesController_OperationCompleted;
					m_modulesController.Remove(modulesController);
				}
			}
		}

		/// <summary>
		/// Detaches both handlers from every controller before emptying the list.
		/// </summary>
		public void RemoveAllModulesController()
		{
			foreach (IModuleController moduleController in m_modulesController)
			{
				moduleController.ErrorDelegated -= ModulesController_ErrorDelegated;
				moduleController.OperationCompleted -= ModulesController_OperationCompleted;
			}
			m_modulesController.Clear();
		}

		private void OnErrorDelegated(ErrorDelegatedEventArgs e)
		{
			if (ErrorDelegated != null)
			{
				ErrorDelegated(this, e);
			}
		}

		#region Properties

		/// <summary>
		/// Gets the modules controller.
		/// </summary>
		/// <value>The modules controller.</value>
		public List<IModuleController> ModuleControllers
		{
			get { return m_modulesController; }
		}

		public Protocol Protocol
		{
			get { return m_mainProtocol; }
			set { m_mainProtocol = value; }
		}

		public Protocol ErrorInterruptProtocol
		{
			get { return m_errorInterruptProtocol; }
			set { m_errorInterruptProtocol = value; }
		}

      

        public Protocol CompletionProtocol
		{
			get { return m_completionProtocol; }
            set { m_completionProtocol = value; }
		}

		public RunningState IsRunning
		{
			get
			{ return m_isRunning; }
			// The setter raises ProtocolRunning even when the new state equals the old one, so
			// listeners see every transition, including Running to Running.
			private set 
				{ m_isRunning = value;
				OnProtocolRunning();
			}
		}

		public int RemainingTime
		{
			// Read from the calculator that Run starts and that later completions update.
			get { return m_runTimeCalculator.RemainingTime; }
		}

		public IInspector Inspector {get; set;}

		#endregion

		#region Public Methods

		/// <summary>
		/// Throws ArgumentNullException when Protocol is unset. The new thread sets IsRunning to
		/// Running itself, so right after Run returns IsRunning may still show the previous state.
		/// </summary>
		public void Run()
		{
			if (Protocol == null)
				throw new ArgumentNullException(@"No protocol is available! Cannot perform run protocol.");
			
			// Cleanup comes before the thread starts, so per-run tables, the pause event and the
			// module stop flags are fresh when the first operation runs.
			CleanupForNewRun();
		    
			m_runProtocolThread = new Thread(ThreadStartProtocol);
			m_runProtocolThread.Name = "Protocol Thread";
			m_runProtocolThread.Start();
			// The calculator is started only for main runs, with the protocol's own RunTime as its
			// starting estimate.
			m_runTimeCalculator.Start(m_runProtocolThread, Protocol.RunTime);
			OnProtocolRunning();
		}

		/// <summary>
		/// Throws when CompletionProtocol is unset, even if isCancel is true. With isCancel the
		/// state just returns to Idle, and no thread or RunCompleted event follows.
		/// </summary>
		public void RunCompletion(bool isCancel)
		{
			if (CompletionProtocol == null)
				throw new ArgumentNullException(@"No completion protocol is available! Cannot perform run protocol.");
			
			CleanupForNewRun();
			if (isCancel)
			{
				// just return to idle state. do not run complete protocol
				IsRunning = RunningState.Idle;
		        
			}
			else
			{

				m_runProtocolThread = new Thread(ThreadStartProtocolCompletion);
				m_runProtocolThread.Name = "Completion Protocol Thread";
				m_runProtocolThread.Start();
				OnProtocolRunning();
		        
			}
	    
		}

		/// <summary>
		/// Resets per-run state shared by all protocol kinds. It does not touch m_errorHandlerID or
		/// m_retryOperation.
		/// </summary>
		private void CleanupForNewRun()
		{
			if (m_runTimeCalculator == null)
				m_runTimeCalculator = new RunTimeCalculator();
			
			m_threadTable.Clear();
			m_abortModuleTable.Clear();
			HasErrorHandler = false;
			if (m_completedOperation != null)
				m_completedOperation.Clear();

			foreach (IModuleController moduleController in m_modulesController)
			{
				foreach (ModuleBase moduleBase in moduleController.GetModules())
				{
					moduleBase.IsUserStopDiagnosticOperation = false;
				}
			}

			m_waitingList.Clear();
			// Opens the pause gate, so a new run is not held back by a pause left over from an
			// earlier run.
			Util.PauseProtocolManualResetEvent.Set();
			
		}

        /// <summary>
        /// Runs the error-handler process on its own thread and blocks until that thread ends. Its
        /// result shows in SuccessExecuteErrorHandler.
        /// </summary>
        public void RunErrorHandler(Result result)
		{
            // -1 means no process has started since construction, so there is no handler ID to
            // look up.
            if (m_errorHandlerID == -1)
                return;

			// Clearing here also drops the thread table and abort table that were filled by the
			// failed run.
			CleanupForNewRun();

            if (this.ErrorInterruptProtocol == null)
            {
                HasErrorHandler = false;
                OnShowWarning(@"No error handler protocol is available! Cannot perform run protocol.");
            }
            else
            {
                HasErrorHandler = true;
                // When a handler protocol exists, a FatalError skips it altogether;
                // AbortProtocol(string, bool) gives FatalError for the gantry and pipette modules.
                if (result == Result.FatalError)
                    return;
            }

            OnShowMessage("Run error handler");
            // The thread is not named, unlike the main and completion threads.
            m_errorHandlerProtocolThread = new Thread(ThreadStartErrorHandler);
            m_errorHandlerProtocolThread.Start();
            OnProtocolRunning();
            // Join makes the caller wait for the handler. From ThreadStartProtocol this means the
            // main thread's finally stays blocked until the handler ends.
            m_errorHandlerProtocolThread.Join();
        }

        /// <summary>
        /// Uses the order of the steps. WaitUserInput drops to Idle first, so an abort in that
        /// state returns without aborting any thread. A user abort opens the pause gate so a paused
        /// protocol is not left blocked.
        /// </summary>
        public void AbortProtocol(Result abortType)
        {
            // additional guard, as the abort / cancel may be issued when the protocol is in wait-user-input
            if (IsRunning == RunningState.WaitUserInput)
            {
                IsRunning = RunningState.Idle;
            }
            
			if (abortType == Result.AbortedByUser)
				Util.PauseProtocolManualResetEvent.Set();


			// No protocol is running. Ignore the abort operation.
			if (IsRunning == RunningState.Idle)
				return;

			// The error handler thread is aborted with no state; its bare catch handles the abort.
			if (m_runningProtocolArea == ProtocolArea.ErrorInterruprHandler)
			{                
				m_errorHandlerProtocolThread.Abort();
			}
			else if (m_runningProtocolArea == ProtocolArea.MainProgram || m_runningProtocolArea == ProtocolArea.Completion)
			{
                // abortType becomes the ThreadAbortException.ExceptionState that the thread's
                // catch reads as its result, for example AbortedByUser, which skips
                // SystemErrorHandler and the error-handler protocol.
                m_runProtocolThread.Abort(abortType);
			}
		}

		public void AbortProtocol(string moduleName, bool abortByUser)
		{
			// These four module names always give FatalError, even when the user asked for the
			// abort.
			if (moduleName == "GANTRY_X" || moduleName == "GANTRY_Y" || moduleName == "GANTRY_Z" || moduleName == "PIPETTE")
			{
			    AbortProtocol(Result.FatalError);
			    return;
			}

			// Abort protocol by user.
			if (abortByUser)
			{
				AbortProtocol(Result.AbortedByUser);
				return;
			}

			// Abort protocol by system.
			AbortProtocol(Result.Aborted);
		}

		/// <summary>
		/// Same as Pause(null): a pause with no message for the Paused event.
		/// </summary>
		public void Pause()
		{
			Pause(null);
		}

		/// <summary>
		/// Acts only while Running: it sets Pause, closes the gate so each process loop blocks at
		/// its next WaitOne, and raises Paused. Throws when Protocol is unset, even if the
		/// completion protocol is the one running.
		/// </summary>
		private void Pause(string message)
		{
			if (Protocol == null)
				throw new ArgumentNullException(@"No protocol is available! Cannot perform pause protocol.");
			
			// A repeated pause or a pause while idle only logs a message and returns before the
			// gate is touched.
			if (IsRunning == RunningState.Running)
			{
				IsRunning = RunningState.Pause;
				OnShowMessage("Pause running protocol");
			}
			else if (IsRunning == RunningState.Pause)
			{
				OnShowMessage("Paused");
				return;
			}
			else
			{
				OnShowMessage("Unable to pause. No protocol is running.");
				return;
			}

            // Threads block only at their WaitOne after an operation, so an operation already in
            // progress runs to its end first.
            Util.PauseProtocolManualResetEvent.Reset();
            OnPaused(message);
        }

		/// <summary>
		/// Throws when Protocol is unset. The gate opens in every other case, even when the state
		/// was not Pause.
		/// </summary>
		public void Resume()
		{
			if (Protocol == null)
				throw new ArgumentNullException("No protocol is available! Cannot perform resume protocol.");

			if (IsRunning == RunningState.Pause)
			{
				IsRunning = RunningState.Running;
				OnShowMessage("Resume paused protocol");
			}
			else
			{
				OnShowMessage("Unable to resume. No protocol is running.");
			}

			Util.PauseProtocolManualResetEvent.Set();
		}

		/// <summary>
		/// Has an effect only when a process loop checks the flag after ExecuteOperation returns;
		/// that operation then runs once more.
		/// </summary>
		public void Retry()
		{
			m_retryOperation = true;
		}


        public void SimulatorProtocolState(ConnectionType connectionType)
        {
            m_connectionType = connectionType;
        }

		#endregion

		#region Thread Start

		/// <summary>
		/// Runs the completion protocol's main program. It does not join parallel threads as the
		/// main run does. Its finally always sets Idle and raises RunCompleted with the Completion
		/// area.
		/// </summary>
		private void ThreadStartProtocolCompletion()
		{
            DateTime startTime = DateTime.Now;
            Result result = Result.Passed;
            // Start time comes from DateTime.Now here, whereas the other thread starts use
            // SystemDateTime.Now.
            IsRunning = RunningState.Running;

			try
			{
				// run main program
				if (CompletionProtocol.MainProgram != null && CompletionProtocol.MainProgram.Count > 0)
				{
					// An empty or null MainProgram skips the run but still goes through the
					// finally, so a Passed result is reported.
					OnShowMessage("Completion protocol starting.");
					m_runningProtocolArea = ProtocolArea.Completion;
					RunProtocol(CompletionProtocol.MainProgram);
				}
			}
			catch (ThreadAbortException e)
			{
				// AbortProtocol(Result) passes a Result as the state; any other abort leaves
				// result as Passed.
				if (e.ExceptionState is Result)
					result = (Result)e.ExceptionState;
				// Mono raises a pending abort again at the end of any catch inside this one; the
				// module aborts below must run, and the thread ends after the finally anyway.
				Thread.ResetAbort();
				
				Logger.Instance.LogData(new LogData
										{
											Class = LogDataType.Warning,
											Description =
												string.Format("Protocol aborted  by {0}", result.ToString())
										});
				// Cleared before being filled, so the table holds only the modules seen in this
				// abort.
				m_abortModuleTable.Clear();
				// Module cleanup runs only when the state shows a run in progress; an abort that
				// finds Idle leaves modules untouched.
				if (m_runProtocolThread != null)
				{
					if (IsRunning == RunningState.Running ||
						IsRunning == RunningState.Pause ||
						IsRunning == RunningState.WaitErrorDialog ||
						IsRunning == RunningState.WaitUserInput)
					{
						// Parallel threads are aborted under the table lock; the current thread is
						// skipped, since aborting it would end this cleanup.
						lock (m_threadTable)
						{
							foreach (Thread thread in m_threadTable.Keys)
							{
								// Preventing abort ourselves.
								if (thread != Thread.CurrentThread)
									thread.Abort();
							}
							m_threadTable.Clear();
						}

						// Closing all wait handles in the waiting list.
						lock (m_waitingList)
						{
							// Closes the handle of each pending Wait; the list itself is emptied
							// by the next CleanupForNewRun.
							foreach (Wait wait in m_waitingList)
							{
								wait.WaitComplete.Close();
							}
						}

						// Signalling the modules to abort asynchronous operations
						foreach (IModuleController moduleController in m_modulesController)
						{
							// Every module of every controller is aborted in turn; a failure in
							// one module does not stop the loop.
							foreach (ModuleBase moduleBase in moduleController.GetModules())
							{
								// Starts as true, so an exception with no inner exception, or one
								// whose inner exception is a UserAbortedException, still counts as
								// a successful abort and is not logged.
								var success = true;
								try
								{
									try
									{
										success = moduleBase.Abort();
										string status = success ? "Success" : "Failed";
										Logger.Instance.LogData(new LogData
										                        	{
										                        		Class = LogDataType.Information,
										                        		Description =
										                        			string.Format("Aborting...{0} - {1}",
										                        			              moduleBase.Name, 
																				  		  status)
										                        	});
									}
									catch (Exception ex)
									{
										// suppress the UseAbortedException because this is normal exception when user initiate the abort, which is already logged by the MessageSender
										if (ex.InnerException != null
											&& ex.InnerException.GetType() != typeof(UserAbortedException))
										{
											// Only other inner exceptions mark the module as
											// failed in AbortModuleTable.
											success = false;
											LogData logData = new LogData { Class = LogDataType.Warning, Description = "Exception happen during aborting.", StackTrace = ex.StackTrace };
											if (ex.InnerException != null)
												logData.Description = string.Format("Exception happen during aborting. {0}", ex.InnerException.Message);
											Logger.Instance.Log(logData);
										}
									}
								}
								finally
								{
									// Reseting the waithandles
									moduleBase.ResetCommunication();
									// ResetCommunication runs whatever Abort did. Only the first
									// result for a module name is kept when two controllers expose
									// the same name.
									if (!m_abortModuleTable.ContainsKey(moduleBase.Name))
										m_abortModuleTable.Add(moduleBase.Name, success);
								}
							}
						}

						// Call the Controller.ErrorHandler to process the system errror
						// do not perform error handler if protocol abort by user
						foreach (IModuleController moduleController in m_modulesController)
						{
                            // flag controller to indicate fw is interrupted, controller uses this flag to avoid checking rs (for performance)
                            moduleController.IsControllerFWHandling = true;

							// A user abort skips the controller-level SystemErrorHandler, but
							// FirmwareErrorHandler still runs for each module below.
							if (result != Result.AbortedByUser) 
								moduleController.SystemErrorHandler();

							// The finally clears IsControllerFWHandling even when a module's
							// FirmwareErrorHandler throws.
							try
                            {    
							    foreach (ModuleBase moduleBase in moduleController.GetModules())
							    {
								    moduleBase.FirmwareErrorHandler();
							    }
                            }
                            finally
                            {
                                moduleController.IsControllerFWHandling = false;
                            }
						}
					}
				}				
			}
			catch (System.Exception ex)
			{
				// Any other failure in the completion protocol is reported as Aborted, unlike the
				// main run, which reports Failed.
				result = Result.Aborted;
				Logger.Instance.Log(new LogData
				                    	{
				                    		Description = @"Error unable complete completion protocol.",
				                    		Class = LogDataType.Information
				                    	});
				Logger.Instance.Log(ex);
			}
			finally
			{
				// The completion message appears only for Passed; the execution time is logged for
				// every outcome.
				if (result == Result.Passed)
					OnShowMessage(@"Completion protocol completed.");

				// log total execution time and present to user as well
				DateTime stopTime = DateTime.Now;
				TimeSpan totalExecutionTime = stopTime - startTime;

				OnShowMessage(string.Format(@"Total Completion Protocol Execution Time: {0} s.", totalExecutionTime.TotalSeconds));

				// Idle is set before RunCompleted, so handlers of that event already see the
				// protocol as stopped.
				IsRunning = RunningState.Idle;
				OnRunCompleted(result, startTime, stopTime, totalExecutionTime, ProtocolArea.Completion);
			}
		}

		/// <summary>
		/// Runs only the error-protocol process whose ID equals m_errorHandlerID. Success is
		/// assumed at the start and cleared by the catch, or by ModulesController_ErrorDelegated
		/// while this area is active. No RunCompleted event is raised here.
		/// </summary>
		private void ThreadStartErrorHandler()
		{
			DateTime startTime = SystemDateTime.Now;
			SuccessExecuteErrorHandler = true;
			IsRunning = RunningState.Running;

			try
			{
				// run main program
				if (ErrorInterruptProtocol.MainProgram != null && ErrorInterruptProtocol.MainProgram.Count > 0)
				{
					// The area is set before running, so AbortProtocol targets this thread and
					// delegated errors take the error-handler branch.
					OnShowMessage("Error handler protocol starting.");
				    m_runningProtocolArea = ProtocolArea.ErrorInterruprHandler;
					RunErrorProtocol(ErrorInterruptProtocol.MainProgram, m_errorHandlerID);
				}
			}
			catch
			{
				// The bare catch also receives the ThreadAbortException from AbortProtocol, so an
				// aborted handler runs the same hardware error handling as a failed one.
				Logger.Instance.Log(new LogData
				                    	{
				                    		Description = @"Error unable complete handler protocol.",
				                    		Class = LogDataType.Information
				                    	});
				foreach (IModuleController moduleController in m_modulesController)
				{
                    // flag controller to indicate fw is interrupted, controller uses this flag to avoid checking rs (for performance)
                    moduleController.IsControllerFWHandling = true;

					// call for hw error handling
					moduleController.SystemErrorHandler();
                    try
                    {   
					    foreach (ModuleBase moduleBase in moduleController.GetModules())
					    {
						    moduleBase.FirmwareErrorHandler();
					    }
                    }
                    finally
                    {
                        // flag controller to indicate fw is completed, controller resume checking rs for error
                        moduleController.IsControllerFWHandling = false;
                    }
				}

				// Read by callers of RunErrorHandler after its Join returns.
				SuccessExecuteErrorHandler = false;
			}
			finally
			{
				// The finally runs on success, on failure and after an abort, and always leaves
				// the state Idle.
				if (SuccessExecuteErrorHandler)
					OnShowMessage(@"Error handler protocol completed.");
				else
					OnShowMessage(@"Error handler protocol failed to execute.");

				// Log total execution time and present to user as well.
				DateTime stopTime = SystemDateTime.Now;
				TimeSpan totalExecutionTime = stopTime - startTime;

				OnShowMessage(string.Format(@"Total Error Handler Protocol Execution Time: {0} s.", totalExecutionTime.TotalSeconds));

				IsRunning = RunningState.Idle;
			}
		}

		/// <summary>
		/// Runs the main program, waits for every parallel process, then picks the follow-up from
		/// the result. Passed goes to WaitUserInput or Idle; Failed, Aborted and FatalError run the
		/// error handler; AbortedByUser goes straight to Idle. RunCompleted is raised last on every
		/// path.
		/// </summary>
		private void ThreadStartProtocol()
		{
            DateTime startTime = SystemDateTime.Now;
            Result result = Result.Passed;
            IsRunning = RunningState.Running;

			try
			{
				// run main program
				if (Protocol.MainProgram != null && Protocol.MainProgram.Count > 0)
				{
					// Skipped for an empty or null MainProgram, in which case no End is reported
					// to the calculator.
					OnShowMessage("Main protocol starting.");
                    m_runningProtocolArea = ProtocolArea.MainProgram;
					RunProtocol(Protocol.MainProgram);
					// Marks the main thread's work as done in the calculator before parallel
					// threads are joined.
					m_runTimeCalculator.End(Thread.CurrentThread);
					OnShowMessage("Main protocol completed.");
				}

			    // Parallel threads remove themselves from the table under its lock, so keys are
			    // copied under the lock and joined outside it. The outer loop repeats because
			    // joined threads may have started more parallel processes.
			    List<Thread> threadList = null;
				while (m_threadTable.Count > 0)
				{
					threadList = new List<Thread>();
					lock (m_threadTable)
					{
						foreach (Thread thread in m_threadTable.Keys)
						{
							threadList.Add(thread);
						}
					}


					// Join returns at once for a thread that has already ended.
					foreach (Thread thread in threadList)
					{
						thread.Join();
					}
				}
			}
			catch (ThreadAbortException e)
			{
				// Sets result from the abort state; the cleanup below is the same as in the
				// completion thread.
				if (e.ExceptionState is Result)
					result = (Result) e.ExceptionState;
				// Mono raises a pending abort again at the end of any catch inside this one; the
				// module aborts below must run, and the thread ends after the finally anyway.
				Thread.ResetAbort();

				Logger.Instance.LogData(new LogData
				                        	{
				                        		Class = LogDataType.Warning,
				                        		Description =
				                        			string.Format("Protocol aborted  by {0}", result.ToString())
				                        	});
				m_abortModuleTable.Clear();
				if (m_runProtocolThread != null)
				{
					if (IsRunning == RunningState.Running ||
						IsRunning == RunningState.Pause ||
						IsRunning == RunningState.WaitErrorDialog ||
						IsRunning == RunningState.WaitUserInput)
					{
						// Aborts every tracked parallel thread except this one.
						lock (m_threadTable)
						{
							foreach (Thread thread in m_threadTable.Keys)
							{
								// Preventing abort ourselves.
								if (thread != Thread.CurrentThread)
									thread.Abort();
							}
							m_threadTable.Clear();
						}

						// Closing all wait handles in the waiting list.
						lock (m_waitingList)
						{
							foreach (Wait wait in m_waitingList)
							{
								wait.WaitComplete.Close();
							}
						}

						// Signalling the modules to abort asynchronous operations.
						foreach (IModuleController moduleController in m_modulesController)
						{
							foreach (ModuleBase moduleBase in moduleController.GetModules())
							{
								var success = true;
								try
								{
									try
									{
										success = moduleBase.Abort();
										string status = success ? "Success" : "Failed";
										Logger.Instance.LogData(new LogData
										                        	{
										                        		Class = LogDataType.Information,
										                        		Description =
										                        			string.Format("Aborting...{0} - {1}",
										                        			              moduleBase.Name, status)
										                        	});
									}
									catch (Exception ex)
									{
										// suppress the UseAbortedException because this is normal exception when user initiate the abort, which is already logged by the MessageSender
										if (ex.InnerException != null
											&& ex.InnerException.GetType() != typeof(UserAbortedException))
										{
											success = false;
											LogData logData = new LogData { 
                                                Class = LogDataType.Warning, Description = "Exception happen during aborting.", StackTrace = ex.StackTrace };
											if (ex.InnerException != null)
												logData.Description = string.Format("Exception happen during aborting. {0}", ex.InnerException.Message);
											Logger.Instance.Log(logData);
										}
									}
								}
								finally
								{
									// Resetting the waithandles.
									moduleBase.ResetCommunication();

                                    // update the aborted module table to track the abort result.
									if (!m_abortModuleTable.ContainsKey(moduleBase.Name))
										m_abortModuleTable.Add(moduleBase.Name, success);
								}
							}
						}

						// Call the Controller.ErrorHandler to process the system errror
						// do not perform error handler if protocol abort by user
						foreach (IModuleController moduleController in m_modulesController)
						{
                            // flag controller to indicate fw is interrupted, controller uses this flag to avoid checking rs (for performance)
                            moduleController.IsControllerFWHandling = true;
						    
							if (result != Result.AbortedByUser) 
								moduleController.SystemErrorHandler();

						    try
                            {								
							    foreach (ModuleBase moduleBase in moduleController.GetModules())
							    {
								    moduleBase.FirmwareErrorHandler();
							    }
                            }
                            finally
                            {
                                // flag controller to indicate fw is completed, controller resume checking rs for error
                                moduleController.IsControllerFWHandling = false;
                            }
						}
					}
				}
			}
			catch (OverRetryLimitException)
			{
				// Retry limit exceeded ends the run as Aborted, which then starts the error
				// handler.
				result = Result.Aborted;
				OnShowMessage("Retry failed. Protocol is aborted!");
			}
			catch (Exception e)
			{
                // Any other exception, including a missing module controller, ends the run as
                // Failed.
                result = Result.Failed;
                Logger.Instance.Log(e);
			}
			finally
			{
				// Final cleaning.
				lock (m_threadTable)
				{
					// Any thread still in the table is aborted here on every outcome, including a
					// normal finish where the table is already empty.
					foreach (Thread thread in m_threadTable.Keys)
					{
						thread.Abort();
					}
					m_threadTable.Clear();
				}

				// Resets every module's communication after every run, whatever the result.
				foreach (IModuleController moduleController in m_modulesController)
				{
					foreach (ModuleBase moduleBase in moduleController.GetModules())
					{
						// Reset the waithandles.
						moduleBase.ResetCommunication();
					}
				}

				// Log total execution time and present to user as well.                
                DateTime stopTime = SystemDateTime.Now;
                TimeSpan totalExecutionTime = stopTime - startTime;

                OnShowMessage(string.Format(@"Total Protocol Execution Time: {0} s.", totalExecutionTime.TotalSeconds));

				switch (result)
				{
					case Result.Passed:
						{
							OnShowMessage("Protocol run completed!");

                            // For example, a completion protocol with one process and zero
                            // operations counts as empty and leads to Idle, while two empty
                            // processes lead to WaitUserInput.
                            bool isCompleteProtocolEmpty = (m_completionProtocol == null || m_completionProtocol.MainProgram == null);
                            bool isCompleteProtocolContainsOnlyEmptyProcess = (!isCompleteProtocolEmpty && m_completionProtocol.MainProgram.Count == 1 && m_completionProtocol.MainProgram[0].Operations.Count == 0);
                            if (isCompleteProtocolEmpty || isCompleteProtocolContainsOnlyEmptyProcess)
                            {
                                IsRunning = RunningState.Idle;
                            }
                            else
                            {
							    IsRunning = RunningState.WaitUserInput;
                            }
							break;
						}
					case Result.Failed: // for executing the error handler for basic/unknown firmware/software error
					case Result.Aborted: // for executing the error handler to protect the device
					case Result.FatalError:
						{
							// The error handler runs on this thread and blocks here; Idle is set
							// only after it returns.
							OnProtocolAborted();
							RunErrorHandler(result);
							IsRunning = RunningState.Idle;
							break;
						}
					case Result.AbortedByUser:
						{
							// A user abort runs no error handler at all.
							OnProtocolAborted();
							IsRunning = RunningState.Idle;
							break;
						}
				}

				// RunningProtocolArea may read ErrorInterruprHandler here if the error-handler
				// protocol ran after the failure.
				OnRunCompleted(result, startTime, stopTime, totalExecutionTime, RunningProtocolArea);				
			}
		}

		#endregion

		#region Private Methods

        /// <summary>
        /// Runs the top-level processes in list order on the calling thread. Invoked processes are
        /// skipped and run only through InvokeProcess or ConditionInvoke. m_currentProtocol is set
        /// first so those lookups search this list.
        /// </summary>
        private void RunProtocol(List<Process> protocol)
		{
			m_currentProtocol = protocol;
            for (int index = 0; index < protocol.Count; index++)
			{
                // Invoked Process Operation will automatically call the invoked process to run when needed.
                // Check whether  the Invoked Process is invoked by looping through this Process and this Process is not an invoked Process.
                if (!protocol[index].IsInvokedProcess)
                {
                    RunProcess(protocol[index]);
                }
			}
		}

		/// <summary>
		/// Runs every process whose ID equals interruptID, so two processes sharing that ID both
		/// run.
		/// </summary>
		private void RunErrorProtocol(List<Process> protocol, int interruptID)
		{
            m_currentProtocol = protocol;
			m_runningProtocolArea = ProtocolArea.ErrorInterruprHandler;

            for (int index = 0; index < protocol.Count; index++)
            {
                if (protocol[index].ID == interruptID)
                {
                    RunProcess(protocol[index]);
                }
            }
		}

		/// <summary>
		/// Thread body for a parallel invoked process. It finds its Process in m_threadTable and
		/// runs it with the same loop, retry and pause handling as RunProcess. Other exceptions are
		/// turned into System errors and passed to ModulesController_ErrorDelegated, since nothing
		/// else catches on this thread.
		/// </summary>
		private void RunParallelProcess()
		{
			Operation currentOperation = null;
			try
			{
				// A missing entry throws inside the try, so it is reported as an unknown system
				// error with ID -1.
				var currentProcess = m_threadTable[Thread.CurrentThread];
				OnProcessStarted(currentProcess, m_runningProtocolArea, ProcessBehaviour.Parallel);

				// Loop counters belong to this one pass of the process, so the same process
				// running elsewhere keeps its own counts.
				var loopCounters = new Dictionary<StartLoop, uint>();
				for (int index = 0; index < currentProcess.Operations.Count; index++)
				{
					// Give sufficient time for the main thread to execute.
					// Please do not remove.
					Thread.Sleep(50);

					// ProcessName is stamped on the shared Operation object before use, so event
					// and error data carry the process being run.
					currentOperation = currentProcess.Operations[index];
                    currentOperation.ProcessName = currentProcess.Name;
					
					if (!currentOperation.IsEnabled)
						continue;

					OnOperationStarted(currentOperation);

					// Host operations never reach a module controller, and after one the loop
					// continues past the retry check.
					if (currentOperation.Module == "Host")
					{
						ProcessHostOperation(currentProcess, currentOperation, loopCounters);
						if (currentOperation.GetType() == typeof(EndLoop))
						{
							// Walks backward to the StartLoop paired with this EndLoop; each
							// EndLoop met on the way raises nested and skips one StartLoop.
							// Example: StartLoop(Loop 3) at index 0, operation at 1, EndLoop at 2.
							// The counter goes 3, 2, 1; at 3 and 2 the index becomes -1, so index
							// 0 runs again, and at 1 the loop is left. The body runs three times.
							var nested = 0;
							for (var countdownIndex = index - 1; countdownIndex >= 0; countdownIndex--)
							{
								if (currentProcess.Operations[countdownIndex] is StartLoop)
								{
									if (nested > 0)
									{
										nested--;
										continue;
									}

									if (nested != 0) 
										continue;
									
									// repeat only applicable for the same level of nested loop
									// do not repeat at beginning of the matched loop start
									if (loopCounters[((StartLoop) currentProcess.Operations[countdownIndex])] > 1)
									{
										// currently reading sensor interval:command(loop) - sleep(dwell) - reading(end loop) - response(command)
										index = countdownIndex - 1;
										break;
									}
								    Logger.Instance.LogData(new LogData
								                            	{
								                            		Class = LogDataType.Information,
								                            		Description = currentOperation.Description,
								                            		Process = currentProcess.Name
								                            	});
									break;
								}
								if (currentProcess.Operations[countdownIndex] is EndLoop)
								{
									nested++;
								}
							}
						}
						// Pausing takes effect between operations, after each host operation as
						// well.
						Util.PauseProtocolManualResetEvent.WaitOne();
						continue;
					}

					// No supporting controller throws, which lands in the generic catch below and
					// is delegated as an unknown system error.
					var moduleController = GetModuleController(currentOperation);
					if (moduleController == null)
						throw new System.Exception(string.Format("Modules controller for operation '{0}' in module '{1}' not found.",
															  currentOperation.Name,
															  currentOperation.Module));

					moduleController.ExecuteOperation(currentOperation);
					// The index is stepped back by one so that the loop's increment reruns this
					// same operation.
					if (m_retryOperation)
					{
						Logger.Instance.Log(new LogData
						                    	{
						                    		Description = "Retrying operation... " + currentOperation
						                    	});
						index--;
						m_retryOperation = false;
					}

					// Blocks here while paused; Resume or a user abort reopens the gate.
					Util.PauseProtocolManualResetEvent.WaitOne();
				}
				OnProcessCompleted(currentProcess, m_runningProtocolArea, ProcessBehaviour.Parallel);

				// Removing the running thread from the table.
				lock (m_threadTable)
				{
					// Removal happens only on a normal finish; an abort leaves the cleanup to the
					// thread that ran the abort.
					m_threadTable.Remove(Thread.CurrentThread);
				}
			}
			catch (ThreadAbortException ex)
			{

				// An abort ends this thread after logging; the aborting thread handles the
				// modules.
				OnShowMessage(ex.Message);
			}
			catch (Exception ex) // unknow exception will be convert into system exception - fatal error
			{
				// for unknown system error
				OnShowMessage(ex.Message);

                // -1 and empty strings mark a failure before any operation was reached.
                int id = currentOperation != null ? currentOperation.ID : -1;
                string opName = currentOperation != null ? currentOperation.Name: string.Empty;
                string procName = currentOperation != null ? currentOperation.ProcessName : string.Empty;
                // Known system errors get their handling data from the library by error name; all
                // others get the unknown-error data for module System.
                if (ex is SystemErrorException)
				{
					SystemErrorException systemError = (ex as SystemErrorException);

					List<ErrorHandlingData> sysErrors = ErrorLibrary.Instance.GetSystemHandling("System", systemError.ErrorName);
					this.ModulesController_ErrorDelegated(this, new ErrorDelegatedEventArgs(ex, sysErrors,
                        				 											 "System",
                        				 											 id,
                        				 											 opName,
                        				 											 procName));
				}
				else
				{
					List<ErrorHandlingData> sysError = new List<ErrorHandlingData>();
					sysError.Add(ErrorLibrary.Instance.GetUnknownErrorHandlingData("System", string.Empty));
                    
					this.ModulesController_ErrorDelegated(this,
                        				 new ErrorDelegatedEventArgs(ex, sysError,                                                                                                            
                        				 							 "System",
                        				 							 id,
                        				 							 opName,
                        				 							 procName));
				}				
			}			
		}

        /// <summary>
        /// Runs one process in place; exceptions go to the caller, so nested invocations fail the
        /// outer run. It shares the loop, retry and pause logic of RunParallelProcess but reports
        /// Sequential behaviour.
        /// </summary>
        private void RunProcess(Process process)
        {
            // Each sequential process, invoked ones too, overwrites the handler ID, so after
            // nesting the last one started decides which error handler runs.
            m_errorHandlerID = process.ErrHandler;
            OnProcessStarted(process, m_runningProtocolArea, ProcessBehaviour.Sequential);
   

			// Fresh counters per call, so a process invoked twice starts its loops again at full
			// count.
			var loopCounters = new Dictionary<StartLoop, uint>();
			for (int index = 0; index < process.Operations.Count; index++)
			{
				// Give sufficient time for the main thread to execute.
				// Please do not remove.
				Thread.Sleep(50);

				// Each operation waits 50 ms before it starts, including repeats from loops and
				// retries; for example, 20 operations add at least one second.
				Operation currentOperation = process.Operations[index];
                currentOperation.ProcessName = process.Name;
				
				if (!currentOperation.IsEnabled)
					continue;

				OnOperationStarted(currentOperation);

				// Host operations are handled inline; an EndLoop may move the index back to its
				// StartLoop.
				if (currentOperation.Module == "Host")
				{
					ProcessHostOperation(process, currentOperation, loopCounters);
					if (currentOperation.GetType() == typeof(EndLoop))
					{
						// Same backward search as RunParallelProcess; a counter above 1 moves the
						// index just before its StartLoop. At 1 the EndLoop description is logged
						// and execution goes on past the loop.
						var nested = 0;
						for (var countdownIndex = index - 1; countdownIndex >= 0; countdownIndex--)
						{
							if (process.Operations[countdownIndex] is StartLoop)
							{
								if (nested > 0)
								{
									nested--;
									continue;
								}

								if (nested != 0)
									continue;

								// repeat only applicable for the same level of nested loop
								// do not repeat at beginning of the matched loop start
								if (loopCounters[((StartLoop) process.Operations[countdownIndex])] > 1)
								{
									// currently reading sensor interval:command(loop) - sleep(dwell) - reading(end loop) - response(command)
									index = countdownIndex - 1;
									break;
								}
								Logger.Instance.LogData(new LogData
														{
															Class = LogDataType.Information,
															Description = currentOperation.Description,
															Process = process.Name
														});
								break;
							}
							if (process.Operations[countdownIndex] is EndLoop)
							{
								nested++;
							}
						}
					}
					// Host operations also honour a pause before the next operation.
					Util.PauseProtocolManualResetEvent.WaitOne();
					continue;
				}

				// First controller in registration order that reports support wins.
				var moduleController = GetModuleController(currentOperation);
				if (moduleController == null)
					throw new System.Exception(string.Format("Modules controller for operation '{0}' in module '{1}' not found.",
														  currentOperation.Name,
														  currentOperation.Module));

				moduleController.ExecuteOperation(currentOperation);

				// Retry only affects module operations, because host operations continue before
				// reaching this check.
				if (m_retryOperation)
				{
					Logger.Instance.Log(new LogData { Description = @"Retrying operation... " + currentOperation });
					index--;
					m_retryOperation = false;
				}
				Util.PauseProtocolManualResetEvent.WaitOne();
			}

            OnProcessCompleted(process, m_runningProtocolArea, ProcessBehaviour.Sequential);
        }

		/// <summary>
		/// Dispatches on exact runtime type, so subclasses of these types fall through to the
		/// unrecognized branch, except EndLoop, which is tested with is. Every branch ends in
		/// OnOperationCompleted with Success, which records completion and may release Wait
		/// operations.
		/// </summary>
		private void ProcessHostOperation(Process process, Operation operation, System.Collections.Generic.Dictionary<StartLoop, uint> startLoopCount)
		{
			if (operation.GetType() == typeof (Dwell))
			{
				var dwell = operation as Dwell;

				Logger.Instance.LogData(new LogData
				                        	{
				                        		Class = LogDataType.Information,
				                        		Description = operation.Description,
				                        		Process = process.Name
				                        	});

                // In simulator mode every dwell takes one second; otherwise Duration is in
                // seconds, so 30 sleeps 30000 ms.
                if (m_connectionType == ConnectionType.Simulator)
                {
                    Thread.Sleep(1000);
                }
                else
                {
				    Thread.Sleep(dwell.Duration * 1000);
                }

				Logger.Instance.LogData(new LogData
				                        	{
				                        		Class = LogDataType.Information,
				                        		Description =
				                        			string.Format("Completed: {0}", dwell.Description),
				                        		Process = process.Name
				                        	});

				OnOperationCompleted(operation, new OperationCompletedEventArgs(operation, OperationResult.Success, null, Name));
				return;
			}

			if (operation.GetType() == typeof(Pause))
			{
				var pause = operation as Pause;
				// The Pause operation is reported complete at once; the thread then blocks at the
				// WaitOne in its process loop until resumed.
				Pause(pause.Info);
				OnOperationCompleted(operation, new OperationCompletedEventArgs(operation, OperationResult.Success, null, Name));
				return;
			}

			if (operation.GetType() == typeof (InvokeProcess))
			{
				var currentOperation = operation as InvokeProcess;
                // Only processes in the list now running are searched; a missing ID throws a
                // system exception to the calling loop.
                var invokedProcess = m_currentProtocol.FirstOrDefault(n => n.ID == currentOperation.ProcessID);
				if (invokedProcess == null)
					throw Agilent.Exquisitor.Compact.BlueJay.
						ErrorResources.GetSystemException("Invoked process ID {0} of operation {1} not found.", 
                            currentOperation.ProcessID, currentOperation.ID);

				if (currentOperation.Type == ProcessBehaviour.Sequential)
				{
					RunProcess(invokedProcess);
				}
				else
				{
					// A parallel invocation is reported complete as soon as its thread starts, not
					// when the invoked process ends.
					var run = new Thread(RunParallelProcess)
					          	{
					          		Name = invokedProcess.Name
					          	};
					m_runTimeCalculator.Start(run);
					lock (m_threadTable)
					{
						// Added before Start, since RunParallelProcess reads its own entry first
						// thing.
						m_threadTable.Add(run, invokedProcess);
					}
					run.Start();
				}

				OnOperationCompleted(operation, new OperationCompletedEventArgs(operation, OperationResult.Success, null, Name));
				return;
			}

            if (operation.GetType() == typeof(ConditionInvoke))
            {
                var currentOperation = operation as ConditionInvoke;
                var invokedProcess = m_currentProtocol.FirstOrDefault(n => n.ID == currentOperation.ProcessID);
                // The condition must match both key and value in the main protocol's
                // ConditionTable.
                bool containsCondition = m_mainProtocol.ConditionTable.Any(n => n.ConditionKey == currentOperation.ConditionKey && n.ConditionValue == currentOperation.ConditionValue);

                if (containsCondition)
                {                    
                    Logger.Instance.Log(new LogData { 
                        Description = string.Format("Condition found, key:{0}, value:{1} ",currentOperation.ConditionKey,currentOperation.ConditionValue), Class = LogDataType.Debug, 
                        Operation =  currentOperation.ID.ToString(), Process = process.Name});

                    // A missing target process only throws when the condition matched; otherwise
                    // the lookup result is unused.
                    if (invokedProcess == null)
                        throw Agilent.Exquisitor.Compact.BlueJay.ErrorResources.GetSystemException("Invoked process ID {0} of operation {1} not found.", currentOperation.ProcessID, currentOperation.ID);

                    if (currentOperation.Type == ProcessBehaviour.Sequential)
                    {
                        RunProcess(invokedProcess);
                    }
                    else
                    {
                        var run = new Thread(RunParallelProcess)
                        {
                            Name = invokedProcess.Name
                        };
                        m_runTimeCalculator.Start(run);
                        lock (m_threadTable)
                        {
                            m_threadTable.Add(run, invokedProcess);
                        }
                        run.Start();
                    }
                    OnOperationCompleted(operation, new OperationCompletedEventArgs(operation, OperationResult.Success, null, Name));
                    return;
                }
                else
                {
                    Logger.Instance.Log(new LogData
                    {
                        Description = string.Format("Condition not found, key:{0}, value:{1} ", currentOperation.ConditionKey, currentOperation.ConditionValue),
                        Class = LogDataType.Debug,
                        Operation = currentOperation.ID.ToString(),
                        Process = process.Name
                    });
                    OnOperationCompleted(operation, new OperationCompletedEventArgs(operation, OperationResult.Success, null, Name));
                    return;
                }
            }
            
			if (operation.GetType() == typeof(Wait))
			{
                var currentOperation = operation as Wait;
				// The completed list is checked and the Wait is added while m_waitingList is held,
				// so a completion cannot slip between the check and the add. CheckWaitingList
				// needs that same lock and either finds the target already recorded or finds the
				// Wait in the list.
				lock (m_waitingList)
				{
					lock (m_completedOperation)
					{
						if (m_completedOperation != null &&
							m_completedOperation.Any(n => n.ID == currentOperation.TargetID))
						{
							OnOperationCompleted(operation,
							                     new OperationCompletedEventArgs(operation, OperationResult.Success, null,
							                                                     Name));
							return;
						}
					}

					m_waitingList.Add(currentOperation);
				}
				// Blocks this thread until CheckWaitingList signals the handle; it is not held
				// under any lock.
				currentOperation.WaitComplete.WaitOne();
				OnOperationCompleted(operation, new OperationCompletedEventArgs(operation, OperationResult.Success, null, Name));
				return;
			}

			if (operation.GetType() == typeof (StartLoop))
			{
				var loop = operation as StartLoop;
				// The first visit stores the full Loop count; later visits count down.
				if (!startLoopCount.ContainsKey(loop))
				{
					startLoopCount.Add(loop, loop.Loop);
				}
				else
				{
					// Reset the counter for inner loops to avoid out of control counter issue
					for (int i = 0; i < startLoopCount.Count; i++)
					{
						// On a repeat of an outer loop, every counter whose loop ID is greater
						// than this one is reset to one above its full Loop value, so the
						// decrement on its next visit leaves the full value. An inner loop that
						// already ran down to 1 would otherwise stay at 1 and never repeat on the
						// next outer pass. This relies on inner loops having higher IDs.
						var innerLoop = startLoopCount.ElementAt(i).Key;
						// Only counters for loops with a higher ID are reset; the loop being
						// repeated is decremented below.
						if (innerLoop.ID > loop.ID)
						{
							startLoopCount[innerLoop] = innerLoop.Loop + 1;
						}
					}

					startLoopCount[loop] = startLoopCount[loop] - 1;
				}
				// Iteration number from the remaining count: with Loop 3 the counter 3, 2, 1 logs
				// 1/3, 2/3, 3/3. A Loop of 0 or 1 both log iteration 1 and run the body once.
				uint currentLoopCount = loop.Loop - startLoopCount[loop] + 1;
				Logger.Instance.LogData(new LogData
				                        	{
				                        		Class = LogDataType.Information,
				                        		Description = string.Format("Loop iteration {0}/{1}", currentLoopCount, loop.Loop),
				                        		Operation = loop.ID.ToString(),
				                        		Process = process.Name
				                        	});
				OnOperationCompleted(operation, new OperationCompletedEventArgs(operation, OperationResult.Success, null, Name));
				return;
			}

			// Only reports completion; the repeat is decided by the calling process loop.
			if (operation is EndLoop) // check if its end of loop
			{
				OnOperationCompleted(operation, new OperationCompletedEventArgs(operation, OperationResult.Success, null, Name));
				return;
			}
			
			// An unknown host operation is logged at Trace level and still reported as a success,
			// so the process continues.
			Logger.Instance.LogData(new LogData
			                        	{
			                        		Class = LogDataType.Trace,
			                        		Description = operation != null ? string.Format(@"Unrecognized host operation - {0}", operation.Name) : "Null host operation object",
			                        		Operation = operation != null ? operation.ID.ToString() : "Null",
			                        		Process = process.Name
			                        	});
			OnOperationCompleted(operation, new OperationCompletedEventArgs(operation, OperationResult.Success, null, Name));
		}

		/// <summary>
		/// Returns null when no controller supports the operation; callers throw in that case.
		/// </summary>
		private IModuleController GetModuleController(Operation operation)
		{
			foreach (IModuleController moduleController in m_modulesController)
			{
				if (moduleController.IsSupportedOperation(operation))
				{
					return moduleController;
				}
			}
			return null;
		}

        /// <summary>
        /// Matches both device name and operation support; the first such controller wins.
        /// </summary>
        private IModuleController GetModuleController(string deviceName, Operation operation)
        {
            foreach (IModuleController moduleController in m_modulesController)
            {
                if (moduleController.Device == deviceName && moduleController.IsSupportedOperation(operation))
                {
                    return moduleController;
                }
            }
            return null;
        }

		/// <summary>
		/// Messages are only logged; no event is raised.
		/// </summary>
		private void OnShowMessage(string message)
		{
			Logger.Instance.Log(new LogData { Description = message, Class = LogDataType.Information });
		}

		private void OnShowWarning(string message)
		{
			Logger.Instance.Log(new LogData { Description = message, Class = LogDataType.Warning });
		}

		#endregion

		#region Event Handlers

		private void OnRunCompleted(Result result, DateTime startTime, DateTime stopTime, TimeSpan totalExecutionTime, ProtocolArea protocolArea)
		{
			if (RunCompleted != null)
				RunCompleted(this, new RunCompletedEventArgs(result, startTime, stopTime, totalExecutionTime, protocolArea));
		}

        /// <summary>
        /// The calculator is fed only in Protocol mode while the main program runs, so completion
        /// and error-handler work leave the estimate alone.
        /// </summary>
        private bool ValidateRunTimeCalculator()
        {
            return m_runTimeCalculator != null
                && ProtocolMode == ProtocolMode.Protocol
                && m_runningProtocolArea == ProtocolArea.MainProgram;
        }

		/// <summary>
		/// Shared exit for host and module completions. It records the operation, notifies the
		/// Inspector, raises OperationCompleted with the running area and feeds the calculator.
		/// Inspector exceptions are logged and swallowed, so the run continues.
		/// </summary>
		private void OnOperationCompleted(object sender, OperationCompletedEventArgs e)
		{
			UpdateCompletedOperation(e.Operation);

            // DO NOT remove this code block
			if (Inspector != null)
			{
				// Notify its intereted parties. 
				try
				{
					Inspector.OnOperationCompleted(e.Operation);
				}
				catch (Exception ex)
				{
					Logger.Instance.LogData(new LogData {
						Area = LogArea.Protocol,
						Class = LogDataType.Error,
						Description = "Failed to execute inspector at operation" + Environment.NewLine + ex.ToString(),
						Operation = e.Operation.ID.ToString()
					});
				}
			}

			if (OperationCompleted != null)
			{
				// The area is written on the event data only when someone is subscribed.
				e.ProtocolArea = m_runningProtocolArea;
				OperationCompleted(sender, e);
			}

            if (ValidateRunTimeCalculator())
                m_runTimeCalculator.OnOperationCompleted(e.Operation);
		}

		/// <summary>
		/// Signals every Wait targeting the completed ID. Matches are collected first and removed
		/// afterwards, because the list cannot change inside its own foreach. A failing Set still
		/// removes the Wait.
		/// </summary>
		private void CheckWaitingList(Operation completedOperation)
		{
			var removeList = new List<Wait>();

			lock (m_waitingList)
			{
				foreach (Wait wait in m_waitingList)
				{
					if (wait.TargetID == completedOperation.ID)
					{
						try
						{
							wait.WaitComplete.Set();
						}
						catch
						{
						}
						finally
						{
							// If exception caught while setting waithandle, remove the wait anyway. Or will hang whole system.
							removeList.Add(wait);
						}
					}
				}

				foreach (Wait operation in removeList)
				{
					m_waitingList.Remove(operation);
				}
			}
			removeList = null;
		}

		private void OnPaused (string message)
		{
			if (Paused != null)
				Paused(this, new PausedEventArgs(m_runningProtocolArea, message));
		}

		private void OnProtocolRunning ()
		{
			if (ProtocolRunning != null)
				ProtocolRunning(this, EventArgs.Empty);
		}

		private void OnProtocolAborted ()
		{
			if (ProtocolAborted != null)
				ProtocolAborted(this, EventArgs.Empty);
		}

		/// <summary>
		/// Matches on device name only and returns the first match, or null.
		/// </summary>
		public IModuleController GetModuleController(string deviceName)
		{
			for (int e = 0; e < m_modulesController.Count ; e++)
			{
				if (m_modulesController[e].Device == deviceName)
					return m_modulesController[e];
			}
			return null;
		}

		private void ModulesController_OperationCompleted(object sender, OperationCompletedEventArgs e)
		{
			// The operation is recorded here and again in OnOperationCompleted; the duplicate
			// check there prevents a second entry.
			UpdateCompletedOperation(e.Operation);

			OnOperationCompleted(sender, e);
		}

		/// <summary>
		/// This interception controls whether to delegate the error to master control to interpret or further process.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ModulesController_ErrorDelegated(object sender, ErrorDelegatedEventArgs e)
		{
			// Decides how a delegated error is handled. During the error handler, with idle
			// errors, on exceeded retries or with a StopProtocol action, it forwards the error and
			// aborts as a system abort. In Diagnostic mode the error is only logged or ignored.
			// Otherwise the state becomes WaitErrorDialog and the error is forwarded.
			if (m_runningProtocolArea == ProtocolArea.ErrorInterruprHandler)
			{    
				SuccessExecuteErrorHandler = false;
				OnErrorDelegated(e);

				// Execution to Error Handler process fails, abort entire protocol.
				AbortProtocol(e.ModuleName, false);
				return;
			}

			// AbortProtocol with abortByUser false gives FatalError for gantry and pipette modules
			// and Aborted for others, so the error handler runs afterwards.
			if (e != null && e.IsIdleErrors || e.Exception is OverRetryLimitException)
            {
				OnErrorDelegated(e);
				AbortProtocol(e.ModuleName, false);
				return;
			}


            // In Diagnostic mode the error is not forwarded; reset and abort-operation failures
            // are ignored, and other errors are logged and marked to abort.
            if (ProtocolMode == ProtocolMode.Diagnostic)
            {
				if (e.Exception is FailedResetException || e.Exception is AbortOperationException)
					return;
				Logger.Instance.Log(e.Exception);
				e.IsRetry = RetryAction.Abort;
                return;
            }

			// Any StopProtocol entry among the handling data aborts the protocol at once.
			bool isAbortAction  = e.ErrorData != null && e.ErrorData.Any(n => n.ActionType == ErrorAction.StopProtocol);
			if (isAbortAction)
			{
				OnErrorDelegated(e);
				AbortProtocol(e.ModuleName, false);
				return;
			}

            // WaitErrorDialog is set before listeners are told, so they see that state when
            // handling the error.
            IsRunning = RunningState.WaitErrorDialog;
            OnErrorDelegated(e);
			
		}

		/// <summary>
		/// The operation itself is the event sender; the args carry only the area and the operation
		/// ID.
		/// </summary>
		private void OnOperationStarted(Operation operation)
		{
			if (OperationStarted != null)
				OperationStarted(operation, new OperationStartedEventArgs(m_runningProtocolArea, operation.ID));
		}

		private void OnProcessStarted(Process process, ProtocolArea area, ProcessBehaviour processBehavior)
		{
			if (ProcessStarted != null)
				ProcessStarted(process, new ProcessStartedEventArgs(area, process.ID, process.IsInvokedProcess, processBehavior));
		}

		/// <summary>
		/// The calculator is updated after the event, and only when ValidateRunTimeCalculator
		/// passes.
		/// </summary>
		private void OnProcessCompleted(Process process, ProtocolArea area, ProcessBehaviour processBehavior)
		{
			if (ProcessCompleted != null)
				ProcessCompleted(process, new ProcessCompletedEventArgs(area, process.ID, process.IsInvokedProcess, processBehavior));

            if (ValidateRunTimeCalculator())
                m_runTimeCalculator.OnProcessCompleted(process, processBehavior);
		}

		/// <summary>
		/// Records completions only in Protocol mode, so Wait release through CheckWaitingList
		/// happens only there. Null operations are ignored, and an operation equal to one already
		/// recorded is not added twice.
		/// </summary>
		private void UpdateCompletedOperation(Operation operation)
		{
			if (operation == null)
				return;

			if (ProtocolMode == ProtocolMode.Protocol)
			{
				if (m_completedOperation == null)
					m_completedOperation = new List<Operation>();

				lock (m_completedOperation)
				{
					if (!m_completedOperation.Any(x => x.Equals(operation)))
						m_completedOperation.Add(operation);
				}

				CheckWaitingList(operation);
			}
		}

		#endregion
    }
}
