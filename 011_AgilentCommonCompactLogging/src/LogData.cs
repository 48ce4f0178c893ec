using System;

namespace Agilent.Common.Compact.Logging
{
    /// <summary>
    /// This is data send to the log.
    /// </summary>
    public class LogData
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public LogData()
        {
            // Stamped with local time at construction, so an entry built early and logged later
            // carries its creation time, not its send time. Object initializers run after this
            // constructor, so a TimeStamp set there replaces it.
            TimeStamp = DateTime.Now;
        }

        /// <summary>
        /// The area this log is associated with.
        /// </summary>
        public LogArea Area { get; set; }
        /// <summary>
        /// The time that the log was generated.
        /// </summary>
        public DateTime TimeStamp { get; set; }
        /// <summary>
        /// The information, warning, or error type.
        /// </summary>
        public LogDataType Class { get; set; }
        /// <summary>
        /// The instrument the log is associated with.
        /// </summary>
        public string Device { get; set; }
        /// <summary>
        /// The location is associated with.
        /// </summary>
        public int Location { get; set; }
        /// <summary>
        /// Comma delimited list of processes and or protocols 
        /// the log was generated during.
        /// </summary>
        public string Process { get; set; }
        /// <summary>
        /// This is usually the command/executable that is 
        /// currently being executed when where the log was recorded.
        /// </summary>
        public string Operation { get; set; }
        /// <summary>
        /// This is a human readable equivalent message.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// The protocol associated with the log.
        /// </summary>
        public string Protocol { get; set; }
        /// <summary>
        /// The full path and filename where binary data is stored.
        /// </summary>
        public string ProtocolFilename { get; set; }
        /// <summary>
        /// Stack trace.
        /// </summary>
        public string StackTrace { get; set; }

        /// <summary>
        /// Deep copy of the log data
        /// </summary>
        /// <returns>Deep copy of the log data</returns>
        public LogData Clone()
        {
            // Copies every property, including TimeStamp, so the copy keeps the original time
            // rather than taking a new one from the constructor. All fields are strings, ints,
            // enums or DateTime, so sharing the string references is enough for a full copy. A
            // property added to LogData must also be added here or the copy silently drops it.
            return new LogData
                {
                    Area = Area,
                    Class = Class,
                    Description = Description,
                    Device = Device,
                    Location = Location,
                    Operation = Operation,
                    Process = Process,
                    Protocol = Protocol,
                    ProtocolFilename = ProtocolFilename,
                    StackTrace = StackTrace,
                    TimeStamp = TimeStamp
                };
        }
    }
}
