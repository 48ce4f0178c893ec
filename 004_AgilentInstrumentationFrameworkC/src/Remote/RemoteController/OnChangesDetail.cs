using System;

namespace Agilent.Instrumentation.Framework.Core.Remote.RemoteController
{
    /// <summary>
    /// OnChange event details class
    /// </summary>
    public class OnChangesDetail : EventArgs
    {
        /// <summary>
        /// Both values are assigned only in the constructor, so the details never change after the
        /// event is raised; nulls are kept as given.
        /// </summary>
        string _type;
        string _data;

        /// <summary>
        /// Gets the type
        /// </summary>
        public string Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Gets the data
        /// </summary>
        public string Data
        {
            get { return _data; }
        }

        /// <summary>
        /// Parameterized constructor with type As String,data As String
        /// </summary>
        /// <param name="Type">Destination of event</param>
        /// <param name="Data">Details occured in event.</param>
        public OnChangesDetail(string Type, string Data)
        {
            _type = Type;
            _data = Data;
        }
    }
}
