/*
 * A data exchange service that records whether Start and Stop have been called and exposes three
 * events. The states subscribe to these events, and tests raise them through the Fire methods.
 * Start is called with the owning WorkflowService, which StartStopWorkflowServiceTest reads back
 * through the WorkflowService property.
 */
namespace Pegasus.UnitTests.Workflow.Service.Workflows
{
	using System;
	using pegWFSvc = Pegasus.Workflow.Service;

	public class TestDataExchangeService : pegWFSvc.WorkflowDataExchangeService
	{
		#region Private Fields

		/// <summary>
		/// Set only after the base Start or Stop call has returned, so a flag is true only when the
		/// base call did not throw.
		/// </summary>
		private bool m_startCalled = false;
		private bool m_stopCalled = false;

		#endregion // Private Fields


		#region Public Properties

		public bool StartCalled
		{
			get { return m_startCalled; }
		}

		public bool StopCalled
		{
			get { return m_stopCalled; }
		}

		#endregion // Public Properties


		#region Overridden WorkflowService Methods

		public override void Start(pegWFSvc.WorkflowService workflowService)
		{
			base.Start(workflowService);
			m_startCalled = true;
		}

		public override void Stop()
		{
			base.Stop();
			m_stopCalled = true;
		}

		#endregion // Overridden WorkflowService Methods

		#region Public Methods

		public void FireFirstEvent(TestingEventArgs args)
		{
			// With no subscribers the event field is null, so firing does nothing rather than
			// throwing.
			if (FirstEvent != null)
			{
				FirstEvent(this, args);
			}
		}

		public void FireSecondEvent(TestingEventArgs args)
		{
			if (SecondEvent != null)
			{
				SecondEvent(this, args);
			}
		}

		public void FireThirdEvent(EventArgs args)
		{
			if (ThirdEvent != null)
			{
				ThirdEvent(this, args);
			}
		}
		#endregion // Public Methods

		#region Events

		public event EventHandler<TestingEventArgs> FirstEvent;
		/// <summary>
		/// This is the delegate type for SecondEvent; it has the same shape as
		/// EventHandler&lt;TestingEventArgs&gt;.
		/// </summary>
		public delegate void CustomerDelegateHandler(object sender, TestingEventArgs args);
		public event CustomerDelegateHandler SecondEvent;
		public event EventHandler ThirdEvent;

		#endregion // Events
	}
}
