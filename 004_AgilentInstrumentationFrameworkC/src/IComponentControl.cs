namespace Agilent.Instrumentation.Framework.Core
{
    /// <summary>
    /// Initialized and Disposed Control Interface
    /// </summary>
    internal interface IComponentControl
    {
        /// <summary>
        /// Initialize Control by component name.
        /// This method is to blind a control object to particular component
        /// </summary>
        /// <param name="ParentComponent">Name of parent component</param>
        /// <param name="Component">Component to blind</param>
        /// <param name="ComponentName">Component name to blind</param>
        /// <param name="Style">Component style to blind. e.g. current_procedure; parameter;etc..</param>
        object CreateControl(object ParentComponent, string Component, string ComponentName, string Style);

        /// <summary>
        /// Dispose Control
        /// This method is to discard all create control objects
        /// so to avoid object locked by some component
        /// </summary>
        /// <param name="ComponentName">Component name to discard</param>
        /// <param name="childDispose">If true will search and destroy boundary instrument components</param>
        void DisposeControl(string ComponentName, bool childDispose);
    }
}
