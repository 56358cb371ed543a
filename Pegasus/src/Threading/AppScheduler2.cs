using System;
using System.Collections;
using System.Threading;
using Pegasus.Diagnostics;

namespace Pegasus.Threading
{

    /// <summary>
    /// Keeps pending tasks in a SortedList keyed by their next due time, so index 0 is always the
    /// earliest. One one-shot timer is re-armed to fire at that head time whenever the list
    /// changes.
    /// </summary>
    public class AppScheduler2
    {
        // Fields - Private Static - Class Protected 
        private static AppScheduler2 s_appScheduler = new AppScheduler2();

        // Fields - Private - Instance
        private object m_lock;
        private log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(AppScheduler2));
        private System.Collections.SortedList m_pendingTasks;
        private Timer m_timer;

        // Properties - Public Static
        public static AppScheduler2 AppScheduler
        {
            get
            {
                // The instance is created with the class, so threads that read it first at the
                // same time share that one instance.
                return s_appScheduler;
            }
        }

        // Constructors - Public 
        public AppScheduler2()
        {
            m_lock = new object();
            m_pendingTasks = new SortedList();
            // The timer is created disarmed, with both due time and period set to Infinite. Only
            // ProcessTasks arms it, and always as a one-shot.
            m_timer = new Timer(new TimerCallback(ProcessTasks), null, Timeout.Infinite, Timeout.Infinite);
        }

        // Methods - Instance - Public 
        public virtual void ScheduleTask(IScheduleTask task)
        {
            DateTime sortindex;

            lock (m_lock)
            {
                sortindex = task.GetNextReoccurrence();

                // ensure the sort key is unique ..
                while (m_pendingTasks.ContainsKey(sortindex))
                {
                    // SortedList throws on a duplicate key, so a colliding time is pushed forward
                    // one millisecond at a time. Three tasks due at 12:00:00.000 end up keyed
                    // .000, .001 and .002.
                    sortindex = sortindex.AddMilliseconds(1);
                }

                // ProcessTasks runs while m_lock is still held. Monitor locks are reentrant, so
                // its own lock does not block. It re-arms the timer in case the new task is now
                // the earliest.
                m_pendingTasks.Add(sortindex, task);

                // make note of this new task in the scheduler 
                ProcessTasks(null);
            }
        }

        public void UnscheduleTask(IScheduleTask task)
        {
            int index = 0;

            lock (m_lock)
            {
                // This finds the first entry equal to the task and removes only that entry. A task
                // that is not scheduled leaves the list and the timer untouched.
                index = m_pendingTasks.IndexOfValue(task);
                if (index > -1)
                {
                    m_pendingTasks.RemoveAt(index);

                    // make note of this change in the scheduler 
                    ProcessTasks(null);
                }
            }
        }

        public bool IsScheduledTask(IScheduleTask task)
        {
            return m_pendingTasks.ContainsValue(task);
        }

        // Methods - Instance - Private
        private void ProcessTasks(Object state)
        {
            DateTime dt;
            IScheduleTask oldestTask;
            DateTime tmpKey;
            TimeSpan delta;


            lock (m_lock)
            {
                // pull out the expired tasks ..
                while (m_pendingTasks.Count > 0)
                {
                    // Only keys strictly earlier than now are due. A key equal to the current time
                    // waits for the next timer tick.
                    dt = (DateTime)m_pendingTasks.GetKey(0);
                    if (dt >= DateTime.Now)
                    {
                        break;
                    }

                    oldestTask = (IScheduleTask)m_pendingTasks.GetByIndex(0);
                    // The task is removed before it runs. When it finishes, IsScheduledTask
                    // reports false, so a recurring task is re-added with its next occurrence.
                    m_pendingTasks.RemoveAt(0);

                    // queue these up on the task ..
                    AppThreadPool.SystemPool.QueueUserWorkItem(new WaitCallback(TaskThreadProc), oldestTask);
                }


                // figure out where we are in the process ..
                if (m_pendingTasks.Count > 0)
                {
                    // the oldest task is at the top of the list ..
                    tmpKey = (DateTime)m_pendingTasks.GetKey(0);
                    // The 10 ms margin makes the timer fire just after the head key, so the strict
                    // due test above sees it as expired. A head 250 ms away arms the timer for 260
                    // ms. A head already late is given 0 ms (a negative due time would throw or,
                    // at -1, never fire). A head more than Int32.MaxValue ms (about 24 days) away
                    // arms the timer for Int32.MaxValue ms, and it is armed again then.
                    delta = (tmpKey - DateTime.Now);

                    // schedule the timer ..
                    m_timer.Change(Math.Max(0, (int)Math.Min(delta.TotalMilliseconds + 10, Int32.MaxValue)), Timeout.Infinite);
                }
                else
                {
                    // don't jump again unless there's a new task ..
                    m_timer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// This runs on a pool thread. Exceptions from RunTask are logged and swallowed, so the
        /// recurring task is still re-added in finally.
        /// </summary>
        protected virtual void TaskThreadProc(Object state)
        {
            IScheduleTask task = (IScheduleTask)state;

            // run the task ..
            try
            {
                // execute the logical part of the task ..
                task.RunTask();
            }
            catch (Exception e)
            {
                // handle unhandled exceptions in the task ..
                m_log.Error(String.Format("Unhandled Exception in task {0}", task.Name), e);
            }
            finally
            {
                // only reoccurring tasls in the set ..
                if (task.ReoccurringTask && IsScheduledTask(task) == false)
                {
                    // The task is re-added to this scheduler. GetNextReoccurrence is asked again,
                    // after the run.
                    ScheduleTask(task);
                }
            }

        }
    }

    //score task that can monitor the current list of executing tasks to see 
    // which tasks are in the list (to ensure they are not started twice etc)
    public class SQLAppScheduler2 : AppScheduler2
    {
        // Constants - Private 
        private const string TABLE_NAME = "AppSchedulerLocks";
        /// <summary>
        /// Every proc except add and release-all takes the task name plus this machine's name.
        /// Release-all takes only the machine name.
        /// </summary>
        private const string Proc_AcquireTaskLock = "SchedulerAcquireTaskLock";
        private const string Proc_AddTaskLock = "SchedulerAddTaskLock";
        private const string Proc_DeleteTaskLock = "SchedulerDeleteTaskLock";
        private const string Proc_ReleaseAllLocks = "SchedulerReleaseAllLocks";
        private const string Proc_ReleaseTaskLock = "SchedulerReleaseTaskLock";

        // Fields - Private  
        private log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(SQLAppScheduler2));
        private Pegasus.Data.SqlClient.SqlDatabaseConnection m_databaseConn;

        // Constructors - Public 
        public SQLAppScheduler2(Pegasus.Data.SqlClient.SqlDatabaseConnection connection)
        {
            // init runs after the base constructor has built the list and timer. It clears every
            // lock recorded for this machine name before any task can be scheduled.
            m_databaseConn = connection;

            // do the init code ..
            init();
        }

        public override void ScheduleTask(IScheduleTask task)
        {
            // The lock row is added before the task enters the list. This also runs on every
            // reschedule, since TaskThreadProc re-adds through this override.
            addDatabaseLock(task.Name);
            base.ScheduleTask(task);
        }

        protected override void TaskThreadProc(object state)
        {
            // If the lock is held elsewhere, this run is skipped. A recurring task is still
            // rescheduled below.
            IScheduleTask task = (IScheduleTask)state;

            try
            {
                // ensure that no 2 machines work on this ..
                if (getDatabaseLock(task.Name))
                {
                    // run the task ..
                    try
                    {
                        // execute the logical part of the task ..
                        task.RunTask();
                    }
                    catch (Exception e)
                    {
                        // handle unhandled exceptions in the task ..
                        m_log.Error(String.Format("Unhandled Exception in task {0}", task.Name), e);
                    }
                    finally
                    {
                        // A recurring task only releases its lock, so any machine may take the next
                        // run. A one-shot task deletes its lock row instead.
                        if (task.ReoccurringTask == true)
                        {
                            releaseDatabaseLock(task.Name);
                        }
                        else
                        {
                            deleteDatabaseLock(task.Name);
                        }
                    }

                }

                // only reoccurring tasks in the set ..
                if (task.ReoccurringTask == true && base.IsScheduledTask(task) == false)
                {
                    ScheduleTask(task);
                }
            }
            catch (Exception e)
            {
                // A database call failed (or returned an unexpected code): it is logged, and a
                // recurring task goes back in the list without its lock row added, so a lost
                // database does not drop it; its next run tries the database again.
                m_log.Error(String.Format("Database call failed for task {0}", task.Name), e);
                if (task.ReoccurringTask == true)
                {
                    base.ScheduleTask(task);
                }
            }
        }

        // Methods - Private
        private void addDatabaseLock(String taskName)
        {
            using (Pegasus.Data.SqlClient.SqlDatabaseAccess access = m_databaseConn.CreateDatabaseAccess())
            {
                access.StoredProcNonQuery(Proc_AddTaskLock, taskName);
            }
        }

        private void deleteDatabaseLock(string taskName)
        {
            using (Pegasus.Data.SqlClient.SqlDatabaseAccess access = m_databaseConn.CreateDatabaseAccess())
            {
                access.StoredProcNonQuery(Proc_DeleteTaskLock, taskName, Environment.MachineName);
            }
        }

        private bool getDatabaseLock(string taskName)
        {
            int returnCode = -1;

            using (Pegasus.Data.SqlClient.SqlDatabaseAccess access = m_databaseConn.CreateDatabaseAccess())
            {
                // The proc's return value is unboxed as int. 1 means the lock was acquired and 0
                // means it is held elsewhere.
                returnCode = (int)access.StoredProcWithReturn(Proc_AcquireTaskLock, taskName, Environment.MachineName);
            }

            if (returnCode == 0)
            {
                return false;
            }

            if (returnCode == 1)
            {
                return true;
            }

            // TaskThreadProc logs this throw. The task is not run this time; a recurring task
            // is still rescheduled.
            throw new Exception(String.Format("Invalid response code in getDatabaseLock for task name {0}, returned {1}, expected 0 or 1.", taskName, returnCode));
        }

        private void init()
        {
            ParamCode.AssertNotNull(m_databaseConn, "m_databaseConn");

            using (Pegasus.Data.SqlClient.SqlDatabaseAccess access = m_databaseConn.CreateDatabaseAccess())
            {
                access.StoredProcNonQuery(Proc_ReleaseAllLocks, Environment.MachineName);
            }
        }

        private void releaseDatabaseLock(string taskName)
        {
            using (Pegasus.Data.SqlClient.SqlDatabaseAccess access = m_databaseConn.CreateDatabaseAccess())
            {
                access.StoredProcNonQuery(Proc_ReleaseTaskLock, taskName, Environment.MachineName);
            }
        }
    }


}
