/*
 * A workflow whose only state, StateCallChildWorkflow, runs a TestChildWorkflow and finishes with
 * exit code 456 after the child completes.
 */
namespace Pegasus.UnitTests.Workflow.Service.Workflows
{
	using pegWFSvc = Pegasus.Workflow.Service;

	public class TestParentWorkflow : pegWFSvc.Workflow
	{
		#region Constructors

		public TestParentWorkflow()
			: base("TestParentWorkflow")
		{}

		#endregion // Constructors


		#region Overridden Workflow Methods

		public override void RegisterStates()
		{
			this.RegisterState(new StateCallChildWorkflow());
			this.SetInitialState("StateCallChildWorkflow");
		}

		#endregion // Overridden Workflow Methods
	}
}
