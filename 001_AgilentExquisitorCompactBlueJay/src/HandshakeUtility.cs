using System.Collections.Generic;
using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.Infrastructure;
using System.Threading;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Handshake Utility is the data sharing between handshake communciation and handshake commands
    /// it contains data structure for communication and inspecific commands
    /// </summary>
    public class HandshakeUtility
    {
        /// <summary>
        /// Each ID in modules gets its own events, queues and flags, so every per-ID lookup below
        /// throws or returns a default for an ID not passed here. A repeated ID makes
        /// Dictionary.Add throw ArgumentException, leaving the object partly built.
        /// </summary>
        public HandshakeUtility(byte[] modules)
        {
            m_moduleDevices = modules;
            foreach (byte id in modules)
            {
                m_setVarResponseDictionary.Add(id, new AutoResetEvent(false));
                m_getVarResponseDictionary.Add(id, new AutoResetEvent(false));
                m_waitCompleteDictionary.Add(id, new AutoResetEvent(false));
                m_waitErrorHandledDictionary.Add(id, new AutoResetEvent(false));
                // The debug event and debug queue are shared by all modules; they are recreated on
                // each pass, so only the last instance survives. With an empty array they keep the
                // instances from the field initializers.
                m_debugResponse = new AutoResetEvent(false);

                m_responsedDataQueueDictionary.Add(id, new Queue<CANData>());
                m_notificationDataQueueDictionary.Add(id, new Queue<CANData>());
                m_debugDataQueue = new Queue<CANData>();

                // All flags start false, meaning not waiting for completion and not handshaking.
                m_isWaitCompleteDictionary.Add(id, false);
                m_isHandshaking.Add(id, false);
            }
        }

        /// <summary>
        /// Set IsHandshaking so the plugin won't do any communication with modules while in the middle of handshake communication
        /// </summary>
        public void SetIsHandshaking(byte id, bool value)
        {
            // The lock guards only this dictionary; the event and queue dictionaries are read
            // without a lock, which is sound only because they are never changed after the
            // constructor.
            lock (m_isHandshaking)
            {
                // The indexer setter adds unknown keys rather than throwing, so in practice this
                // catch handles only non-lookup failures, and unknown IDs become registered here.
                try
                {
                    m_isHandshaking[id] = value;
                }
                catch
                {
                    throw ErrorResources.GetSystemException("Unable to perform command due to unregistered module ID in handshake communication.");
                }
            }
        }
        /// <summary>
        /// Get IsHandshaking
        /// </summary>
        public bool GetIsHandshaking(byte id)
        {
            bool result;
            lock (m_isHandshaking)
            {
                try
                {
                    // An unknown ID throws KeyNotFoundException, which is turned into the
                    // module-ID exception.
                    result = m_isHandshaking[id];
                }
                catch
                {
                    throw ErrorResources.GetSystemException("Unable to perform command due to unregistered module ID in handshake communication.");
                }
            }
            return result;
        }
        /// <summary>
        /// Set IsWaitComplete so the plugin know it's in a continous wait for movement period
        /// And means the command is not a standard set var command response
        /// </summary>
        public void SetWaitComplete(byte id, bool value)
        {
            lock (m_isWaitCompleteDictionary)
            {
                try
                {
                    m_isWaitCompleteDictionary[id] = value;
                }
                catch
                {
                    throw ErrorResources.GetSystemException("Unable to perform command due to unregistered module ID in handshake communication.");
                }
            }
        }
        /// <summary>
        /// Get IsWaitComplete
        /// </summary>
        public bool GetWaitComplete(byte id)
        {
            // Unlike GetIsHandshaking, an unknown ID gives false here instead of throwing.
            lock (m_isWaitCompleteDictionary)
            {
                try
                {
                    return m_isWaitCompleteDictionary[id];
                }
                catch
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// AutoResetEvent for debug response
        /// </summary>
        public AutoResetEvent DebugAutoResetEvent
        {
            get { return m_debugResponse; }
        }
        /// <summary>
        /// Response data queue for debug
        /// </summary>
        public Queue<CANData> DebugQueue
        {
            get { return m_debugDataQueue; }
        }
        /// <summary>
        /// Number of current retries untill timeout, enabled for certain debug commands
        /// </summary>
        public Dictionary<byte, int> CurrentRetry
        {
            // Starts empty and is not filled by the constructor, so callers must add entries for
            // each ID before reading them.
            get { return m_currentRetry; }
            set { m_currentRetry = value; }
        }
        /// <summary>
        /// AutoResetEvent for when we received a set var response with the ID or not
        /// </summary>
        public AutoResetEvent SetVarAutoResetEvent(byte id)
        {
            // TryGetValue leaves null for a missing ID; since stored events are never null, null
            // here means the ID is unregistered.
            AutoResetEvent autoResetEvent =  null;
            m_setVarResponseDictionary.TryGetValue(id, out autoResetEvent);
            if (autoResetEvent == null)
            {
                throw ErrorResources.GetSystemException("Unable to perform command due to unregistered module ID in handshake communication.");
            }
            return autoResetEvent;
        }
        /// <summary>
        /// AutoResetEvent for when we received a get var response with the ID or not
        /// </summary>
        public AutoResetEvent GetVarAutoResetEvent(byte id)
        {
            AutoResetEvent autoResetEvent = null;
            m_getVarResponseDictionary.TryGetValue(id, out autoResetEvent);
            if (autoResetEvent == null)
            {
                throw ErrorResources.GetSystemException("Unable to perform command due to unregistered module ID in handshake communication.");
            }
            return autoResetEvent;
        }
        /// <summary>
        /// AutoResetEvent for when we received a complete response after a long move
        /// </summary>
        public AutoResetEvent WaitCompleteAutoResetEvent(byte id)
        {
            AutoResetEvent autoResetEvent = null;
            m_waitCompleteDictionary.TryGetValue(id, out autoResetEvent);
            if (autoResetEvent== null)
            {
                throw ErrorResources.GetSystemException("Unable to perform command due to unregistered module ID in handshake communication.");
            }
            return autoResetEvent;
        }
        /// <summary>
        /// AutoResetEvent to  make sure the error response is met
        /// </summary>
        public AutoResetEvent WaitErrorHandledAutoResetEvent(byte id)
        {
            AutoResetEvent autoResetEvent = null;
            m_waitErrorHandledDictionary.TryGetValue(id, out autoResetEvent);
            if (autoResetEvent == null)
            {
                throw ErrorResources.GetSystemException("Unable to perform command due to unregistered module ID in handshake communication.");
            }
            return autoResetEvent;
        }
        /// <summary>
        /// Response CAN data queue for a module
        /// </summary>
        public Queue<CANData> ResponseQueue(byte id)
        {
            // The queue is returned by reference with no lock, so callers must synchronise
            // producers and consumers themselves.
            Queue<CANData> q = null;
            m_responsedDataQueueDictionary.TryGetValue(id, out q);
            if (q == null)
            {
                throw ErrorResources.GetSystemException("Unable to perform command due to unregistered module ID in handshake communication.");
            }
            return q;
        }
        /// <summary>
        /// Notification CAN data queue for a module
        /// </summary>
        public Queue<CANData> NotificationQueue(byte id)
        {
            Queue<CANData> q = null;
            m_notificationDataQueueDictionary.TryGetValue(id, out q);
            if (q == null)
            {
                throw ErrorResources.GetSystemException("Unable to perform command due to unregistered module ID in handshake communication.");
            }
            return q;
        }
        /// <summary>
        /// Get the system error
        /// </summary>
        public CANData GetSystemError(byte id)
        {
            // Returns null both when no error was ever set and after ClearSystemError.
            CANData data = null;
            m_systemErrorDictionary.TryGetValue(id, out data);
            return data;
        }
        /// <summary>
        /// Set the system error
        /// </summary>
        public void SetSystemError(byte id, CANData value)
        {
            // Works like the indexer setter: it adds the ID or replaces its value, and accepts IDs
            // not passed to the constructor.
            if (m_systemErrorDictionary.ContainsKey(id))
            {
                m_systemErrorDictionary[id] = value;
            }
            else
            {
                m_systemErrorDictionary.Add(id, value);
            }
        }
        /// <summary>
        /// Clear the system error
        /// </summary>
        public void ClearSystemError(byte id)
        {
            // Stores null rather than removing the key, so ContainsKey stays true after a clear.
            m_systemErrorDictionary[id] = null;
        }
        byte[] m_moduleDevices;
        Dictionary<byte, AutoResetEvent> m_setVarResponseDictionary = new Dictionary<byte, AutoResetEvent>();
        Dictionary<byte, AutoResetEvent> m_getVarResponseDictionary = new Dictionary<byte, AutoResetEvent>();
        Dictionary<byte, AutoResetEvent> m_waitCompleteDictionary = new Dictionary<byte, AutoResetEvent>();
        Dictionary<byte, AutoResetEvent> m_waitErrorHandledDictionary = new Dictionary<byte, AutoResetEvent>();
        AutoResetEvent m_debugResponse = new AutoResetEvent(false);

        Dictionary<byte, Queue<CANData>> m_responsedDataQueueDictionary = new Dictionary<byte, Queue<CANData>>();
        Dictionary<byte, Queue<CANData>> m_notificationDataQueueDictionary = new Dictionary<byte, Queue<CANData>>();
        Queue<CANData> m_debugDataQueue = new Queue<CANData>();
        Dictionary<byte, CANData> m_systemErrorDictionary = new Dictionary<byte, CANData>();

        Dictionary<byte, int> m_currentRetry = new Dictionary<byte, int>();
        Dictionary<byte, bool> m_isWaitCompleteDictionary = new Dictionary<byte, bool>();
        Dictionary<byte, bool> m_isHandshaking = new Dictionary<byte, bool>();


    }
}
