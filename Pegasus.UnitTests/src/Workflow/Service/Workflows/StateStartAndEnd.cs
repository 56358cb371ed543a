/*
 * A state that completes its workflow with exit code 10 as soon as it is entered.
 */
namespace Pegasus.UnitTests.Workflow.Service.Workflows
{
	using pegWFSvc = Pegasus.Workflow.Service;

	public class StateStartAndEnd : pegWFSvc.WorkflowState
	{
		public StateStartAndEnd()
			: base("StateStartAndEnd")
		{}

		protected override void OnStateEnter(string previousState)
		{
			base.OnStateEnter(previousState);
			this.Workflow.WorkflowComplete(10);
		}
	}
}
