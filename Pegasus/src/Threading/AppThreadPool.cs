using System;
using System.Threading;

namespace Pegasus.Threading
{
	/// <summary>
	/// Runs work items on the system thread pool, reports the exceptions they throw through the
	/// UnhandledException event and lets a caller wait until all queued items have finished.
	/// </summary>
	public class AppThreadPool
	{
		/// <summary> Called with the work item and its state when the work item throws. </summary>
		public delegate void UnhandledExceptionHandler(WaitCallback callback, object state, Exception e);

		/// <summary> Occurs when a work item throws an exception. </summary>
		public event UnhandledExceptionHandler UnhandledException;

		private static AppThreadPool s_systemPool = new AppThreadPool();

		private object m_lock = new object();
		private int m_pendingCount;

		/// <summary> Gets the shared process wide pool. </summary>
		public static AppThreadPool SystemPool
		{
			get { return s_systemPool; }
		}

		/// <summary>
		/// Queues the callback to run with the given state on a worker thread.
		/// </summary>
		public void QueueUserWorkItem(WaitCallback callback, object state)
		{
			lock (m_lock)
			{
				m_pendingCount++;
			}

			ThreadPool.QueueUserWorkItem(delegate(object notUsed)
			{
				try
				{
					callback(state);
				}
				catch (Exception e)
				{
					UnhandledExceptionHandler handler = UnhandledException;
					if (handler != null)
					{
						handler(callback, state, e);
					}
				}
				finally
				{
					lock (m_lock)
					{
						m_pendingCount--;
						Monitor.PulseAll(m_lock);
					}
				}
			});
		}

		/// <summary>
		/// Blocks until every queued work item, including ones queued while waiting, has finished.
		/// </summary>
		public void JoinWorkers()
		{
			lock (m_lock)
			{
				while (m_pendingCount > 0)
				{
					Monitor.Wait(m_lock);
				}
			}
		}
	}
}
