using System;
using System.Collections.Generic;
using System.Threading;

using Pegasus.Diagnostics;

namespace Pegasus.Workflow.Service
{
	/// <summary>
	/// Base of the services that store workflow contexts. It keeps the per-workflow write lock: a
	/// writable load waits until no other writable context of the workflow is open.
	/// </summary>
	public abstract class WorkflowPersistenceService : WorkflowServiceBase
	{
		private HashSet<int> m_lockedWorkflows = new HashSet<int>();

		/// <summary>
		/// Stores a new context and gives it its id; the context stays locked until saved with unlock.
		/// </summary>
		public int RegisterNewWorkflowContext(WorkflowContext context)
		{
			ParamCode.AssertNotNull(context, "context");

			int workflowId = OnRegisterNewWorkflowContext(context);
			LockWorkflow(workflowId);
			return workflowId;
		}

		public void SaveWorkflowContext(WorkflowContext context, bool unlock)
		{
			ParamCode.AssertNotNull(context, "context");

			OnSaveWorkflowContext(context, unlock);
			if (unlock)
			{
				UnlockWorkflow(context.WorkflowId);
			}
		}

		/// <summary>
		/// Loads a workflow; a writable load first waits for the workflow's lock.
		/// </summary>
		public WorkflowContext LoadWorkflowContext(int workflowId, bool readOnly)
		{
			if (readOnly)
			{
				return OnLoadWorkflowContext(workflowId, true);
			}

			LockWorkflow(workflowId);
			try
			{
				return OnLoadWorkflowContext(workflowId, false);
			}
			catch
			{
				UnlockWorkflow(workflowId);
				throw;
			}
		}

		/// <summary>
		/// Releases a writable context without saving it.
		/// </summary>
		public void ReleaseWorkflowContext(WorkflowContext context)
		{
			ParamCode.AssertNotNull(context, "context");

			if (!context.IsReadOnly)
			{
				OnReleaseWorkflowContext(context);
				UnlockWorkflow(context.WorkflowId);
			}
		}

		protected abstract int OnRegisterNewWorkflowContext(WorkflowContext context);

		protected abstract void OnSaveWorkflowContext(WorkflowContext context, bool unlock);

		protected abstract WorkflowContext OnLoadWorkflowContext(int workflowId, bool readOnly);

		protected abstract void OnReleaseWorkflowContext(WorkflowContext context);

		/// <summary>
		/// Gives a new context its id and initializes its workflow.
		/// </summary>
		protected void InitializeNewContext(WorkflowContext context, int workflowId)
		{
			context.WorkflowId = workflowId;
			InitializeWorkflow(context, context.Workflow, workflowId);
		}

		/// <summary>
		/// Builds the workflow of a loaded context from its registered type and initializes it.
		/// </summary>
		protected void InitializeExistingContext(int workflowId, WorkflowContext context, bool readOnly)
		{
			Workflow workflow = WorkflowService.CreateWorkflow(context.WorkflowType);
			context.Attach(WorkflowService, workflow, readOnly);
			InitializeWorkflow(context, workflow, workflowId);
		}

		protected void SetContextAsReadOnly(WorkflowContext context)
		{
			context.IsReadOnly = true;
		}

		private static void InitializeWorkflow(WorkflowContext context, Workflow workflow, int workflowId)
		{
			workflow.Initialize(context, workflowId);
			workflow.FireInitializeComplete();
		}

		private void LockWorkflow(int workflowId)
		{
			lock (m_lockedWorkflows)
			{
				while (!m_lockedWorkflows.Add(workflowId))
				{
					Monitor.Wait(m_lockedWorkflows);
				}
			}
		}

		private void UnlockWorkflow(int workflowId)
		{
			lock (m_lockedWorkflows)
			{
				m_lockedWorkflows.Remove(workflowId);
				Monitor.PulseAll(m_lockedWorkflows);
			}
		}
	}
}
