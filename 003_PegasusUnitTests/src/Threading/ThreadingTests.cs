using System;
using System.Collections.Generic;
using System.Threading;
using Pegasus.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Pegasus.UnitTests.Threading
{
	/// <summary> Tests for AppScheduler2, ProcessQueue and AppThreadPool. </summary>
	[TestClass]
	public class ThreadingTests
	{
		/// <summary> Recurs every 50 ms until it has run twice. </summary>
		private class CountingTask : IScheduleTask
		{
			public int Count;
			public ManualResetEvent RanTwice = new ManualResetEvent(false);

			public string Name { get { return "CountingTask"; } }
			public bool ReoccurringTask { get { return Count < 2; } }
			public DateTime GetNextReoccurrence() { return DateTime.Now.AddMilliseconds(50); }

			public void RunTask()
			{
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
		public void ProcessQueueRunsItemsInOrderTest()
		{
			List<object> processed = new List<object>();
			ManualResetEvent done = new ManualResetEvent(false);
			ProcessQueue queue = new ProcessQueue();
			queue.RegisterCallback(delegate(object obj)
			{
				processed.Add(obj);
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
			CollectionAssert.AreEqual(new object[] { 1, 2, 3 }, processed);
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
			pool.JoinWorkers();

			Assert.IsInstanceOfType(reported, typeof(InvalidOperationException));
			Assert.AreEqual("item", reportedState);
		}
	}
}
