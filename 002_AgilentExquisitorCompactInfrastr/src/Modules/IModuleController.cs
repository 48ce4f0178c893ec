/*
 * Contract for a controller that runs operations on its modules, with InitializeController and
 * CloseController bracketing its life and IsControllerInitialized reporting the state. Callers can
 * test an operation with IsSupportedOperation or GetSupportedOperationsType before
 * ExecuteOperation. ExecuteOperation returns nothing, so outcomes reach callers only through the
 * OperationCompleted and ErrorDelegated events or the ExecutionSummary text.
 */
using System;
using System.Collections.Generic;

using Agilent.Exquisitor.Compact.Infrastructure.Operations;

namespace Agilent.Exquisitor.Compact.Infrastructure.Modules
{
    public interface IModuleController
    {
        string Name { get; }
        string Device { get; set; }
        string DeviceSetting { get; set; }
        bool IsControllerInitialized { get; }
        bool IsControllerFWHandling { get; set; }
        bool ShowExecutionSummaryAfterCompleted { get; set; }
        string ExecutionSummary { get; }

        void ExecuteOperation(Operation operation);
        bool IsSupportedOperation(Operation operation);
        List<Type> GetSupportedOperationsType();
        List<ModuleBase> GetModules();
        void InitializeController();
        void CloseController();
        void SystemErrorHandler();
        event EventHandler<OperationCompletedEventArgs> OperationCompleted;
        event EventHandler<ErrorDelegatedEventArgs> ErrorDelegated;
    }

}
