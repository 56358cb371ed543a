/*
 * A workflow with one state, StateStartAndEnd, set as its initial state, so it completes at once
 * with code 10.
 */
namespace Pegasus.UnitTests.Workflow.Service.Workflows
{
	using pegWFSvc = Pegasus.Workflow.Service;

	public class TestChildWorkflow : pegWFSvc.Workflow
	{
		public TestChildWorkflow()
			: base("TestChildWorkflow")
		{}

		public override void RegisterStates()
		{
			this.RegisterState(new StateStartAndEnd());
			this.SetInitialState("StateStartAndEnd");
		}
	}
}
