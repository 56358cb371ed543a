/*
 * Runs SQLAppScheduler2 instances against a database built from the AppScheduler2.sql script
 * beside the test assembly. The AppSchedulerLocks table is the lock the schedulers share.
 * LockedTask lets a test hold a run open until Release is set and see a run begin through Started.
 * Decided shows that the scheduler has read ReoccurringTask. One test shows that a second
 * scheduler leaves a task alone while the first holds its lock. The other shows that a recurring
 * task stays scheduled after the lock table is dropped.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Data.SqlClient;
using Pegasus.Threading;
using Pegasus.UnitTests.Data.SqlClient;

namespace Pegasus.UnitTests.Threading
{
    [TestClass]
    public class SQLAppScheduler2Tests
    {
        /// <summary> Recurs every 50 ms until it has run Repeat times; a run waits for Release. </summary>
        private class LockedTask : IScheduleTask
        {
            /// <summary>
            /// Incremented with Interlocked on the scheduler's thread and read by the test thread.
            /// </summary>
            public int Runs;
            public int Repeat;
            public ManualResetEvent Started = new ManualResetEvent(false);
            public ManualResetEvent Release = new ManualResetEvent(false);
            public ManualResetEvent Decided = new ManualResetEvent(false);

            public string Name { get { return "LockedTask"; } }

            // read by the scheduler after a run, or after the run was refused the lock
            public bool ReoccurringTask { get { Decided.Set(); return Runs < Repeat; } }

            public DateTime GetNextReoccurrence() { return DateTime.Now.AddMilliseconds(50); }

            public void RunTask()
            {
                Interlocked.Increment(ref Runs);
                Started.Set();
                // The wait is capped at 5 seconds, so a run whose Release is never set still ends.
                Release.WaitOne(5000);
            }
        }

        [TestMethod]
        public void SecondSchedulerIsRefusedTheLockTest()
        {
            using (SqlServerStandIn server = new SqlServerStandIn(Schema()))
            {
                LockedTask held = new LockedTask();
                // With Repeat 2, held recurs after its first run (1 < 2) and stops after its
                // second (2 < 2 is false).
                held.Repeat = 2;
                // refused keeps Repeat 0, so it never recurs once the scheduler has read
                // ReoccurringTask.
                LockedTask refused = new LockedTask();
                SQLAppScheduler2 first = new SQLAppScheduler2(server.Connection);
                // Both schedulers share one connection and so the same lock table.
                SQLAppScheduler2 second = new SQLAppScheduler2(server.Connection);
                try
                {
                    first.ScheduleTask(held);
                    Assert.IsTrue(held.Started.WaitOne(5000), "The task did not run");

                    second.ScheduleTask(refused);
                    // Decided is set while held is still blocked, so the second scheduler has
                    // already made its choice; Runs still 0 shows it did not run the task.
                    Assert.IsTrue(refused.Decided.WaitOne(5000), "The second scheduler did not try the task");
                    Assert.AreEqual(0, refused.Runs, "The second scheduler ran a task locked by the first");
                }
                finally
                {
                    // Set in finally, so the blocked run still finishes when an assertion fails.
                    held.Release.Set();
                }

                // the recurring task runs again after releasing its lock; its last run deletes the lock
                for (int i = 0; i < 500 && !(held.Runs == 2 && LockCount(server.Connection) == 0); i++)
                {
                    // Polls for up to about 5 seconds (500 × 10 ms) until the second run has
                    // happened and the lock row is gone.
                    Thread.Sleep(10);
                }
                Assert.AreEqual(2, held.Runs);
                Assert.AreEqual(0, LockCount(server.Connection));
            }
        }

        [TestMethod]
        public void RecurringTaskOutlivesFailingDatabaseTest()
        {
            LockedTask task = new LockedTask();
            // int.MaxValue keeps the task recurring for the whole test.
            task.Repeat = int.MaxValue;
            using (SqlServerStandIn server = new SqlServerStandIn(Schema()))
            {
                SQLAppScheduler2 scheduler = new SQLAppScheduler2(server.Connection);
                scheduler.ScheduleTask(task);
                try
                {
                    Assert.IsTrue(task.Started.WaitOne(5000), "The task did not run");
                    // releasing the lock after the run fails, and so does every call after it
                    using (SqlDatabaseAccess access = server.Connection.CreateDatabaseAccess())
                    {
                        // The table is dropped while the run is still blocked, so releasing its
                        // lock and every later lock call fail.
                        access.SqlDataTable("DROP TABLE AppSchedulerLocks");
                    }
                    task.Release.Set();
                    // Polls for up to about 5 seconds again, waiting for the task to be scheduled
                    // after the failed release.
                    for (int i = 0; i < 500 && !scheduler.IsScheduledTask(task); i++)
                    {
                        Thread.Sleep(10);
                    }
                    Assert.IsTrue(scheduler.IsScheduledTask(task), "The recurring task was dropped");
                }
                finally
                {
                    // With Repeat at 0, ReoccurringTask turns false, so a run still in progress
                    // does not put the task back after it is unscheduled.
                    task.Repeat = 0;
                    scheduler.UnscheduleTask(task);
                }
            }
        }

        private static string Schema()
        {
            // The script is read from the test assembly's folder, so it has to sit in the output
            // folder beside it.
            return File.ReadAllText(Path.Combine(
                Path.GetDirectoryName(typeof(SQLAppScheduler2Tests).Assembly.Location), "AppScheduler2.sql"));
        }

        private static int LockCount(SqlDatabaseConnection connection)
        {
            using (SqlDatabaseAccess access = connection.CreateDatabaseAccess())
            {
                // COUNT(*) comes back in the first cell of the first row.
                return Convert.ToInt32(access.SqlDataTable("SELECT COUNT(*) FROM AppSchedulerLocks").Rows[0][0]);
            }
        }
    }
}
