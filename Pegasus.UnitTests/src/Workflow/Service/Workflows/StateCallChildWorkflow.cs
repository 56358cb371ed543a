/*
 * A workflow state that, on entry, starts a TestChildWorkflow and registers a completion callback.
 * When the child finishes, the callback completes this parent workflow with exit code 456.
 */
namespace Pegasus.UnitTests.Workflow.Service.Workflows
{
	using pegWFSvc = Pegasus.Workflow.Service;

	public class StateCallChildWorkflow : pegWFSvc.WorkflowState
	{
		public StateCallChildWorkflow()
			: base("StateCallChildWorkflow")
		{}

		protected override void OnStateEnter(string previousState)
		{
			base.OnStateEnter(previousState);
			// The empty argument array is passed through as the child's startup arguments.
			this.Workflow.StartChildWorkflowEx(typeof(TestChildWorkflow),
				this.ChildWorkflowCompleted, new object[]{});
		}

		private void ChildWorkflowCompleted(object sender,
			pegWFSvc.WorkflowEventArgs args)
		{
			this.Workflow.WorkflowComplete(456);
		}
	}
}
