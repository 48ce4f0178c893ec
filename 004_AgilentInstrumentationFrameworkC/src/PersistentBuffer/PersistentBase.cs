/*
 * Base for types that keep data in one file, opening a StreamReader or StreamWriter on it lazily
 * and using the AutoResetEvent as a lock. Changing StoragePath and calling Clear both wait on the
 * event and dispose any open streams, so the next Reader or Writer access reopens on the current
 * path, and then signal the event again. The Reader and Writer getters themselves do not wait.
 */
using System;
using System.IO;
using System.Threading;


namespace Agilent.Instrumentation.Framework.Core.PersistentBuffer
{
    public abstract class PersistentBase
    {

        private string storagePath = null;
        private StreamReader reader = null;
        private StreamWriter writer = null;

        public virtual string StoragePath
        {
            get { return storagePath; }
            set
            {
                // Setting the same path keeps the open streams.
                if (storagePath == value)
                    return;

                // Blocks until no other StoragePath change or Clear holds the event.
                AutoEvent.WaitOne();

                if (reader != null)
                {
                    reader.Dispose();
                    reader = null;
                }

                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }

                storagePath = value;

                AutoEvent.Set();
            }//end set
        }

        public StreamReader Reader
        {
            get
            {
                if (reader == null)
                {
                    // FileMode.Open throws if the file does not exist yet.
                    reader = new StreamReader(new FileStream(StoragePath, FileMode.Open, FileAccess.Read));
                }
                else if (reader.BaseStream == null)
                {
                    reader = new StreamReader(new FileStream(StoragePath, FileMode.Open, FileAccess.Read));
                }

                return reader;
            }
        }

        public StreamWriter Writer
        {
            get
            {
                if (writer == null)
                {
                    // The first open uses OpenOrCreate, like the reopen below, so existing
                    // content is kept.
                    writer = new StreamWriter(new FileStream(StoragePath, FileMode.OpenOrCreate, FileAccess.Write));
                }
                else if (writer.BaseStream == null)
                {
                    writer = new StreamWriter(new FileStream(StoragePath, FileMode.OpenOrCreate, FileAccess.Write));
                }

                return writer;
            }
        }

        /// <summary>
        /// Starts signaled, so the first WaitOne passes at once.
        /// </summary>
        protected AutoResetEvent AutoEvent = new AutoResetEvent(true);

        public PersistentBase(string path)
        {
            // Lower-cases the path, so StoragePath can differ from the argument text, and a null
            // path throws here.
            StoragePath = path.ToLower(); //Normalizing the path for string comparisons
        }

        ~PersistentBase()
        {
            if (reader != null)
                reader.Dispose();

            if (writer != null)
                writer.Dispose();

            AutoEvent.Close();
        }

        public void Clear()
        {
            AutoEvent.WaitOne();

            if (reader != null)
            {
                reader.Dispose();
                reader = null;
            }


            if (writer != null)
            {
                writer.Dispose();
                writer = null;
            }


            // The file is deleted only after the streams are closed, so no handle of this object
            // holds it open.
            if (File.Exists(StoragePath))
            {
                File.Delete(StoragePath);
            }

            AutoEvent.Set();
        }
    }
}
