namespace Pegasus.Workflow.Service
{
	/// <summary> Workflow thread status. </summary>
	public enum WorkflowStatus
	{
		/// <summary> Unknown status; workflow thread has not actually been created yet. </summary>
		Unknown,
		/// <summary> Thread is executing in workflow. </summary>
		Running,
		/// <summary> Thread is running but no events are currently being processed. </summary>
		Idle
	}
}
