using System;

namespace Pegasus.Workflow.Service
{
	/// <summary>
	/// Base for all workflow event arguments; carries the workflow the event is delivered to.
	/// </summary>
	[Serializable]
	public class WorkflowEventArgs : EventArgs
	{
		private int m_workflowId;
		private bool m_deliverToCurrentStateOnly;

		public WorkflowEventArgs(int workflowId)
			: this(workflowId, false)
		{
		}

		/// <param name="workflowId">Id of the workflow the event is for.</param>
		/// <param name="deliverToCurrentStateOnly">If <b>true</b> state handlers only receive the
		/// event while their state is the current state.</param>
		public WorkflowEventArgs(int workflowId, bool deliverToCurrentStateOnly)
		{
			m_workflowId = workflowId;
			m_deliverToCurrentStateOnly = deliverToCurrentStateOnly;
		}

		/// <summary> Gets the id of the workflow the event is for. </summary>
		public int WorkflowId
		{
			get { return m_workflowId; }
		}

		/// <summary> Gets whether only the current state receives the event. </summary>
		public bool DeliverToCurrentStateOnly
		{
			get { return m_deliverToCurrentStateOnly; }
		}
	}

	/// <summary> Arguments of the workflow StatusChanged event. </summary>
	[Serializable]
	public class WorkflowStatusEventArgs : WorkflowEventArgs
	{
		private WorkflowStatus m_oldStatus;
		private WorkflowStatus m_newStatus;

		public WorkflowStatusEventArgs(int workflowId, WorkflowStatus oldStatus, WorkflowStatus newStatus)
			: base(workflowId)
		{
			m_oldStatus = oldStatus;
			m_newStatus = newStatus;
		}

		public WorkflowStatus OldStatus
		{
			get { return m_oldStatus; }
		}

		public WorkflowStatus NewStatus
		{
			get { return m_newStatus; }
		}
	}

	/// <summary> Arguments of the workflow StateEnter and StateExit events. </summary>
	[Serializable]
	public class WorkflowStateEventArgs : WorkflowEventArgs
	{
		private string m_stateName;

		/// <param name="stateName">The state left (on enter) or entered next (on exit).</param>
		public WorkflowStateEventArgs(int workflowId, string stateName)
			: base(workflowId)
		{
			m_stateName = stateName;
		}

		public string StateName
		{
			get { return m_stateName; }
		}
	}

	/// <summary> Arguments of the workflow UnhandledException event. </summary>
	[Serializable]
	public class WorkflowExceptionEventArgs : WorkflowEventArgs
	{
		private Exception m_exception;

		public WorkflowExceptionEventArgs(int workflowId, Exception exception)
			: base(workflowId)
		{
			m_exception = exception;
		}

		public Exception Exception
		{
			get { return m_exception; }
		}
	}
}
