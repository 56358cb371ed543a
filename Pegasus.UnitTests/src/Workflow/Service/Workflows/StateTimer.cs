/*
 * A state that, on entry, schedules a timer 500 ms ahead carrying TestingEventArgs with value 160.
 * Each firing checks the sender and the args, then either completes the workflow with an error
 * code or counts itself in the workflow Context. On the fifth valid firing it completes the
 * workflow with exit code 10.
 */
namespace Pegasus.UnitTests.Workflow.Service.Workflows
{
	using System;
	using pegWFSvc = Pegasus.Workflow.Service;

	public class StateTimer : pegWFSvc.WorkflowState
	{
		public StateTimer()
			: base("StateTimer")
		{}

		protected override void OnStateEnter(string previousState)
		{
			base.OnStateEnter(previousState);

			// This object is the sender, and the args carry the value 160 that TimerEvent checks.
			this.Workflow.RegisterTimer(DateTime.Now.AddMilliseconds(500.0),
				this.TimerEvent, this, new TestingEventArgs(
				this.Workflow.WorkflowId, 160));
		}

		private void TimerEvent(object sender, pegWFSvc.WorkflowEventArgs args)
		{
			// The count lives in Workflow.Context under the key TimerCount, so it survives between
			// firings; a missing key counts as zero.
			int count = 0;
			if( this.Workflow.Context.ContainsKey( "TimerCount" ) )
			{
				count = (int)this.Workflow.Context["TimerCount"];
			}

			// Distinct negative codes show which check failed: -3 for a null sender, -2 for a
			// wrong value, -1 for args of another type.
			if( sender == null )
			{
				this.Workflow.WorkflowComplete( -3 );
				return;
			}

			if( args is TestingEventArgs )
			{
				if( ((TestingEventArgs)args).AnotherValue != 160 )
				{
					this.Workflow.WorkflowComplete( -2 );
					return;
				}
			}
			else
			{
				this.Workflow.WorkflowComplete( -1 );
				return;
			}

			count++;

			// Trace: the firings take the count 0→1, 1→2, 2→3 and 3→4, and each of these
			// re-registers the timer; the fifth takes 4→5, which fails this test and completes
			// with 10.
			if( count < 5 )
			{
				this.Workflow.Context[ "TimerCount" ] = count;
				this.Workflow.RegisterTimer( DateTime.Now.AddMilliseconds( 500.0 ),
					this.TimerEvent, this, new TestingEventArgs( this.Workflow.WorkflowId,
					160 ) );
				return;
			}
			
			this.Workflow.WorkflowComplete( 10 );
		}
	}
}
