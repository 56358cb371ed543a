namespace Pegasus.Workflow.Service
{
	/// <summary> 
	/// Basic service interface.
	/// 
	/// Serivce class must have a public constructor with no parameters if the service is to be
	/// registered using the configuration file.
	/// </summary>
	public interface IWorkflowService
	{
		/// <summary> Parent workflow service. </summary>
		WorkflowService WorkflowService { get; }

		/// <summary>
		/// Called by the workflow service to start the service.
		/// </summary>
		/// <param name="workflowService"> The parent workflow service. </param>
		void Start ( WorkflowService workflowService );

		/// <summary>
		/// Called by the workflow service to stop the service.
		/// </summary>
		void Stop ( );
	}
}
