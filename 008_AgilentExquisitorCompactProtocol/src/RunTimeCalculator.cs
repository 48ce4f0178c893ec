/*
 * Keeps a remaining-time estimate for each thread, in the units of Operation.RunTime. Start seeds
 * an entry, and each completed operation that is not an InvokeProcess counts down the calling
 * thread's entry. End, or completion of a parallel process, removes that entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;

namespace Agilent.Exquisitor.Compact.ProtocolServices
{
	public class RunTimeCalculator
	{
	    private Dictionary<Thread, int> m_remainingTimes = new Dictionary<Thread, int>();

	    public RunTimeCalculator()
		{
		}
		public int RemainingTime
		{
			get
			{
				lock (m_remainingTimes)
				{
				if (m_remainingTimes.Count > 0)
				{
					if (m_remainingTimes.ContainsKey(Thread.CurrentThread))
						return m_remainingTimes[Thread.CurrentThread];
                    // A thread with no entry of its own sees the largest estimate, so entries of
                    // 30 and 50 give 50.
                    return m_remainingTimes.Max(x => x.Value);
				}
				return 0;
				}
			}
		}

		public void Start(Thread thread)
		{
            lock (m_remainingTimes)
            {
                // The new thread inherits the caller's current estimate, so the caller must
                // already have an entry or the indexer throws KeyNotFoundException.
                m_remainingTimes.Add(thread, m_remainingTimes[Thread.CurrentThread]);
            }
		}

		public void Start(Thread thread, int remainingTime)
		{
            // Drops every other thread's entry, so this overload begins a fresh run.
            m_remainingTimes.Clear();
            m_remainingTimes.Add(thread, remainingTime);
		}

		public void OnOperationCompleted(Operation operation)
		{
			if (operation == null) return;
            InvokeProcess ip = operation as InvokeProcess;
            if (ip == null)
            {
                Thread thread = Thread.CurrentThread;
                lock (m_remainingTimes)
                {
                if (m_remainingTimes.Count > 0 && m_remainingTimes.ContainsKey(thread))
                {
                    // Clamps at zero, so a remaining time of 5 minus a RunTime of 8 gives 0 and
                    // not -3.
                    if (m_remainingTimes[thread] > operation.RunTime)
                        m_remainingTimes[thread] -= operation.RunTime;
                    else
                        m_remainingTimes[thread] = 0;
                }
                }
            }
		}

		public void End(Thread thread)
		{
			if (m_remainingTimes.ContainsKey(thread))
			{
				lock (m_remainingTimes)
				{
					m_remainingTimes.Remove(thread);
				}
			}
		}

	    public void OnProcessCompleted(Process process, ProcessBehaviour processBehaviour)
	    {
            var thread = Thread.CurrentThread;
            if (processBehaviour == ProcessBehaviour.Parallel)
                End(thread);
	    }
	}
}
