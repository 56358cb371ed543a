using System;

namespace Pegasus.Workflow.Service
{
	/// <summary>
	/// Base class of the states a workflow registers. The workflow calls the internal Fire methods,
	/// inheriting states override the matching On methods.
	/// </summary>
	public abstract class WorkflowState
	{
		private string m_name;
		private Workflow m_workflow;

		/// <param name="stateName">Name of the state, unique within its workflow.</param>
		protected WorkflowState(string stateName)
		{
			Pegasus.Diagnostics.ParamCode.AssertNotEmpty(stateName, "stateName");
			m_name = stateName;
		}

		/// <summary> Gets the name of the state. </summary>
		public string Name
		{
			get { return m_name; }
		}

		/// <summary> Gets the workflow the state is registered with. </summary>
		public Workflow Workflow
		{
			get { return m_workflow; }
		}

		internal void SetWorkflow(Workflow workflow)
		{
			m_workflow = workflow;
		}

		internal void FireIntializeComplete()
		{
			OnIntializeComplete();
		}

		internal void FireStateEnter(string previousState)
		{
			OnStateEnter(previousState);
		}

		internal void FireStateExit(string nextState)
		{
			OnStateExit(nextState);
		}

		internal void FireBeforeSave()
		{
			OnBeforeSave();
		}

		/// <summary>
		/// Called each time the workflow is loaded; states subscribe to service events here.
		/// </summary>
		protected virtual void OnIntializeComplete()
		{
		}

		/// <summary> Called when the workflow enters this state. </summary>
		protected virtual void OnStateEnter(string previousState)
		{
		}

		/// <summary> Called when the workflow leaves this state. </summary>
		protected virtual void OnStateExit(string nextState)
		{
		}

		/// <summary> Called before the workflow is saved; states store their data in the context. </summary>
		protected virtual void OnBeforeSave()
		{
		}
	}
}
