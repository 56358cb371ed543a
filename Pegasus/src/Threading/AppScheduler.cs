/*
 * Forwards each static call to the shared AppScheduler2 instance, so tasks scheduled here join its
 * one pending list.
 */
using System;

namespace Pegasus.Threading
{
	[Obsolete("This has been replaced by the AppScheduler2 which is extendable", false) ]
	public class AppScheduler
	{
		public static void ScheduleTask(IScheduleTask task)
		{
			AppScheduler2.AppScheduler.ScheduleTask(task);
		}

		public static void UnscheduleTask(IScheduleTask task)
		{
			AppScheduler2.AppScheduler.UnscheduleTask(task);
		}

		public static bool IsScheduledTask(IScheduleTask task)
		{
			// False while the task is running, because it leaves the pending list once it is due.
			return AppScheduler2.AppScheduler.IsScheduledTask(task);
		}
	}
}
