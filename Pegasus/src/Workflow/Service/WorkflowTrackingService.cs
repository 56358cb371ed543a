using System;
using System.Security;

using Pegasus.Diagnostics;
using Pegasus.Runtime.Serialization;

namespace Pegasus.Workflow.Service
{
	/// <summary> The kinds of record a tracking service receives. </summary>
	public enum TrackingActions
	{
		WorkflowEventMessage,
		DataExchangeMessage,
		Restarted,
		WorkflowCompleted,
		Exception,
		CustomMessage
	}

	/// <summary>
	/// Base of the services that keep a history of workflows. Each Record call hands one record,
	/// its parameters as XML, to RecordEvent.
	/// </summary>
	public abstract class WorkflowTrackingService : WorkflowServiceBase
	{
		public void RecordWorkflowEventMessage(WorkflowContext context, WorkflowMessageService.WorkflowEventMessage message)
		{
			RecordEvent(TrackingActions.WorkflowEventMessage, context, message.MethodName, SerializationHelper.ObjectToXml(message));
		}

		public void RecordDataExchangeMessage(WorkflowContext context, WorkflowMessageService.DataExchangeMessage message)
		{
			RecordEvent(TrackingActions.DataExchangeMessage, context, message.EventInfo.Name, SerializationHelper.ObjectToXml(message.Args));
		}

		public void RecordRestartedMessage(WorkflowContext context, string startState)
		{
			RecordEvent(TrackingActions.Restarted, context, startState, null);
		}

		public void RecordWorkflowCompleted(WorkflowContext context)
		{
			RecordEvent(TrackingActions.WorkflowCompleted, context, null, null);
		}

		public void RecordException(WorkflowContext context, Exception e)
		{
			ParamCode.AssertNotNull(e, "e");
			RecordEvent(TrackingActions.Exception, context, e.GetType().FullName,
				"<Exception>" + SecurityElement.Escape(e.ToString()) + "</Exception>");
		}

		public void RecordCustomMessage(WorkflowContext context, string messageName, object[] args)
		{
			RecordEvent(TrackingActions.CustomMessage, context, messageName, SerializationHelper.ObjectToXml(args));
		}

		public void RecordCustomMessageXml(WorkflowContext context, string messageName, string xml)
		{
			RecordEvent(TrackingActions.CustomMessage, context, messageName, xml);
		}

		/// <summary>
		/// Stores one record.
		/// </summary>
		/// <param name="action">Kind of record.</param>
		/// <param name="context">Context of the workflow the record is about.</param>
		/// <param name="messageName">Name of the message, state or method; may be null.</param>
		/// <param name="parametersXml">Parameters as well-formed XML; may be null.</param>
		protected abstract void RecordEvent(TrackingActions action, WorkflowContext context, string messageName, string parametersXml);
	}
}
