using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Pegasus.Configuration;
using Pegasus.Threading;
using Pegasus.Diagnostics;


namespace Pegasus.Workflow.Service.DefaultServices
{
	/// <summary>
	/// Runs every message on an AppThreadPool worker and timed events through AppScheduler, so
	/// Process always returns true and Schedule methods are never used.
	/// </summary>
	public class ThreadedMessageService : WorkflowMessageService, IDispatchTimerTask
	{
		public ThreadedMessageService()
		{
			m_threadPool = new AppThreadPool();
			m_threadPool.UnhandledException += new AppThreadPool.UnhandledExceptionHandler(ThreadPool_UnhandledException);
		}
		public AppThreadPool ThreadPool { get { return m_threadPool; } }
		public override void Start(WorkflowService workflowService)
		{
			base.Start(workflowService);
		}
		public override void Stop()
		{
			// Pending timers are cancelled after the workers are joined, so a timer that a last
			// worker registered does not fire once the service is cleared.
			m_threadPool.JoinWorkers();
			lock (m_taskTable)
			{
				foreach (TimerTask task in m_taskTable.Values)
				{
					AppScheduler.UnscheduleTask(task);
				}
				m_taskTable.Clear();
			}
			// The service is cleared only after the workers are joined, since queued messages,
			// also those of a timer that fired just before the table was cleared, still
			// dispatch through it.
			m_threadPool.JoinWorkers();
			base.Stop();
		}

		void IDispatchTimerTask.DispatchTimerTask(TimerTask task, WorkflowEventParameters parameters)
		{
			ParamCode.AssertNotNull(task, "task");
			ParamCode.AssertNotNull(parameters, "parameters");
			lock (m_taskTable)
			{
				// Fired tasks drop out of the table so a later release of the same id does
				// nothing; a task that a release or Stop took out already is not run.
				if (m_taskTable.Remove(task.GetHashCode()))
				{
					m_threadPool.QueueUserWorkItem(new WaitCallback(ThreadWorkflowEventMessage), parameters);
				}
			}
		}


		protected override bool ProcessWorkflowStartMessage(int workflowId)
		{
			ParamCode.AssertRange(workflowId, 1, Int32.MaxValue, "workflowId");
			// Queue work for background thread execution
			m_threadPool.QueueUserWorkItem(new WaitCallback(ThreadStartMessage), workflowId);
			return true;
		}
		protected override bool ProcessWorkflowRestartMessage(int workflowId, string startState)
		{
			ParamCode.AssertRange(workflowId, 1, Int32.MaxValue, "workflowId");
			ParamCode.AssertNotEmpty(startState, "startState");
			// Queue work for background thread execution
			RestartParameters p = new RestartParameters();
			p.WorkflowId = workflowId;
			p.StartState = startState;
			m_threadPool.QueueUserWorkItem(new WaitCallback(ThreadRestartMessage), p);
			return true;
		}
		protected override bool ProcessDataExchangeMessage(DataExchangeMessage message)
		{
			ParamCode.AssertNotNull(message, "message");
			// Queue work for background thread execution
			m_threadPool.QueueUserWorkItem(new WaitCallback(ThreadDataExchangeMessage), message);
			return true;
		}
		protected override bool ProcessWorkflowEventMessage(
				WorkflowEventMessage message, object sender, WorkflowEventArgs args)
		{
			ParamCode.AssertNotNull(message, "message");
			ParamCode.AssertNotNull(args, "args");
			// Queue work for background thread execution
			WorkflowEventParameters p = new WorkflowEventParameters();
			p.Message = message;
			p.Sender = sender;
			p.Args = args;
			m_threadPool.QueueUserWorkItem(new WaitCallback(ThreadWorkflowEventMessage), p);
			return true;
		}
		protected override int ProcessRegisterWorkflowEventMessage(
				DateTime time, WorkflowEventMessage message, object sender, WorkflowEventArgs args)
		{
			ParamCode.AssertNotNull(message, "message");
			ParamCode.AssertNotNull(args, "args");
			WorkflowEventParameters p = new WorkflowEventParameters();
			p.Message = message;
			p.Sender = sender;
			p.Args = args;
			TimerTask task = new TimerTask(this, time, p);
			// The hash code is the public message id; a duplicate hash makes Add throw.
			int taskHash = task.GetHashCode();
			// Track task for cancel; workers register at the same time, so under the table's lock
			lock (m_taskTable)
			{
				m_taskTable.Add(taskHash, task);
			}
			// Schedule task for runtime
			AppScheduler.ScheduleTask(task);
			return taskHash;
		}
		protected override void ProcessReleaseWorkflowEventMessage(int messageId)
		{
			// Unknown or already fired ids are ignored.
			lock (m_taskTable)
			{
				if (m_taskTable.ContainsKey(messageId))
				{
					TimerTask task = m_taskTable[messageId];
					m_taskTable.Remove(messageId);
					// Unschedule task, in case it has not yet fired
					AppScheduler.UnscheduleTask(task);
				}
			}
		}


		// Private members

		private log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(ThreadedMessageService));
		private AppThreadPool m_threadPool;
		private Dictionary<int, TimerTask> m_taskTable = new Dictionary<int, TimerTask>();


		private void ThreadPool_UnhandledException(WaitCallback callback, object state, Exception e)
		{
			ParamCode.AssertNotNull(e, "e");
			// A message sent once Stop has cleared the service fails with no service to report
			// to, so it is logged here.
			WorkflowService workflowService = this.WorkflowService;
			if (workflowService != null)
			{
				workflowService.FireUnhandledException(this, e);
			}
			else
			{
				m_log.Error("Unhandled exception in workflow message service after stop", e);
			}
		}
		private void ThreadStartMessage(object parameter)
		{
			ParamCode.AssertNotNull(parameter, "parameter");
			// Each thread entry point checks the boxed parameter type because WaitCallback passes
			// it as object.
			ParamCode.Assert(parameter is int, "parameter",
				"Parameter is wrong type, expected WorkflowId (int), received {0}", parameter.GetType());
			DispatchWorkflowStartMessage((int)parameter);
		}
		private void ThreadRestartMessage(object parameter)
		{
			ParamCode.AssertNotNull(parameter, "parameter");
			ParamCode.Assert(parameter is RestartParameters, "parameter",
				"Parameter is wrong type, expected RestartParameters, received {0}", parameter.GetType());
			RestartParameters p = (RestartParameters)parameter;
			DispatchWorkflowRestartMessage(p.WorkflowId, p.StartState);
		}
		private void ThreadDataExchangeMessage(object parameter)
		{
			ParamCode.AssertNotNull(parameter, "parameter");
			ParamCode.Assert(parameter is DataExchangeMessage, "parameter",
				"Parameter is wrong type, expected WorkflowMessageService.DataExchangeMessage, received {0}", parameter.GetType());
			DispatchDataExchangeMessage((DataExchangeMessage)parameter);
		}
		private void ThreadWorkflowEventMessage(object parameter)
		{
			ParamCode.AssertNotNull(parameter, "parameter");
			ParamCode.Assert(parameter is WorkflowEventParameters, "parameter",
				"Parameter is wrong type, expected WorkflowEventParameters, received {0}", parameter.GetType());
			WorkflowEventParameters p = (WorkflowEventParameters)parameter;
			DispatchWorkflowEventMessage(p.Message, p.Sender, p.Args);
		}
	}
}
