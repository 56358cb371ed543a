using System;
using System.Collections;
using System.Threading;

namespace Pegasus.Threading {
	/// <summary>
	/// One background thread hands queued objects to a single registered callback, one at a time,
	/// in FIFO order.
	/// </summary>
	public class ProcessQueue {
		#region Constructors --------------------------

		public ProcessQueue() {
		}

		#endregion Constructors -----------------------

		#region Fields --------------------------------

        private log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(ProcessQueue));

		protected WaitCallback m_processHandler = null;		// user supplied handler to queue calls
		protected Queue m_objectQueue = Queue.Synchronized(new Queue());	// objects to be processed
		protected bool m_running = false;					// are we currently running?
		protected AutoResetEvent m_newObjEvent = new AutoResetEvent(false);	// singals we have a new obj in the queue

		#endregion Fields -----------------------------

		#region Properties ----------------------------

		public int Count {
			get {
				return m_objectQueue.Count;
			}
		}

		public bool Running {
			get {
				return m_running;
			}
		}

		#endregion Properties -------------------------

		#region Methods - Public Instance -------------

		public void RegisterCallback(WaitCallback processHandler) {
			// The handler can only be replaced while the queue is stopped.
			if (m_running == true) {
				throw new ArgumentException("Can not change handers while queue is running");
			}
			m_processHandler = processHandler;
		}

		public void Start() {
			if (m_processHandler == null) {
				throw new ArgumentException("No callback method registered");
			}

			// m_running is set before the thread starts, so ThreadProc's loop does not exit at
			// once.
			m_running = true;
			ThreadStart ts = new ThreadStart(ThreadProc);
			Thread thread = new Thread(ts);
			thread.IsBackground = true; // if the main app goes this thread shuts down also ..

            thread.Name = "ProcessQueue " + this.GetHashCode();
			thread.Start();
		}

		/// <summary>
		/// Signals the queue to stop, this is done AFTER the queue is empty
		/// </summary>
		public void Stop() {
            Stop(true);
		}

        /// <summary>
		/// Signals the queue to stop, this is done AFTER the queue is empty
		/// </summary>
        public virtual void Stop(bool wait)
        {
            // will return when the queue is done ..
            if (wait == true)
            {
                // This polls every 1 ms until the worker has dequeued everything. The last object
                // may still be inside the handler when the wait ends.
                while (m_objectQueue.Count > 0)
                {
                    Thread.Sleep(1);
                }
            }

            m_running = false;
            // Set wakes a worker blocked in WaitOne, so it rechecks m_running and returns.
            m_newObjEvent.Set(); // will makle the thread proc stop/return
        }

		public void Enqueue(object obj) {
			// Enqueue and Set happen under the same SyncRoot lock as the worker's dequeue and
			// Reset. This keeps a signal from being cleared after a new object has arrived.
			lock (m_objectQueue.SyncRoot) {
				m_objectQueue.Enqueue(obj);
				m_newObjEvent.Set();
			}
		}

		#endregion Methods - Public Instance ----------

		#region Methods - Protected Instance -----------

		protected virtual void ThreadProc() {
			while (m_running) {
				object obj = null;
				lock (m_objectQueue.SyncRoot) {
					if (m_objectQueue.Count > 0) {
						obj = m_objectQueue.Dequeue();
						m_newObjEvent.Reset();
					}
				}
				// A queued null is taken off the queue but never passed to the handler. The worker
				// then waits for the next signal only when nothing is left queued.
				if (obj != null) {
					try {
                        m_processHandler(obj);
					} catch (Exception e) {
                        m_log.Error("Unhandled exception while processing object in ProcessQueue class", e);
					}
				} else if (m_objectQueue.Count == 0) {
					// nothing to do, so sleep the thread ..
					m_newObjEvent.WaitOne();
				}
			}
		}

		#endregion Methods - Protected Instance --------
	}
}
