namespace Pegasus.Workflow.Service
{
	/// <summary>
	/// Keeps the parent workflow service from Start until Stop.
	/// </summary>
	public abstract class WorkflowServiceBase : IWorkflowService
	{
		private WorkflowService m_workflowService;

		public WorkflowService WorkflowService
		{
			get { return m_workflowService; }
		}

		public virtual void Start(WorkflowService workflowService)
		{
			m_workflowService = workflowService;
		}

		public virtual void Stop()
		{
			m_workflowService = null;
		}
	}
}
