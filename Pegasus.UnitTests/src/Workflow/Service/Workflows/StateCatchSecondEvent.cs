/*
 * A state that subscribes to SecondEvent on the shared data exchange service through its custom
 * delegate type. When the event is raised, it completes the workflow with exit code 123.
 */
namespace Pegasus.UnitTests.Workflow.Service.Workflows
{
	using pegWFSvc = Pegasus.Workflow.Service;

	public class StateCatchSecondEvent : pegWFSvc.WorkflowState
	{
		public StateCatchSecondEvent()
			: base("StateCatchSecondEvent")
		{
		}

		protected override void OnIntializeComplete()
		{
			base.OnIntializeComplete();
			TestDataExchangeService testDataExSvc = this.Workflow.GetService<TestDataExchangeService>();
			// SecondEvent uses CustomerDelegateHandler rather than EventHandler, so the handler is
			// wrapped in that delegate type.
			testDataExSvc.SecondEvent += new TestDataExchangeService.CustomerDelegateHandler(DataExchangeService_SecondEvent);
		}

		private void DataExchangeService_SecondEvent(object sender, TestingEventArgs args)
		{
			this.Workflow.WorkflowComplete(123);
		}
	}
}
