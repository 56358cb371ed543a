/*
 * A workflow whose only state, StateTimer, completes it after five timer firings.
 */
namespace Pegasus.UnitTests.Workflow.Service.Workflows
{
	using pegWFSvc = Pegasus.Workflow.Service;

	public class TestTimerWorkflow : pegWFSvc.Workflow
	{
		public TestTimerWorkflow()
			: base("TestTimerWorkflow")
		{}

		public override void RegisterStates()
		{
			this.RegisterState( new StateTimer() );
			this.SetInitialState( "StateTimer" );
		}
	}
}
