/*
 * Internal contract for dispatching a timer task with its workflow event parameters.
 */
namespace Pegasus.Workflow.Service.DefaultServices
{
	internal interface IDispatchTimerTask
	{
		void DispatchTimerTask ( TimerTask task, WorkflowEventParameters parameters );
	}
}
