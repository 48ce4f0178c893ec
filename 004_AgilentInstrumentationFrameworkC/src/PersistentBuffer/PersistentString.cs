using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using System.Runtime.CompilerServices;

namespace Agilent.Instrumentation.Framework.Core.PersistentBuffer
{
    public class PersistentString : PersistentBase
    {
        private StringBuilder stringBuffer = new StringBuilder();
        private readonly Queue<Action> ioActions = new Queue<Action>();

        public event EventHandler OnStringRecovered;
        /// <summary>
        /// Setting Length changes only the in-memory text and queues no file write.
        /// </summary>
        public int Length { get { return stringBuffer.Length; } set { stringBuffer.Length = value; } }

        public override string StoragePath
        {
            get { return base.StoragePath; }
            set
            {
                // Setting the same path again returns early and leaves the base untouched.
                if (base.StoragePath == value)
                    return;
                base.StoragePath = value;
            }
        }

        #region Constructors
        public PersistentString() : base(@"\temp.txt")
        {
        }

        public PersistentString(string path) : base(path)
        {
        }
        #endregion

        #region API Methods
        public PersistentString Create()
        {
            // The buffer is reset in memory at once, while the file is emptied later on the queue.
            stringBuffer = new StringBuilder();
            Clear();
            IOQueue(delegate()
            {
                using (StreamWriter w = Writer)
                    w.Write("");
            });
            return this;
        }

        public PersistentString Create(string value)
        {
            // The buffer holds the new value straight away; the file catches up when the queued
            // write runs.
            stringBuffer = new StringBuilder(value);
            Clear();
            IOQueue(delegate()
            {
                using (StreamWriter w = Writer)
                    w.Write(value);
            });
            return this;
        }

        /// <summary>
        /// Reads string from file data and sets stringBuffer to file string.
        /// </summary>
        public void Recover()
        {
            ManualResetEvent recovered = new ManualResetEvent(false);
            IOQueue(delegate()
            {
                using (StreamReader r = Reader)
                {
                    // This runs on the pool thread after the file work queued before it; Recover
                    // waits for it, so appends made after Recover returns go to the new buffer.
                    stringBuffer = new StringBuilder(r.ReadToEnd());
                    // Listeners are told only when the file held text, and they get null event
                    // args on the pool thread.
                    if (stringBuffer.Length > 0 && OnStringRecovered != null)
                        OnStringRecovered(this, null);
                }
            });
            // Queued work runs in order, so this is set once the read has ended, even if it failed.
            IOQueue(delegate() { recovered.Set(); });
            recovered.WaitOne();
        }
        #endregion

        #region System.Text.StringBuilder methods proxies
        /// <summary>
        /// Appends the specified string to this instance.
        /// </summary>
        /// <param name="value">
        /// The string to append (value is added to the end of this instance.)
        /// </param>
        /// <returns>A reference to this instance after the append operation 
        /// has completed.</returns>
        public PersistentString Append(string value)
        {
            try
            {
                stringBuffer.Append(value);
                // Writing to the file is switched off when DebugMode turns file output off.
                if (!DebugMode.Instance.isOffWriteFile)
                {
                    IOQueue(delegate()
                    {
                        using (StreamWriter w = Writer)
                        {
                            w.BaseStream.Seek(0, SeekOrigin.End);
                            w.Write(value);
                        }
                    });
                }
            }
            catch (Exception e)
            {
                // Any failure is reported and null is returned instead of this, so chained calls
                // must check for null.
                HandleException.Process("PersistentString.cs - Append: " + e.Message +  ", StackTrace: " + e.StackTrace);
                return null;
            }

            return this;
        }

        public PersistentString Append(string value, int startIndex, int count)
        {
            stringBuffer.Append(value, startIndex, count);
            if (!DebugMode.Instance.isOffWriteFile)
            {
                IOQueue(delegate()
                {
                    using (StreamWriter w = Writer)
                    {
                        // Moving to the end keeps the earlier file contents, so the file grows in
                        // step with the buffer.
                        w.BaseStream.Seek(0, SeekOrigin.End);
                        // This writes exactly the slice that was appended to the buffer above.
                        w.Write(value.Substring(startIndex, count));
                    }
                });
            }

            return this;
        }

        public PersistentString AppendLine(string value)
        {
            stringBuffer.AppendLine(value);

            if (!DebugMode.Instance.isOffWriteFile)
            {
                IOQueue(delegate()
                {
                    using (StreamWriter w = Writer)
                    {
                        // This moves to the end like Append, so the line and its terminator follow
                        // the existing file text.
                        w.BaseStream.Seek(0, SeekOrigin.End);
                        w.WriteLine(value);
                    }
                });
            }

            return this;
        }

        /// <summary>
        /// Removes the specified range of characters from this instance.
        /// </summary>
        /// <param name="startIndex">The zero-based position to begin deleting characters.</param>
        /// <param name="length">The number of characters to delete.</param>
        /// <returns>A reference to this instance after the removal 
        /// of length characters beginning at startIndex.</returns>
        public PersistentString Remove(int startIndex, int length)
        {
            stringBuffer.Remove(startIndex, length);

            if (!DebugMode.Instance.isOffWriteFile)
            {
                string tail = stringBuffer.ToString(startIndex, stringBuffer.Length - startIndex);
                IOQueue(delegate()
                {
                    using (StreamWriter w = Writer)
                    {
                        // Only the part from startIndex onward is rewritten; everything before it
                        // is unchanged by the removal.
                        w.BaseStream.Seek(startIndex, SeekOrigin.Begin);
                        // The buffer is read when Remove is called, so later edits are written
                        // by their own queued work.
                        w.Write(tail);
                        w.Flush();
                        w.BaseStream.SetLength(w.BaseStream.Position);
                    }
                });
            }
            
            return this;
        }
        #endregion

        #region Miscellaneous System.Text.StringBuilder methods proxies

        /// <summary>
        /// Returns a string that represents the stringBuffer.
        /// </summary>
        public override string ToString()
        {
            return stringBuffer.ToString();
        }

        /// <summary>
        /// Returns a substring of the stringBuffer.
        /// </summary>
        /// <param name="startIndex">Starting index of substring.</param>
        /// <param name="length">Length of substring.</param>
        public string ToString(int startIndex, int length)
        {
            return stringBuffer.ToString(startIndex, length);
        }

        #endregion

        /// <summary>
        /// Every file operation goes through here so that it runs on a pool thread; holding
        /// AutoEvent around the call lets only one queued operation touch the file at a time.
        /// </summary>
        private void IOQueue(Action writerMethod)
        {
            lock (ioActions)
                ioActions.Enqueue(writerMethod);
            WaitCallback IOWork = delegate(object stateInfo)
            {
                AutoEvent.WaitOne();
                try
                {
                    Action next;
                    lock (ioActions)
                        next = ioActions.Dequeue();
                    next();
                }
                catch (Exception e)
                {
                    HandleException.Process("PersistentString.cs - IOQueue: " + e.Message);
                }
                finally
                {
                    AutoEvent.Set();
                }
            };
            ThreadPool.QueueUserWorkItem(IOWork);
        }
    }
}
