/*
 * Keeps two bounded lists of string values per entry and category, one ranked by recency and one
 * by how often each value was added, and mirrors each list to a text file. HistoryQueueBase loads
 * both queues from disk in its constructor. AddItem updates recency ranks and hit counts in both
 * queues and then rewrites both files, and RecentList and TopList return sorted snapshots.
 * HistoryQueueItemComparer supplies value-only equality for the membership tests, and
 * HistoryQueueColletion holds instances keyed by entry and category and deletes an entry's folder
 * when removing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;


namespace Agilent.Instrumentation.Framework.Core.HistoryQueue
{
    /// <summary>
    /// One remembered value: Recent is its recency rank, with 1 meaning most recently added, and
    /// HitCount is how many times it has been added.
    /// </summary>
    class HistoryQueueItem
    {
        public HistoryQueueItem(string value)
        {
            Value = value;
            Recent = HitCount = 0;
        }

        public HistoryQueueItem(string value, int recent, int hitCount)
        {
            Value = value;
            Recent = recent;
            HitCount = hitCount;            
        }

        private string m_Value = string.Empty;
        private int m_Recent = 0;
        private int m_HitCount = 0;
        public string Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }
        public int Recent
        {
            get { return m_Recent; }
            set { m_Recent = value; }
        }
        public int HitCount
        {
            get { return m_HitCount; }
            set { m_HitCount = value; }
        }
        /// <summary>
        /// Product of rank and hit count, e.g. Recent 3 and HitCount 4 give 12.
        /// </summary>
        public int Weight
        {
            get { return m_Recent * m_HitCount; }
        }
    }

    public class HistoryQueueBase
    {

        private string m_Entry;
        private string m_Category;
        private int m_QueueSize;        
        private string m_RootDir;
        private string m_FileExt;
        
        public string Entry
        {
            get { return m_Entry; }
            set { m_Entry = value; }
        }
        public string Category
        {
            get { return m_Category; }
            set { m_Category = value; }
        }        
        public int QueueSize
        {
            get { return m_QueueSize; }
            set { m_QueueSize = value; }
        }        
        public string RootDir
        {
            get { return m_RootDir; }
            set { m_RootDir = value; }
        }
        public string FileExt
        {
            get { return m_FileExt; }
            set { m_FileExt = value; }
        }        
        private List<string> m_RecentList = null;
        /// <summary>
        /// Values in ascending Recent order, so the most recently added comes first, capped at
        /// QueueSize; each read builds a new array.
        /// </summary>
        public string[] RecentList
        {
            get
            {
                m_RecentList = new List<string>(QueueSize);
                foreach (HistoryQueueItem item in m_HistoryQueue[(int)HistoryQueueListType.RecentList].OrderBy(obj => obj.Recent).Take(QueueSize))
                {
                    m_RecentList.Add(item.Value);
                }
                return m_RecentList.ToArray();
            }
        }

        private List<string> m_TopList = null;
        /// <summary>
        /// Most-added first, with equal hit counts broken by recency. For example, hits A 3, B 5, C
        /// 3, with C more recent than A, give B, C, A.
        /// </summary>
        public string[] TopList
        {
            get
            {
                m_TopList = new List<string>(QueueSize);
                foreach (HistoryQueueItem item in m_HistoryQueue[(int)HistoryQueueListType.TopList].OrderByDescending(obj => obj.HitCount).ThenBy(obj => obj.Recent).Take(QueueSize))
                {
                    m_TopList.Add(item.Value);
                }
                return m_TopList.ToArray();
            }
        }
        
        /// <summary>
        /// Holds one queue per list. Queues are reached both by position in ListType and by casting
        /// HistoryQueueListType. Both routes reach the same queue only while the enum's TopList and
        /// RecentList values are 0 and 1, matching the order the constructor fills ListType.
        /// </summary>
        private List<System.Collections.Generic.Queue<HistoryQueueItem>> m_HistoryQueue = null;

        private List<string> ListType = new List<string>();

        /// <summary>
        /// Loads saved history immediately, so the directory and both files exist once construction
        /// returns. A saved line whose last two fields are not integers makes Convert.ToInt32 throw
        /// out of the constructor.
        /// </summary>
        public HistoryQueueBase(string entry, string category, string rootDir, string fileExt,int queueSize)
        {
            QueueSize = queueSize;
            Entry = entry;
            Category = category;
            RootDir = rootDir;
            FileExt = fileExt;
            ListType.Add(HistoryQueueListType.TopList.ToString());
            ListType.Add(HistoryQueueListType.RecentList.ToString());
            m_HistoryQueue = new List<System.Collections.Generic.Queue<HistoryQueueItem>>(2);
            foreach (string item in ListType)
            {
                Queue<HistoryQueueItem> objQueue = new Queue<HistoryQueueItem>(queueSize);
                m_HistoryQueue.Add(objQueue);
            }
            
            CreateHistoryQueue();            
        }

        /// <summary>
        /// Applies the update to each queue in turn, and Recent ranks remain a 1..Count permutation
        /// in every branch as long as the loaded data was one. If an exception occurs, it is passed
        /// to HandleException and the file rewrite is skipped, but changes already made in memory
        /// stay.
        /// </summary>
        public void AddItem(string value)
        {
            try
            {
                foreach (string item in ListType)
                {
                    HistoryQueueItem buff = new HistoryQueueItem(value);
                    // Membership is by Value only, through the comparer, so the counts on buff do
                    // not matter here.
                    if (!m_HistoryQueue[ListType.IndexOf(item)].Contains(buff, new HistoryQueueItemComparer()))
                    {
                        #region resort by HitCount then recent, call it RESET_HISTORYQUEUE
                        //if hitcount is too large, after queue is full we will lost the item that have more hit count than all other items 
                        if (m_HistoryQueue[ListType.IndexOf(item)].Count == QueueSize)
                        {
                            Queue<HistoryQueueItem> newQueue = new Queue<HistoryQueueItem>(QueueSize);
                            if (item == HistoryQueueListType.RecentList.ToString())
                            {
                                // Oldest first: every rank goes up by one, and the first item in
                                // newQueue, now at rank QueueSize + 1, is the one dropped below.
                                // The objects are shared with the old queue, so the increments
                                // change them in place.
                                foreach (HistoryQueueItem obj in m_HistoryQueue[(int)HistoryQueueListType.RecentList].OrderByDescending(obj => obj.Recent).Take(QueueSize))
                                {
                                    HistoryQueueItem tmpqueue = obj;
                                    tmpqueue.Recent += 1;
                                    newQueue.Enqueue(tmpqueue);
                                }
                            }
                            else if (item == HistoryQueueListType.TopList.ToString())
                            {
                                // Reverse turns most-hits-first into fewest-hits-first, with ties
                                // least recent first, so the first item is the one evicted. With
                                // size 3, A(hits 1, rank 3), B(1, 2), C(4, 1) order as A, B, C.
                                // Ranks below A's 3 move up, giving B 3 and C 2. A is dropped, and
                                // the new value enters at rank 1.
                                foreach (HistoryQueueItem obj in m_HistoryQueue[(int)HistoryQueueListType.TopList].OrderByDescending(obj => obj.HitCount).ThenBy(obj => obj.Recent).Reverse().Take(QueueSize))
                                {
                                    HistoryQueueItem tmpqueue = obj;
                                    newQueue.Enqueue(tmpqueue);
                                }
                                foreach (HistoryQueueItem obj in newQueue.Take(QueueSize))
                                {
                                    HistoryQueueItem tmpqueue = obj;
                                    if (tmpqueue.Recent < newQueue.ElementAt(0).Recent)
                                        tmpqueue.Recent += 1;
                                }
                            }
                            m_HistoryQueue[ListType.IndexOf(item)].Clear();
                            foreach (HistoryQueueItem obj in newQueue.Take(QueueSize))
                            {
                                HistoryQueueItem tmpqueue = obj;
                                // Leaves out the evicted item by value; values are unique within a
                                // queue, so exactly one item is skipped and the count falls to
                                // QueueSize - 1 before the new value is added.
                                if (tmpqueue.Value != newQueue.ElementAt(0).Value)
                                    m_HistoryQueue[ListType.IndexOf(item)].Enqueue(tmpqueue);
                            }
                        }
                        else
                        {
                            // When there is room, every existing rank moves down by one to free
                            // rank 1 for the new value.
                            foreach (HistoryQueueItem obj in m_HistoryQueue[ListType.IndexOf(item)].Take(QueueSize))
                            {
                                HistoryQueueItem tmpqueue = obj;
                                tmpqueue.Recent += 1;
                            }
                        }
                        #endregion

                        buff.HitCount = 1;
                        buff.Recent = 1;
                        m_HistoryQueue[ListType.IndexOf(item)].Enqueue(buff);
                    }
                    else
                    {
                        // For a value already present, only items ranked more recently than it
                        // shift by one; then it takes rank 1 and gains a hit. With ranks A 1, B 2,
                        // C 3, adding C gives A 2, B 3, C 1.
                        HistoryQueueItem tmp = m_HistoryQueue[ListType.IndexOf(item)].Single(obj => obj.Value == value);
                        buff.Recent = tmp.Recent;
                        foreach (HistoryQueueItem obj in m_HistoryQueue[ListType.IndexOf(item)].Take(QueueSize))
                        {
                            HistoryQueueItem tmpqueue = obj;
                            if (tmpqueue.Recent < buff.Recent)
                                tmpqueue.Recent += 1;
                        }
                        m_HistoryQueue[ListType.IndexOf(item)].Single(obj => obj.Value == value).HitCount += 1;
                        m_HistoryQueue[ListType.IndexOf(item)].Single(obj => obj.Value == value).Recent = 1;
                    }
                }
                // Both files are rewritten once per AddItem, after both queues have been updated.
                UpdateHistoryFile();
            }
            catch (Exception ex)
            {
                Agilent.Instrumentation.Framework.Core.Exceptions.HandleException.Process("HistoryQueueBase.cs AddItem : " + ex.Message);
            }
        }

        /// <summary>
        /// For each list, ensures the folder exists and then reads its file, or creates an empty
        /// one. The path is RootDir + Entry + \ + Category + \ + list name + FileExt, so RootDir
        /// must end with a separator. For example, root\ gives root\App\Freq\RecentList.txt for
        /// entry App, category Freq and extension .txt.
        /// </summary>
        private void CreateHistoryQueue()
        {
            bool purgeFile = false;
            foreach (string item in ListType)
            {
                string path = RootDir + Entry + "\\" + Category;
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                path = path+"\\"+item + FileExt;
                if (File.Exists(path))
                {
                    FileStream objHistory = new FileStream(path, FileMode.Open, FileAccess.Read);
                    StreamReader objStreamReader = new StreamReader(objHistory);
                    while (!objStreamReader.EndOfStream)
                    {
                        string[] tmpStr = objStreamReader.ReadLine().Split(new char[] { ',' });
                        // Lines are value,recent,hitcount; the last two fields are the numbers and
                        // any commas before them belong to the value.
                        if (tmpStr.Length >= 3)
                        {
                            //if length of the array >= 3 then write as history
                            //if not then purge the file data and keep it blank
                            HistoryQueueItem tmp = new HistoryQueueItem(string.Join(",", tmpStr, 0, tmpStr.Length - 2), Convert.ToInt32(tmpStr[tmpStr.Length - 2]), Convert.ToInt32(tmpStr[tmpStr.Length - 1]));
                            // A line such as a,b,2,5 yields value a,b with rank 2 and 5 hits;
                            // loaded lines are not limited to QueueSize.
                            m_HistoryQueue[ListType.IndexOf(item)].Enqueue(tmp);
                        }
                        else
                        {
                            // A line with fewer than three fields, including an empty line, stops
                            // reading; lines already read stay in the queue while the file itself
                            // is truncated below.
                            purgeFile = true;
                            break;
                        }
                    }
                    objStreamReader.Close();
                    objHistory.Close();
                    if (purgeFile)
                    {
                        StreamWriter objSw = new StreamWriter(path, false);
                        objSw.Close();
                        purgeFile = false;
                    }
                }
                else
                {
                    FileStream objHistory = new FileStream(path, FileMode.CreateNew);
                    objHistory.Close();
                }
            }
        }

        /// <summary>
        /// Rewrites each existing file from its queue, in queue order, as at most QueueSize lines
        /// of value,recent,hitcount. A file deleted since construction is not recreated, and errors
        /// are reported rather than thrown.
        /// </summary>
        private void UpdateHistoryFile()
        {
            try
            {
                foreach (string item in ListType)
                {
                    string path = RootDir + Entry + "\\" + Category + "\\" + item + FileExt;
                    if (File.Exists(path))
                    {
                        FileStream objHistory = new FileStream(path, FileMode.Truncate, FileAccess.Write);
                        StreamWriter objStreamWriter = new StreamWriter(objHistory);
                        // Finds the queue by parsing the list name back to the enum, since
                        // ListType holds the enum names.
                        foreach (HistoryQueueItem obj in m_HistoryQueue[(int)Enum.Parse(typeof(HistoryQueueListType), item)].Take(QueueSize))
                        {
                            objStreamWriter.WriteLine(obj.Value + "," + obj.Recent + "," + obj.HitCount);
                        }
                        objStreamWriter.Flush();
                        objStreamWriter.Close();
                        objHistory.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Agilent.Instrumentation.Framework.Core.Exceptions.HandleException.Process("HistoryQueueBase.cs UpdateHistoryFile : " + ex.Message);
            }
        }
    }

    class HistoryQueueItemComparer : IEqualityComparer<HistoryQueueItem>
    {
        #region IEqualityComparer<HistoryQueueItem> Members

        /// <summary>
        /// Equality is ordinal string equality on Value; Recent and HitCount are ignored.
        /// </summary>
        public bool Equals(HistoryQueueItem item1, HistoryQueueItem item2)
        {
            if (item1.Value == item2.Value)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Built only from the first and last characters and the length, so equal values always
        /// hash equally. For abc: 97 + 3 = 100, then 89 * 100 + 99 + 3 = 9002. An empty value
        /// hashes to 0.
        /// </summary>
        public int GetHashCode(HistoryQueueItem item)
        {
            int result = 0;
            if (item == null) return 0;

            int count = item.Value.Length;
            if (count > 0)
            {
                char first = item.Value[0];
                char last = item.Value[count - 1];
                int tot = first + count;
                result = 89 * tot + last + count;
            }
            return result;
        }

        #endregion
    }

    public class HistoryQueueColletion : System.Collections.CollectionBase
    {
        /// <summary>
        /// Returns the first instance matching both entry and category, or null if there is none.
        /// </summary>
        public HistoryQueueBase this[string entry, string category]
        {
            get
            {
                foreach (HistoryQueueBase item in this.List)
                {
                    if (item.Entry == entry && item.Category==category) return item;
                }
                return null;
            }
        }

        /// <summary>
        /// There is no duplicate check: a second Create with the same entry and category adds
        /// another instance over the same files, which the indexer never returns.
        /// </summary>
        public void Create(string entry, string category, string dir, string ext, int size)
        {
            HistoryQueueBase buff = new HistoryQueueBase(entry, category, dir, ext, size);
            this.InnerList.Add(buff);
        }

        public void Remove(string entry)
        {
            // Matches are gathered first because removing from InnerList while enumerating List
            // would invalidate the enumerator.
            List<HistoryQueueBase> tmp = new List<HistoryQueueBase>();
            string RootDir = string.Empty;
            foreach (var item in this.List)
            {
                HistoryQueueBase buff = (HistoryQueueBase)item;
                // Matches on entry alone, so instances for every category under that entry are
                // removed.
                if (buff.Entry == entry)
                {
                    RootDir = buff.RootDir;
                    tmp.Add(buff);
                }
            }
            foreach (HistoryQueueBase item in tmp)
            {
                this.InnerList.Remove(item);
            }
            // With no matching instance, RootDir stays empty and nothing is deleted; otherwise the
            // entry folder under the last match's RootDir is removed.
            if (!String.IsNullOrEmpty(RootDir))
            {
                if (System.IO.Directory.Exists(RootDir + entry))
                {
                   
                    Agilent.Instrumentation.Framework.Core.FileIO.Directory.Delete(RootDir + entry);
                }
            }
            tmp.Clear();
            tmp = null;
        }
    }

}
