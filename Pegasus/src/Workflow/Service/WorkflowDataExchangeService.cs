using System;
using System.Collections.Generic;
using System.Reflection;

namespace Pegasus.Workflow.Service
{
	/// <summary>
	/// Base of services that raise outside events to workflows. Start hooks a forwarder on each
	/// public event of the subclass; an event raised with WorkflowEventArgs is sent through the
	/// message service to the workflow args.WorkflowId, whose states subscribe to the event in
	/// OnIntializeComplete on their context's copy of the service.
	/// </summary>
	public abstract class WorkflowDataExchangeService : WorkflowServiceBase
	{
		private List<KeyValuePair<EventInfo, Delegate>> m_forwarders = new List<KeyValuePair<EventInfo, Delegate>>();

		public override void Start(WorkflowService workflowService)
		{
			base.Start(workflowService);

			MethodInfo forwardMethod = typeof(EventForwarder).GetMethod("Forward");
			foreach (EventInfo eventInfo in GetType().GetEvents(BindingFlags.Public | BindingFlags.Instance))
			{
				// Events whose handlers do not take (object, an EventArgs) are not forwarded.
				Delegate forwarder = Delegate.CreateDelegate(eventInfo.EventHandlerType,
					new EventForwarder(this, eventInfo), forwardMethod, false);
				if (forwarder != null)
				{
					eventInfo.AddEventHandler(this, forwarder);
					m_forwarders.Add(new KeyValuePair<EventInfo, Delegate>(eventInfo, forwarder));
				}
			}
		}

		public override void Stop()
		{
			foreach (KeyValuePair<EventInfo, Delegate> forwarder in m_forwarders)
			{
				forwarder.Key.RemoveEventHandler(this, forwarder.Value);
			}
			m_forwarders.Clear();
			base.Stop();
		}

		/// <summary>
		/// Copies the service with no event subscribers, for one workflow context.
		/// </summary>
		internal WorkflowDataExchangeService CreateContextCopy()
		{
			WorkflowDataExchangeService copy = (WorkflowDataExchangeService) MemberwiseClone();
			for (Type type = GetType(); type != typeof(WorkflowDataExchangeService); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic |
					BindingFlags.Instance | BindingFlags.DeclaredOnly))
				{
					if (typeof(Delegate).IsAssignableFrom(field.FieldType))
					{
						field.SetValue(copy, null);
					}
				}
			}
			return copy;
		}

		private class EventForwarder
		{
			private WorkflowDataExchangeService m_service;
			private EventInfo m_eventInfo;

			public EventForwarder(WorkflowDataExchangeService service, EventInfo eventInfo)
			{
				m_service = service;
				m_eventInfo = eventInfo;
			}

			public void Forward(object sender, EventArgs args)
			{
				WorkflowEventArgs workflowArgs = args as WorkflowEventArgs;
				if (workflowArgs != null)
				{
					m_service.WorkflowService.GetService<WorkflowMessageService>().SendDataExchangeMessage(
						m_service.GetType(), m_eventInfo, sender, workflowArgs);
				}
			}
		}
	}
}
