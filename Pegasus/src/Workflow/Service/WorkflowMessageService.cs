using System;
using System.Reflection;
using System.Data;
using Pegasus.Threading;
using Pegasus.Diagnostics;


namespace Pegasus.Workflow.Service
{
	/// <summary>
	/// Base for message services: each Send method first tries the subclass's Process method and
	/// falls back to the matching Schedule method only when Process returns false.
	/// </summary>
	public abstract class WorkflowMessageService : IWorkflowService
	{
		/// <summary>
		/// Serializable so a subclass may carry the message across a thread, process or network
		/// boundary.
		/// </summary>
		[Serializable]
		public class DataExchangeMessage
		{
			public int WorkflowId;
			public Type DataExchangeServiceType;
			public EventInfo EventInfo;
			/// <summary>
			/// Null unless the original sender's type is serializable; see SendDataExchangeMessage.
			/// </summary>
			public object Sender;
			public WorkflowEventArgs Args;
		}

		[Serializable]
		public class WorkflowEventMessage
		{
			public int WorkflowId;
			/// <summary>
			/// Null or empty means the event targets the workflow object itself rather than a
			/// state.
			/// </summary>
			public string StateName;
			public string MethodName;
		}


		private WorkflowService m_workflowService;


		public WorkflowMessageService()
		{
		}
		public virtual WorkflowService WorkflowService { get { return m_workflowService; } }
		public virtual void Start(WorkflowService workflowService)
		{
			m_workflowService = workflowService;
		}
		public virtual void Stop()
		{
			m_workflowService = null;
		}
		/// <summary>
		/// Process returning false means the subclass could not handle it now, so the message is
		/// handed to ScheduleWorkflowStartMessage instead.
		/// </summary>
		public void SendWorkflowStartMessage(int workflowId)
		{
			if (! ProcessWorkflowStartMessage(workflowId))
			{
				ScheduleWorkflowStartMessage(workflowId);
			}
		}
		public void SendWorkflowRestartMessage(int workflowId, string startState)
		{
			if (! ProcessWorkflowRestartMessage(workflowId, startState))
			{
				ScheduleWorkflowRestartMessage(workflowId, startState);
			}
		}
		public void SendDataExchangeMessage(
				Type dataExchangeServiceType, EventInfo eventInfo,
				object sender, WorkflowEventArgs args)
		{
			ParamCode.AssertNotNull(dataExchangeServiceType, "dataExchangeServiceType");
			ParamCode.AssertNotNull(eventInfo, "eventInfo");
			ParamCode.AssertNotNull(args, "args");
			DataExchangeMessage message = new DataExchangeMessage();
			message.WorkflowId = args.WorkflowId;
			message.DataExchangeServiceType = dataExchangeServiceType;
			message.EventInfo = eventInfo;
			// A non-serializable sender is dropped to null so the message stays serializable;
			// handlers must tolerate a null sender.
			message.Sender = null;
			message.Args = args;
			if (sender != null && sender.GetType().IsSerializable)
			{
				message.Sender = sender;
			}
			if (! ProcessDataExchangeMessage(message))
			{
				ScheduleDataExchangeMessage(message);
			}
		}
		public void SendWorkflowEventMessage(
				WorkflowEventMessage message,
				object sender, WorkflowEventArgs args)
		{
			ParamCode.AssertNotNull(message, "message");
			ParamCode.AssertNotNull(args, "args");
			if (! ProcessWorkflowEventMessage(message, sender, args))
			{
				ScheduleWorkflowEventMessage(message, sender, args);
			}
		}

		/// <summary>
		/// Register a workflow event message to be delivered at a specified
		/// point in time.  Returns an ID that identifies the registered event,
		/// or -1 if the time has already passed and the message was sent at once.
		/// </summary>
		public int RegisterWorkflowEventMessage(
				DateTime time, WorkflowEventMessage message,
				object sender, WorkflowEventArgs args)
		{
			ParamCode.AssertNotNull(message, "message");
			// Check for immediate release
			if (time <= DateTime.Now)
			{
				// Past or current times are delivered at once and return -1, so callers must not
				// pass -1 to ReleaseWorkflowEventMessage.
				SendWorkflowEventMessage(message, sender, args);
				return -1;
			}
			return ProcessRegisterWorkflowEventMessage(time, message, sender, args);
		}
		public void ReleaseWorkflowEventMessage(int messageId)
		{
			// Ids below zero are rejected, which includes the -1 returned for immediate release.
			ParamCode.AssertRange(messageId, 0, Int32.MaxValue, "messageId");
			ProcessReleaseWorkflowEventMessage(messageId);
		}
		/// <summary>
		/// Builds a WorkflowEventMessage object from the "target" object and "method" info
		/// properties of the passed in workflow event delegate.
		/// </summary>
		/// <remarks>
		/// Use this method to build a WorkflowEventMessage that can be invoked later.
		///
		/// For gracefully supporting .net services that may have problems with
		/// serializing delegates, you can call this method and pass in your delegate
		/// to build WorkflowEventMessage object that is guaranteed to be serializable
		/// if the delegate's target object is serializable.  Then, when you worry that
		/// your service may serialize the WorkflowEventMessage object, pass it in instead
		/// of your delegate handler, letting this class implementation determine how to
		/// synchronize messages.
		/// </remarks>
		public WorkflowEventMessage BuildWorkflowEventMessage(
				EventHandler<WorkflowEventArgs> workflowEventHandler)
		{
			ParamCode.AssertNotNull(workflowEventHandler, "workflowEventHandler");
			WorkflowEventMessage message = new WorkflowEventMessage();
			// Throws if the delegate is static, because Target is then null.
			Type objectType = workflowEventHandler.Target.GetType();
			// IsSubclassOf is false for the exact Workflow or WorkflowState type, so only derived
			// types are accepted.
			if (objectType.IsSubclassOf(typeof(Workflow)))
			{
				Workflow workflow = (Workflow)workflowEventHandler.Target;
				message.WorkflowId = workflow.WorkflowId;
				// Null state name routes delivery to the workflow object in
				// DispatchWorkflowEventMessage.
				message.StateName = null;
				message.MethodName = workflowEventHandler.Method.Name;
			}
			else if (objectType.IsSubclassOf(typeof(WorkflowState)))
			{
				WorkflowState state = (WorkflowState)workflowEventHandler.Target;
				message.WorkflowId = state.Workflow.WorkflowId;
				message.StateName = state.Name;
				message.MethodName = workflowEventHandler.Method.Name;
			}
			else
			{
				throw new WorkflowException("Can not register a non-workflow event handler.  The handler must be on an valid instance of a workflow object or workflow state object.");
			}
			return message;
		}


		// Implementation Methods

		protected abstract bool ProcessWorkflowStartMessage(int workflowId);
		protected abstract bool ProcessWorkflowRestartMessage(int workflowId, string startState);
		protected abstract bool ProcessDataExchangeMessage(DataExchangeMessage message);
		protected abstract bool ProcessWorkflowEventMessage(
			WorkflowEventMessage message, object sender, WorkflowEventArgs args);
		protected abstract int ProcessRegisterWorkflowEventMessage(
			DateTime time, WorkflowEventMessage message, object sender, WorkflowEventArgs args);
		protected abstract void ProcessReleaseWorkflowEventMessage(int messageId);


		// Subclasses should implement the following schedule methods to dispatch
		// messages to their appropriate destinations (across a thread, network, etc)

		protected virtual void ScheduleWorkflowStartMessage(int workflowId)
		{
		}
		protected virtual void ScheduleWorkflowRestartMessage(int workflowId, string startState)
		{
		}
		protected virtual void ScheduleDataExchangeMessage(DataExchangeMessage message)
		{
		}
		protected virtual void ScheduleWorkflowEventMessage(
			WorkflowEventMessage message, object sender, WorkflowEventArgs args)
		{
		}


		// Subclasses should call the following methods from their proper context,
		// to dispatch these messages

		protected void DispatchWorkflowStartMessage(int workflowId)
		{
			ParamCode.AssertRange(workflowId, 1, Int32.MaxValue, "workflowId");
			using (WorkflowContext context = m_workflowService.GetWorkflow(workflowId, false))
			{
				Workflow workflow = context.Workflow;
				// Running is pushed for the whole dispatch and popped in finally, so status is
				// restored even when the handler throws.
				workflow.PushStatus(WorkflowStatus.Running);
				try
				{
					workflow.SetState(workflow.InitialState);
				}
				catch (Exception e)
				{
					// Exceptions are routed to the workflow's handler instead of escaping to the
					// dispatching thread.
					context.Workflow.FireUnhandledException(e);
				}
				finally
				{
					workflow.PopStatus();
				}
			}
		}
		protected void DispatchWorkflowRestartMessage(int workflowId, string startState)
		{
			ParamCode.AssertRange(workflowId, 1, Int32.MaxValue, "workflowId");
			ParamCode.AssertNotEmpty(startState, "startState");
			using (WorkflowContext context = m_workflowService.GetWorkflow(workflowId, false))
			{
				Workflow workflow = context.Workflow;
				workflow.PushStatus(WorkflowStatus.Running);
				try
				{
					// Recorded before SetState, so the tracked CurrentState is the state before
					// the restart.
					context.GetService<WorkflowTrackingService>().RecordRestartedMessage(context, startState);
					workflow.SetState(startState);
					workflow.FireRestarted();
				}
				catch (Exception e)
				{
					context.Workflow.FireUnhandledException(e);
				}
				finally
				{
					workflow.PopStatus();
				}
			}
		}
		protected void DispatchDataExchangeMessage(DataExchangeMessage message)
		{
			ParamCode.AssertNotNull(message, "message");
			using (WorkflowContext context = m_workflowService.GetWorkflow(message.WorkflowId, false))
			{
				Workflow workflow = context.Workflow;
				workflow.PushStatus(WorkflowStatus.Running);
				try
				{
					// Find the service table entry referenced by the service
					Type serviceType = message.DataExchangeServiceType;
					WorkflowDataExchangeService serviceObject = (WorkflowDataExchangeService)context.GetService(serviceType);
					if (serviceObject != null)
					{
						// Locate the delegate object in field with the event name
						FieldInfo fieldInfo = serviceType.GetField(message.EventInfo.Name,
							BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
						// Throws if no field matches the event name, for example with custom
						// add/remove accessors; the catch below reports it.
						Delegate eventDelegate = (Delegate)fieldInfo.GetValue(serviceObject);
						// A null delegate means no subscribers, so nothing is recorded or invoked.
						if (eventDelegate != null)
						{
							context.GetService<WorkflowTrackingService>().RecordDataExchangeMessage(context, message);
							if (message.Args.DeliverToCurrentStateOnly)
							{
								string currentStateName = context.Workflow.CurrentState;
								Delegate[] delegateArray = eventDelegate.GetInvocationList();
								for (int i = 0; i < delegateArray.Length; i++)
								{
									// Workflow-level handlers always receive the event; state
									// handlers only when their state is current.
									if (delegateArray[i].Target is Workflow ||
											(delegateArray[i].Target is WorkflowState &&
											((WorkflowState)delegateArray[i].Target).Name == currentStateName))
									{
										delegateArray[i].DynamicInvoke(message.Sender, message.Args);
									}
								}
							}
							else
							{
								eventDelegate.DynamicInvoke(message.Sender, message.Args);
							}
						}
					}
				}
				catch (Exception e)
				{
					context.Workflow.FireUnhandledException(e);
				}
				finally
				{
					workflow.PopStatus();
				}
			}
		}
		protected void DispatchWorkflowEventMessage(
				WorkflowEventMessage message, object sender, WorkflowEventArgs args)
		{
			ParamCode.AssertNotNull(message, "message");
			ParamCode.AssertNotNull(args, "args");
			// Default sender to this service, if none given
			if (sender == null)
			{
				// Substituted before the context is opened, so handlers never see a null sender.
				sender = this;
			}
			using (WorkflowContext context = m_workflowService.GetWorkflow(message.WorkflowId, false))
			{
				Workflow workflow = context.Workflow;
				workflow.PushStatus(WorkflowStatus.Running);
				try
				{
					context.GetService<WorkflowTrackingService>().RecordWorkflowEventMessage(context, message);
					if (string.IsNullOrEmpty(message.StateName))
					{
						// Dispatch the event to the workflow object
						CallWorkflowEventMethod(context.Workflow, message.MethodName, sender, args);
					}
					else
					{
						// Dispatch the event to the workflow state
						WorkflowState state = context.Workflow.States[message.StateName];
						// DeliverToCurrentStateOnly flag means the event should only be delivered if the state is still active
						if ((! args.DeliverToCurrentStateOnly) ||
								(args.DeliverToCurrentStateOnly &&
								state.Name == context.Workflow.CurrentState))
						{
							CallWorkflowEventMethod(state, message.MethodName, sender, args);
						}
					}
				}
				catch (Exception e)
				{
					context.Workflow.FireUnhandledException(e);
				}
				finally
				{
					workflow.PopStatus();
				}
			}
		}
		private void CallWorkflowEventMethod(object objectToCall, string methodName,
				object sender, WorkflowEventArgs args)
		{
			ParamCode.AssertNotNull(objectToCall, "objectToCall");
			ParamCode.AssertNotEmpty(methodName, "methodName");
			ParamCode.AssertNotNull(args, "args");
			// Find the method to call, searching the base types as well
			Type objectType = objectToCall.GetType();
			MethodInfo methodToCall = objectType.GetMethod(methodName,
				BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			// Walks base types so private methods declared on a base class are found, since
			// GetMethod with NonPublic does not return private members of base types.
			while (methodToCall == null && objectType != typeof(System.Object))
			{
				objectType = objectType.BaseType;
				methodToCall = objectType.GetMethod(methodName,
					BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			}
			// Raise the event through the method
			if (methodToCall != null)
			{
				methodToCall.Invoke(objectToCall, new object[] { sender, args });
			}
			else
			{
				throw new WorkflowException("Unable to find method {0} on type {1} to deliver workflow event",
					methodName, objectToCall.GetType());
			}
		}
	}
}
