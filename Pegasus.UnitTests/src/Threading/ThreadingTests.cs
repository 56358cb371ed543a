/*
 * Exercises AppScheduler2, ProcessQueue and AppThreadPool through their public calls. Each test
 * waits on an event with a 5-second limit instead of sleeping for a fixed time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Pegasus.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Pegasus.UnitTests.Threading
{
	/// <summary> Tests for AppScheduler2, ProcessQueue and AppThreadPool. </summary>
	[TestClass]
	public class ThreadingTests
	{
		/// <summary> Recurs every Delay (50 ms) until it has run twice. </summary>
		private class CountingTask : IScheduleTask
		{
			public int Count;
			public TimeSpan Delay = TimeSpan.FromMilliseconds(50);
			public ManualResetEvent RanTwice = new ManualResetEvent(false);

			public string Name { get { return "CountingTask"; } }
			/// <summary>
			/// Read after a run: after run 1 Count is 1 and the task recurs, after run 2 it is 2
			/// and the task stops.
			/// </summary>
			public bool ReoccurringTask { get { return Count < 2; } }
			public DateTime GetNextReoccurrence() { return DateTime.Now.Add(Delay); }

			public void RunTask()
			{
				// Interlocked ensures only one run sees the value 2, so RanTwice is set once.
				if (Interlocked.Increment(ref Count) == 2)
				{
					RanTwice.Set();
				}
			}
		}

		[TestMethod]
		public void AppSchedulerRunsRecurringTaskAgainTest()
		{
			CountingTask task = new CountingTask();
			new AppScheduler2().ScheduleTask(task);

			Assert.IsTrue(task.RanTwice.WaitOne(5000), "The task did not run twice");
		}

		[TestMethod]
		public void AppSchedulerWaitsIdleForTaskMonthsAheadTest()
		{
			CountingTask task = new CountingTask();
			// A 30-day delay puts the second run far ahead, and the scheduler has to wait
			// meanwhile.
			task.Delay = TimeSpan.FromDays(30);
			AppScheduler2 scheduler = new AppScheduler2();
			scheduler.ScheduleTask(task);
			try
			{
				// a timer armed to fire at once would fire over and over, and burn the processor
				TimeSpan before = Process.GetCurrentProcess().TotalProcessorTime;
				Thread.Sleep(500);
				// Less than 100 ms of processor time during a 500 ms sleep counts as idle; the
				// figure covers the whole process.
				Assert.IsTrue((Process.GetCurrentProcess().TotalProcessorTime - before).TotalMilliseconds < 100, "The scheduler does not wait idle");
			}
			finally
			{
				scheduler.UnscheduleTask(task);
			}
		}

		[TestMethod]
		public void ProcessQueueRunsItemsInOrderTest()
		{
			List<object> processed = new List<object>();
			ManualResetEvent done = new ManualResetEvent(false);
			ProcessQueue queue = new ProcessQueue();
			queue.RegisterCallback(delegate(object obj)
			{
				processed.Add(obj);
				// done is set once the third item has been handled.
				if (processed.Count == 3)
				{
					done.Set();
				}
			});

			queue.Start();
			try
			{
				queue.Enqueue(1);
				queue.Enqueue(2);
				queue.Enqueue(3);
				Assert.IsTrue(done.WaitOne(5000), "The queue did not process all items");
			}
			finally
			{
				queue.Stop();
			}
			// Checked after Stop, once all three items have been handled.
			CollectionAssert.AreEqual(new object[] { 1, 2, 3 }, processed);
		}

		[TestMethod]
		public void ProcessQueueRunsItemQueuedAfterNullTest()
		{
			ManualResetEvent processed = new ManualResetEvent(false);
			ProcessQueue queue = new ProcessQueue();
			queue.RegisterCallback(delegate(object obj) { processed.Set(); });
			// Both items are queued before Start; a null first item must not keep the one after it
			// from being handled.
			queue.Enqueue(null);
			queue.Enqueue(1);

			queue.Start();
			try
			{
				Assert.IsTrue(processed.WaitOne(5000), "The item after the null was not processed");
			}
			finally
			{
				queue.Stop(false);
			}
		}

		[TestMethod]
		public void AppThreadPoolReportsExceptionTest()
		{
			Exception reported = null;
			object reportedState = null;
			AppThreadPool pool = new AppThreadPool();
			pool.UnhandledException += delegate(WaitCallback callback, object state, Exception e)
			{
				reportedState = state;
				reported = e;
			};

			pool.QueueUserWorkItem(delegate(object state) { throw new InvalidOperationException("failed"); }, "item");
			// The handler's values are read only after JoinWorkers returns.
			pool.JoinWorkers();

			Assert.IsInstanceOfType(reported, typeof(InvalidOperationException));
			// The handler receives the state given to QueueUserWorkItem along with the exception.
			Assert.AreEqual("item", reportedState);
		}
	}
}
