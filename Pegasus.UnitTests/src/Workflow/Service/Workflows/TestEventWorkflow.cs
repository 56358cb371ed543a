/*
 * A workflow that starts in StateCatchFirstEvent and moves to StateCatchSecondEvent as the two
 * data exchange events are raised in order.
 */
namespace Pegasus.UnitTests.Workflow.Service.Workflows
{
	using pegWFSvc = Pegasus.Workflow.Service;

	public class TestEventWorkflow : pegWFSvc.Workflow
	{
		public TestEventWorkflow()
			: base("TestEventWorkflow")
		{}

		public override void RegisterStates()
		{
			this.RegisterState(new StateCatchFirstEvent());
			this.RegisterState(new StateCatchSecondEvent());
			this.SetInitialState("StateCatchFirstEvent");
		}
	}
}
