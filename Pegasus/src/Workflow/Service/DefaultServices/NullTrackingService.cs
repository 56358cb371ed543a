namespace Pegasus.Workflow.Service.DefaultServices
{
    /// <summary>
    /// WorkflowTrackingServices are intended to provide a historical record about a workflow.
    /// This implementation discards every event it receives.
    /// </summary>
    public class NullTrackingService : WorkflowTrackingService
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public NullTrackingService()
        {
        }

        /// <summary>
        /// Drops the submitted Event on the floor.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="context"></param>
        /// <param name="messageName"></param>
        /// <param name="parametersXml"></param>
        protected override void RecordEvent(TrackingActions action, WorkflowContext context, string messageName, string parametersXml)
        {
        }
    }
}
