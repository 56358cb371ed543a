using System;

using Pegasus.Threading;

namespace Pegasus.Workflow.Service.DefaultServices
{
	/// <summary>
	/// A one-time scheduler task that hands its workflow event back to the dispatcher when due.
	/// </summary>
	internal class TimerTask : IScheduleTask
	{
		private IDispatchTimerTask m_dispatcher;
		private DateTime m_time;
		private WorkflowEventParameters m_parameters;

		public TimerTask(IDispatchTimerTask dispatcher, DateTime time, WorkflowEventParameters parameters)
		{
			m_dispatcher = dispatcher;
			m_time = time;
			m_parameters = parameters;
		}

		public string Name
		{
			get { return "WorkflowTimer " + m_parameters.Message.WorkflowId + " " + m_parameters.Message.MethodName; }
		}

		public bool ReoccurringTask
		{
			get { return false; }
		}

		public DateTime GetNextReoccurrence()
		{
			return m_time;
		}

		public void RunTask()
		{
			m_dispatcher.DispatchTimerTask(this, m_parameters);
		}

		/// <summary>
		/// The hash code is the timer id handed to the workflow, which must not be negative; Mono's
		/// object hash codes can be.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode() & Int32.MaxValue;
		}
	}

	/// <summary> A workflow event message with its sender and arguments. </summary>
	internal class WorkflowEventParameters
	{
		public WorkflowMessageService.WorkflowEventMessage Message;
		public object Sender;
		public WorkflowEventArgs Args;
	}

	/// <summary> The workflow and state of a restart message. </summary>
	internal class RestartParameters
	{
		public int WorkflowId;
		public string StartState;
	}
}
