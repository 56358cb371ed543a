/*
 * A state that subscribes to the shared TestDataExchangeService FirstEvent once its initialization
 * completes. When that event is raised, it moves the workflow to StateCatchSecondEvent, ignoring
 * the event arguments.
 */
namespace Pegasus.UnitTests.Workflow.Service.Workflows
{
	using System;
	using pegWFSvc = Pegasus.Workflow.Service;

	public class StateCatchFirstEvent : pegWFSvc.WorkflowState
	{
		public StateCatchFirstEvent()
			: base("StateCatchFirstEvent")
		{}

		protected override void OnIntializeComplete()
		{
			base.OnIntializeComplete();
			TestDataExchangeService testDataExSvc = this.Workflow.GetService<TestDataExchangeService>();
			// The handler is attached to the service instance returned by GetService, so
			// FireFirstEvent on that instance calls it.
			testDataExSvc.FirstEvent += new EventHandler<TestingEventArgs>(DataExchangeService_FirstEvent);
		}

		private void DataExchangeService_FirstEvent(object sender, TestingEventArgs args)
		{
			// The target state name must match the name passed to the StateCatchSecondEvent base
			// constructor.
			this.Workflow.SetState("StateCatchSecondEvent");
		}
	}
}
