using System;

namespace Pegasus.Threading
{
	/// <summary>
	/// A task run by the AppScheduler2 at its next occurrence time.
	/// </summary>
	public interface IScheduleTask
	{
		/// <summary> Name of the task, used in log messages and task locks. </summary>
		string Name { get; }

		/// <summary> True if the task is scheduled again after each run. </summary>
		bool ReoccurringTask { get; }

		/// <summary> Gets the next time the task should run. </summary>
		DateTime GetNextReoccurrence();

		/// <summary> Executes the task. </summary>
		void RunTask();
	}
}
