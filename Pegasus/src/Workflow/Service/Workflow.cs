using System;
using System.Collections.Generic;

using Pegasus.Diagnostics;
using log4net;


namespace Pegasus.Workflow.Service
{
	/// <summary>
	/// Base workflow class, all workflow types must inherit from this class.
	/// </summary>
	public abstract class Workflow
	{
		#region Constants

		// context key name used to save the current state for the workflow
		private const string ContextCurrentState = "WorkflowContext.CurrentWorkflowState";

		// context key name used to store child workflow ids
		private const string ContextChildWorkflowIds = "WorkflowContext.ChildWorkflowIds";

		// context key name used to store complete handler call backs
		private const string ContextCompletedEventHandlers = "WorkflowContext.CompletedEventHandlers";

		// context key name used to store workflow has completed flag
		private const string ContextCompleted = "WorkflowContext.WorkflowCompleted";

		// context key for saving the exit code for the workflow
		private const string ContextExitCode = "WorkflowContext.ExitCode";

		#endregion Constants

		#region Events

		/// <summary>
		/// Occurs after each child workflow and state has been initialized.
		/// </summary>
		/// <remarks>
		/// This event is fired when the service objects calls initialize on the workflow.
		/// </remarks>
		public event EventHandler<WorkflowEventArgs> IntializeComplete;

		/// <summary>
		/// Occurs when a workflow has been restarted.
		/// </summary>
		public event EventHandler<WorkflowEventArgs> Restarted;

		/// <summary>
		/// Occurs when the workflow status has been changed.
		/// </summary>
		public event EventHandler<WorkflowStatusEventArgs> StatusChanged;

		/// <summary>
		/// Occurs when the workflow enters in the states.
		/// </summary>
		public event EventHandler<WorkflowStateEventArgs> StateEnter;

		/// <summary>
		/// Occurs when the workflow exits in the states.
		/// </summary>
		public event EventHandler<WorkflowStateEventArgs> StateExit;

		/// <summary>
		/// Occurs before the save method saves the workflow instance to the persistant data store.
		/// </summary>
		public event EventHandler<WorkflowEventArgs> BeforeSave;

		/// <summary>
		/// Occurs when the worflow has complated exection.
		/// </summary>
		public event EventHandler<WorkflowEventArgs> Completed;

		/// <summary>
		/// Called when the execution engine catches an unhandle exception.
		/// </summary>
		public event EventHandler<WorkflowExceptionEventArgs> UnhandledException;

		#endregion Events

		#region Constructors

		// workflow info
		private string m_name;
		private string m_displayName;
		private string m_description;

		// context info
		private WorkflowContext	m_context;

		// state info
		private string m_initialState;
		private string m_currentState;

		// exit information
		private bool m_hasCompleted;
		private int m_exitCode;

		/// <summary>
		/// Default constructor. Assigns the workflow its unique name within the set of registered
		/// workflows. The framework only guarantees uniqueness of the workflow name within the set of workflows
		/// that have been registered and not uniqueness of the workflow name within the set of all workflows
		/// in an application.
		/// </summary>
		/// <param name="workflowName">Name that can be passed to the StartWorkflow method to start the
		/// execution of the acutal workflow.</param>
		public Workflow( string workflowName )
			: this( workflowName, null, null )
		{}

		/// <summary>
		/// This constructor assigns the workflow its unique name within the set of registered
		/// workflows and adds the specifed friendly name and descriptions of the workflow. The
		/// framework only guarantees uniqueness of the workflow name within the set of worklfows
		/// that have be registered and not uniqueness of the workflow name within the set of all workflows
		/// in an application. 
		/// </summary>
		/// <param name="workflowName">Name that can be passed to the StartWorkflow method to start the
		/// execution of the acutal workflow.</param>
		/// <param name="displayName">User friendly name of the workflow.</param>
		/// <param name="description">Description of the workflows business logic.</param>
		public Workflow( string workflowName, string displayName, string description )
		{
			ParamCode.AssertNotEmpty(workflowName, "workflowName");
			
			m_name = workflowName;
			m_displayName = displayName;
			m_description = description;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the unique process wide workflow number assigned to the instance.
		/// </summary>
		public int WorkflowId
		{
			get { return m_workflowId; }
		}
		// process wide workflow number
		private int	m_workflowId = -1;

		/// <summary>
		/// Gets the workflow name for this instance of the workflow.
		/// </summary>
		public string Name
		{
			get { return m_name; }
		}

		/// <summary>
		/// Gets the display name for the workflow instance.
		/// </summary>
		public string DisplayName
		{
			get { return m_displayName; }
		}

		/// <summary>
		/// Gets the description of the workflow instance.
		/// </summary>
		public string Description
		{
			get { return m_description; }
		}

		/// <summary>
		/// Get the context used for the this workflow instance.
		/// </summary>
		public WorkflowContext	Context
		{
			get { return m_context; }
		}

		/// <summary>
		/// Gets the initial workflow state for the workflow instance.
		/// </summary>
		public string InitialState
		{
			get { return m_initialState; }
		}

		/// <summary>
		/// Gets the curent workflow state.
		/// </summary>
		public string CurrentState
		{
			get { return m_currentState; }
		}

		/// <summary>
		/// Gets the table of states registered with the worklow instance.
		/// </summary>
		public Dictionary<string, WorkflowState> States
		{
			get { return m_stateTable; }
		}
		private Dictionary<string, WorkflowState> m_stateTable = new Dictionary<string, WorkflowState>();

		/// <summary>
		/// Determines if the workflow completed.
		/// </summary>
		/// <returns><b>true</b> if the workflow completed the <b>false</b> if the workflow is
		/// still active.</returns>
		public bool HasCompleted
		{
			get { return m_hasCompleted; }
		}

		/// <summary>
		/// Gets or sets the exit code for the workflow.
		/// </summary>
		public int ExitCode
		{
			get { return m_exitCode; }
			set
			{
				ThrowIfReadOnly();
				m_exitCode = value;
			}
		}

		/// <summary>
		/// Gets the id for child workflows.
		/// </summary>
		public List<int> ChildWorkflowsIds
		{
			get
			{
				// add all registered child workflows
				List<int> childWorkflows = new List<int>();
				// A copy of the stored list is returned, so adding to or clearing the result
				// leaves the ids kept in the context untouched; with no child started yet the
				// result is an empty list, never null.
				if (m_context.ContainsKey(ContextChildWorkflowIds))
				{
					childWorkflows.AddRange(
						(List<int>) m_context[ContextChildWorkflowIds]
						);
				}
				return childWorkflows;
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Registers the states of the workflow. Inheriting classes register their states here
		/// and set the initial state.
		/// </summary>
		public abstract void RegisterStates();

		/// <summary>
		/// Called prior to the Intialize method which is immediately before the workflow begins execution.
		/// </summary>
		/// <remarks>
		/// Inheriting class must overload this method to set an initial state of the workflow.
		/// </remarks>
		public virtual void SetStartupArgs( object[] args )
		{
			ParamCode.AssertNotNull(args, "args");
		}

		/// <summary>
		/// Gets the specified service by calling GetService( typeof( T ) ).
		/// </summary>
		/// <typeparam name="T">Service type to retrived.</typeparam>
		/// <returns>See GetService.</returns>
		public T GetService<T>()
		{
			return (T) GetService(typeof(T));
		}

		/// <summary>
		/// Gets a service that performs a required service in order for the current workflow instance.
		/// </summary>
		/// <param name="serviceType">Service to get.</param>
		/// <returns>Service requested or null.</returns>
		public object GetService( Type serviceType )
		{
			ParamCode.AssertNotNull(serviceType, "serviceType");

			return m_context.GetService(serviceType);
		}

		/// <summary>
		/// Transitions the workflow to the given state by changing the current state property and calling
		/// the OnStateExit method for the original state followed by the OnStateEnter method for the new state.
		/// </summary>
		/// <param name="stateName">Name of the state to transition to.</param>
		public void SetState( string stateName )
		{
			ParamCode.AssertNotEmpty(stateName, "stateName");
			ThrowIfReadOnly();

			try
			{
				// Pushing Running here and popping in the finally means any status set during the
				// exit and enter callbacks is undone when the transition returns, even if a
				// callback throws, so the caller always sees the status it had before SetState.
				PushStatus(WorkflowStatus.Running); // set the status and remember the previous

				// validate state name
				if (!m_stateTable.ContainsKey(stateName))
				{
					throw new ArgumentException("Invalid state name, no such state registed.");
				}
				
				// fire state exit for previous state
				if (!string.IsNullOrEmpty(m_currentState))
				{
					// The exit callbacks run while the current state still names the old state, so
					// handlers that read CurrentState during exit see the state being left, not
					// the target.
					CallExitState(m_currentState, stateName);
				}
				
				// change CurrentState
				string originalState = m_currentState;
				// The new state is assigned before the enter callbacks run, so enter handlers
				// already see it as CurrentState; if an exit callback throws, this line is never
				// reached and the workflow stays in the old state.
				m_currentState = stateName;
				
				// fire state enter for the new state
				if (!string.IsNullOrEmpty(m_currentState))
				{
					// Exit and enter each call Save, so one transition from an existing state
					// persists twice: once after exit with the old state and once after enter with
					// the new one.
					CallEnterState(m_currentState, originalState);
				}
			}
			finally
			{
				PopStatus();// restor the status
			}
		}

		/// <summary>
		/// Saves the workflow and all state for the workflow to the persisted store.
		/// </summary>
		public void Save()
		{
			m_context.Save(false);
		}

		/// <summary>
		/// Saves the workflow and all state for the workflow to the persisted store.
		/// </summary>
		/// <param name="unlock">Set to true to release the workflow when the save has completed.</param>
		public void Save( bool unlock )
		{
			m_context.Save(unlock);
		}

		/// <summary>
		/// Registers a timer that will deliver a message to the inheritting class at the sepecified time.
		/// </summary>
		/// <param name="time">Absolute time that the timer should fire.</param>
		/// <param name="timerHandler">Hooked up as the call back handler for the timer.</param>
		/// <returns>Id of the timer registered. This is used to release the timer.</returns>
		public int RegisterTimer( DateTime time, EventHandler<WorkflowEventArgs> timerHandler )
		{
			ParamCode.AssertNotNull(timerHandler, "timerHandler");

			return RegisterTimer(
				time,
				timerHandler,
				null,
				null
				);
		}

		/// <summary>
		/// Registers a timer that will deliver a message to the inheritting class at the sepecified time.
		/// </summary>
		/// <param name="time">Absolute time that the timer should fire.</param>
		/// <param name="deliverToCurrentStateOnly">If <b>true</b> only delivery of the timer if the workflow is in the state
		/// when the timer is registered.</param>
		/// <param name="timerHandler">Hooked up as the call back handler for the timer.</param>
		/// <returns>Id of the timer registered. This is used to release the timer.</returns>
		public int RegisterTimer( DateTime time, bool deliverToCurrentStateOnly, EventHandler<WorkflowEventArgs> timerHandler )
		{
			ParamCode.AssertNotNull(timerHandler, "timerHandler");

			// The deliverToCurrentStateOnly flag travels inside the event args, which is why this
			// overload builds args itself instead of passing null.
			return RegisterTimer(
				time,
				timerHandler,
				null,
				new WorkflowEventArgs(m_workflowId, deliverToCurrentStateOnly)
				);
		}

		/// <summary>
		/// Registers a timer that will deliver a message to the inheritting class at the sepecified time.
		/// </summary>
		/// <param name="time">Absolute time that the timer should fire.</param>
		/// <param name="sender">Originator of the timer event.</param>
		/// <param name="args">Data to be sent to the timerHandler call back.</param>
		/// <param name="timerHandler">Hooked up as the call back handler for the timer.</param>
		/// <returns>Id of the timer registered. This is used to release the timer.</returns>
		public int RegisterTimer( DateTime time, EventHandler<WorkflowEventArgs> timerHandler, object sender, WorkflowEventArgs args )
		{
			ParamCode.AssertNotNull(timerHandler, "timerHandler");

			WorkflowMessageService msgService = GetService<WorkflowMessageService>();
			
			WorkflowMessageService.WorkflowEventMessage msg = 
				msgService.BuildWorkflowEventMessage(timerHandler);

			if (args == null)
			{
				// When the caller supplies no args, the message is delivered with args built from
				// the message's own workflow id rather than from m_workflowId.
				args = new WorkflowEventArgs(msg.WorkflowId);
			}

			return msgService.RegisterWorkflowEventMessage(time, msg, sender, args);
		}

		/// <summary>
		/// Frees the specified engine timer.
		/// </summary>
		/// <param name="timerId">Identified of a timer that has been registered but not expired.</param>
		public void ReleaseTimer( int timerId )
		{
			// The id must be zero or greater; a negative id fails the range check before the
			// message service is called.
			ParamCode.AssertRange(timerId, 0, int.MaxValue, "timerId");

			GetService<WorkflowMessageService>().ReleaseWorkflowEventMessage(timerId);
		}

		/// <summary>
		/// Records a custom message in the tracking data store.
		/// </summary>
		/// <param name="messageName">Name of the message to record.</param>
		/// <param name="args">Arguements to be recorded.</param>
		public void RecordTrackingMessage( string messageName, params object[] args )
		{
			ParamCode.AssertNotEmpty(messageName, "messageName");
			ParamCode.AssertNotNull(args, "args");

			GetService<WorkflowTrackingService>().RecordCustomMessage(
				m_context,
				messageName,
				args
				);
		}


		/// <summary>
		/// Records a xml fragment as an message in the tracking data store.
		/// </summary>
		/// <param name="messageName">Name of the message to record.</param>
		/// <param name="xml">Xml to be recorded.</param>
		public void RecordTrackingMessageXml( string messageName, string xml )
		{
			ParamCode.AssertNotEmpty(messageName, "messageName");
			ParamCode.AssertNotEmpty(xml, "xml");

			GetService<WorkflowTrackingService>().RecordCustomMessageXml(
				m_context,
				messageName,
				xml
				);
		}

		/// <summary>
		/// Restarts a completed workflow from its initial state.
		/// </summary>
		/// <param name="startState">Starting state, the default value is state name.</param>
		/// <remarks>
		/// All initialization for the restarted workflow will be done. The workflow
		/// will only be restared if it has completed prior to calling this method.
		/// </remarks>
		public void RestartWorkflow( string startState )
		{
			if (!m_hasCompleted)
			{
				throw new WorkflowException("Workflow {0} has not completed and can not be restarted", m_workflowId);
			}

			// mark the workflow active again
			m_exitCode = 0;
			// The exit code and completed flag are reset in memory and saved before the restart
			// message is sent, so the service reloads this workflow as active; ThrowIfReadOnly is
			// not called here.
			m_hasCompleted = false;

			// save to the persistant storage
			Save();

			// send restart message to the worklfow service
			GetService<WorkflowMessageService>().SendWorkflowRestartMessage(m_workflowId, startState);
		}


		/// <summary>
		/// Starts a child workflow and associates to this workflow instance. This child workflow's lifecycle
		/// is bound to the parent workflow.
		/// </summary>
		/// <param name="workflowType">Child workflow to start.</param>
		/// <param name="args">Startup args for the child workflow.</param>
		/// <returns>The process wide workflow id for the child workflow.</returns>
		/// <remarks>This method can only be called form the orchestraction container states and 
		/// orchestrates. It can not be called from the constructor or the initialize method will throw an ObjectReadOnlyException.
		/// </remarks>
		public int StartChildWorkflow( Type workflowType, params object[] args )
		{
			ParamCode.AssertNotNull(workflowType, "workflowType");
			ParamCode.AssertNotNull(args, "args");
			ThrowIfReadOnly();

			return StartChildWorkflowEx(workflowType, null, args);
		}

		/// <summary>
		/// Starts a child workflow and associates to this workflow instance. This child workflow's lifecycle
		/// is bound to the parent workflow.
		/// </summary>
		/// <param name="workflowType">Child workflow to start.</param>
		/// <param name="completedHandler">Event handler hooked up to the Completed callback for the child workflow.</param>
		/// <param name="args">Startup args for the child workflow.</param>
		/// <returns>The process wide workflow id for the child workflow.</returns>
		/// <remarks>This method can only be called form the orchestraction container states and 
		/// orchestrates. It can not be called from the constructor or the initialize method will throw an ObjectReadOnlyException.
		/// </remarks>
		public int StartChildWorkflowEx( Type workflowType, EventHandler<WorkflowEventArgs> completedHandler, params object[] args )
		{
			ParamCode.AssertNotNull(workflowType, "workflowType");
			ParamCode.AssertNotNull(args, "args");
			ThrowIfReadOnly();

			int workflowId = m_context.WorkflowService.StartWorkflowEx(
				workflowType, 
				completedHandler, 
				args
				);

			// associated child workflows
			if (!m_context.ContainsKey(ContextChildWorkflowIds))
			{
				m_context.Add(ContextChildWorkflowIds, new List<int>());
			}
			List<int> childWorkflowIdList = (List<int>) m_context[ContextChildWorkflowIds];
			// The list lives in the context, so the child id is persisted with the parent on the
			// next save; the child is started before it is recorded, so if StartWorkflowEx throws
			// nothing is added.
			childWorkflowIdList.Add(workflowId);
			return workflowId;
		}

		/// <summary>
		/// Completes the workflow execution.
		/// </summary>
		public void WorkflowComplete()
		{
			ThrowIfReadOnly();
			// The exit code already held, whether set through ExitCode or restored from the
			// context, is passed on unchanged; a workflow that never set one completes with 0.
			WorkflowComplete( m_exitCode );
		}

		/// <summary>
		/// Completes the execution of the workflow.
		/// </summary>
		/// <param name="exitCode">Value to set as the exit code.</param>
		public void WorkflowComplete( int exitCode )
		{
			ThrowIfReadOnly();

			m_exitCode = exitCode;
			m_hasCompleted = true;
			// The current state is cleared before handlers are fired, so a completed workflow
			// reports no current state and a later Initialize accepts the empty state without a
			// state-table check.
			m_currentState = string.Empty;
			// Saved before the handlers are sent, so a parent's handler reads the child completed.
			Save();

			// fire all completed event handlers
			if (m_context.ContainsKey(ContextCompletedEventHandlers))
			{
				WorkflowMessageService msgService = m_context.GetService<WorkflowMessageService>();
		
				List<WorkflowMessageService.WorkflowEventMessage> completedHandlers = (List<WorkflowMessageService.WorkflowEventMessage>)
					m_context[ContextCompletedEventHandlers];

				// Each registered completion handler is sent as a message through the message
				// service in registration order; FireCompleted then records the completion and
				// raises the local Completed event after all messages are sent.
				foreach (WorkflowMessageService.WorkflowEventMessage workflowMsg in completedHandlers)
				{
					msgService.SendWorkflowEventMessage(
						workflowMsg,
						null,
						new WorkflowEventArgs(m_workflowId)
						);
				}
			}
			FireCompleted();
		}

		/// <summary>
		/// This methods fires the UnhandledException event. Handle this method in the inheritor to fire
		/// an explicit unhandled exception.
		/// </summary>
		/// <param name="e">The exception to fire.</param>
		public void FireUnhandledException( Exception e )
		{
			ParamCode.AssertNotNull(e, "e");

			// The exception is recorded in tracking before the event is raised, so it is recorded
			// even when no UnhandledException handler is attached.
			m_context.GetService<WorkflowTrackingService>().RecordException(m_context, e);
			OnUnhandledException(e);
		}

		#endregion Public methods

		#region Internal methods and properties

		/// <summary>
		/// Initializes a workflow object from saved state.
		/// </summary>
		/// <param name="context">Context object being used to load the workflow objects state.</param>
		/// <param name="workflowId">Unique process wide workflow id assigned to the instance.</param>
		internal void Initialize( WorkflowContext context, int workflowId )
		{
			ParamCode.AssertNotNull(context, "context");
			ParamCode.AssertRange(workflowId, 0, int.MaxValue, "workflowId");

			// Store away state information for the workflow
			m_context = context;
			m_workflowId = workflowId;
			// The state table is cleared so Initialize can run again on the same instance without
			// RegisterState rejecting the earlier registrations as duplicates.
			m_stateTable.Clear();

			// register states
			RegisterStates();
			
			// validate state dependancies.
			if (string.IsNullOrEmpty(m_initialState))
			{
				// RegisterStates must call SetInitialState; otherwise the workflow cannot be
				// initialized at all.
				throw new WorkflowException(
					"Initialize of workflow {0} failed, no initial state was specified",
					GetType()
					);
			}
		
			// Restore the workflow state from the context
			if (!context.TryGetValue<bool>(ContextCompleted, out m_hasCompleted))
			{
				string strValue = string.Empty;
				if (!context.TryGetValue<string>(ContextCompleted, out strValue))
				{
					m_hasCompleted = false;
				}
				else if (!bool.TryParse(strValue, out m_hasCompleted))
				{
					m_hasCompleted = false;
				}
			}
		
			if (!context.TryGetValue<int>(ContextExitCode, out m_exitCode))
			{
				m_exitCode = 0; // default is zero
			}

			if (!context.TryGetValue<string>(ContextCurrentState, out m_currentState))
			{
				m_currentState = null;
			}

			//
			// Verify the restored state
			//

			if (!string.IsNullOrEmpty( m_currentState ) && !m_stateTable.ContainsKey(m_currentState))
			{
				throw new WorkflowException(
					"Initialize of workflow {0} failed, invalid current state {1} was found.",
					GetType(),
					m_currentState
					);
			}

			// save the current state so we do not have to call this method twice
			if (!context.IsReadOnly)
			{
				context[ContextCurrentState] = m_currentState;
				context[ContextCompleted] = m_hasCompleted;
				context[ContextExitCode] = m_exitCode;
			}
		}

		/// <summary>
		/// Registers a handler that will be called when the workfow completes and calls
		/// the WorkflowComplete method within a heritat of this class. 
		/// </summary>
		/// <param name="completedHandler">Event handler to be called back when the workflow completes.</param>
		/// <remarks>The event handler will be called back on the hosting containers thread.</remarks>
		public void RegisterCompleteHandler( EventHandler<WorkflowEventArgs> completedHandler )
		{
			ParamCode.AssertNotNull(completedHandler, "completedHandler");
			WorkflowMessageService msgService = GetService<WorkflowMessageService>();

			// build the workflow message
			WorkflowMessageService.WorkflowEventMessage msg = msgService.BuildWorkflowEventMessage(
				completedHandler
				);

			// add to the context to be fire later
			if (!m_context.ContainsKey(ContextCompletedEventHandlers))
			{
				// Handlers are stored as messages in the context rather than as delegates on this
				// object, so they are saved with the workflow and can still be fired after it is
				// reloaded.
				m_context.Add(ContextCompletedEventHandlers, new List<WorkflowMessageService.WorkflowEventMessage>());
			}

			// attached to the completed event
			List<WorkflowMessageService.WorkflowEventMessage> completedHandlers = (List<WorkflowMessageService.WorkflowEventMessage>)
				m_context[ContextCompletedEventHandlers];
			completedHandlers.Add(msg);
		}

		// status
		private WorkflowStatus			m_currentStatus;
		private Stack<WorkflowStatus>	m_statusStack = new Stack<WorkflowStatus>();
		
		/// <summary>
		/// Changes the current status and remembers the previous status. Supports nested status changes.
		/// </summary>
		/// <param name="status"></param>
		internal void PushStatus( WorkflowStatus status )
		{
			// Every push must be matched by a PopStatus; PopStatus on an empty stack throws, and
			// an unmatched push leaves later pops restoring the wrong status.
			lock (m_statusStack)
			{
				WorkflowStatus oldStatus = m_currentStatus;

				m_statusStack.Push(m_currentStatus);
				m_currentStatus = status;

				FireStatusChanged(oldStatus, m_currentStatus);
			}
		}

		/// <summary>
		/// Restores the last status from the status stack.
		/// </summary>
		internal void PopStatus()
		{
			lock (m_statusStack)
			{
				WorkflowStatus oldStatus = m_currentStatus;
				m_currentStatus = m_statusStack.Pop();

				FireStatusChanged(oldStatus, m_currentStatus);
			}
		}
	
		/// <summary>
		/// Gets the default workflow status when none is set.
		/// </summary>
		/// <returns></returns>
		internal WorkflowStatus GetDefaultStatus()
		{
			lock (m_statusStack)
			{
				WorkflowStatus[] oldStatusArray = m_statusStack.ToArray();
				int oldStatusCount = oldStatusArray.Length;
				
				if (oldStatusCount > 0)
				{
					// ToArray lists a stack from top to bottom, so the last element is the status
					// saved by the outermost push: with pushes of A then B over an initial X, the
					// array is [A, X] and X is returned.
					return oldStatusArray[oldStatusCount - 1];
				} // else
				
				return m_currentStatus;
			}
		}

		/// <summary>
		/// Sets the workflow statues after registering a timer.
		/// </summary>
		/// <param name="newStatus"></param>
		internal void SetDefaultStatus( WorkflowStatus newStatus )
		{
			lock (m_statusStack)
			{
				WorkflowStatus[] oldStatusArray = m_statusStack.ToArray();
				int oldStatusCount = oldStatusArray.Length;
				
				if (oldStatusCount > 0)
				{
					// because we want the original(default) status to be
					// running after a flush and cleanup we adjust this
					// stored with in the status stack
					int defaultIndex = oldStatusCount - 1;
					// Only the bottom entry is replaced, so the change takes effect when the
					// outermost PopStatus runs, not at once; no StatusChanged fires on this path.
					oldStatusArray[defaultIndex] = newStatus;
					
					// NOTE: the current stack is poped and repushed in reverse order
					// this is done because of the way the Push method works, it also reflects
					// the invert order that the thread went into the methods to get here.
					m_statusStack.Clear();
					// The array runs top to bottom, so pushing from the last index back to 0
					// rebuilds the stack in its original order: [B, A, X] is pushed as X, A, B.
					for (int i = defaultIndex; i > -1; i--)
					{
						m_statusStack.Push(oldStatusArray[i]);
					}
				}
				else
				{
					// not currently running within a state container set the current status and close up shop
					WorkflowStatus oldStatus = m_currentStatus;
					m_currentStatus = newStatus;

					// StatusChanged fires here only when the status actually changes.
					if (m_currentStatus != oldStatus)
					{
						FireStatusChanged(oldStatus, m_currentStatus);
					}
				}
			}
		}

		/// <summary>
		/// Fires the initialization complete event for the workflow instance.
		/// </summary>
		/// <remarks>This method is used internally and should never be called outside of the service process.</remarks>
		internal void FireInitializeComplete()
		{
			OnIntializeComplete();
		}

		/// <summary>
		/// Fires the OnRestart callback for the class inheriting the class.
		/// </summary>
		internal void FireRestarted()
		{
			OnRestarted();
		}

		/// <summary>
		/// Fires the OnStatusChanged event handler for the workflow instance.
		/// </summary>
		/// <param name="oldStatus">The previous value for the active status.</param>
		/// <param name="newStatus">The newly assigned value for the active status.</param>
		/// <remarks>This method is used internally and should never be called outside of the service process.</remarks>
		internal void FireStatusChanged( WorkflowStatus oldStatus, WorkflowStatus newStatus )
		{
			OnStatusChanged(oldStatus, newStatus);
		}

		/// <summary>
		/// Fires the OnStateEnter event for the given state.
		/// </summary>
		/// <param name="previousState">State that the workflow is transitioning from.</param>
		/// <remarks>This method is used internally and never should be called outside of the service process or framework.</remarks>
		internal void FireStateEnter( string previousState )
		{
			OnStateEnter(previousState);
		}

		/// <summary>
		/// Fires the OnStateExit event for the given state.
		/// </summary>
		/// <param name="nextState">State that the workflow is transitioning to.</param>
		/// <remarks>This method is used internally and never should be called outside of the service process or framework.</remarks>
		internal void FireStateExit( string nextState )
		{
			OnStateExit(nextState);
		}

		/// <summary>
		/// Fires the BeforeSave event of the workflow instance.
		/// </summary>
		/// <remarks>
		/// This method is used internally and should never be called outside of the service process.
		/// </remarks>
		internal void FireBeforeSave()
		{
			OnBeforeSave();
		}

		/// <summary>
		/// Fires the Completed event for the workflow instance.
		/// </summary>
		/// <remarks>This method is used internally and should never be called outside of the service process.</remarks>
		internal void FireCompleted()
		{
			GetService<WorkflowTrackingService>().RecordWorkflowCompleted(m_context);
			OnCompleted();
		}
		#endregion Internal methods and properties

		#region Protected methods and overloads

		/// <summary>
		/// Delcared the standard state to used when the workflow is started. The inheritting class
		/// must call this method registering states.
		/// </summary>
		/// <param name="stateName">Name of a state that was registered.</param>
		protected void SetInitialState( string stateName )
		{
			ParamCode.AssertNotEmpty(stateName, "stateName");

			// validate and store the state name for the instance
			if (!m_stateTable.ContainsKey(stateName))
			{
				throw new WorkflowException(
					"Unknown initial state {0}, state not registered", 
					stateName);
			}
			m_initialState = stateName;
		}

		/// <summary>
		/// Registers a state within inheritting classes constructor. This method should not
		/// be called outside of the inheritting class.
		/// </summary>
		/// <param name="newState">State to register.</param>
		protected void RegisterState( WorkflowState newState )
		{
			ParamCode.AssertNotNull(newState, "newState");

			// make sure we have not already registered the state
			if (m_stateTable.ContainsKey(newState.Name))
			{
				throw new WorkflowException(
					"State with name {0} already registered.", 
					newState.Name
					);
			}

			// store the newState and its name
			newState.SetWorkflow(this); // allow the state to add local registrations to the instance table
			m_stateTable.Add(newState.Name, newState);
		}
		
		/// <summary>
		/// Called on the execution thread prior to IntializeComplete. Inheriting classes
		/// must call this base method prior to performing any custom initialization routines.
		/// </summary>
		protected virtual void  OnIntializeComplete()
		{
			// call all child states to continue initialization of the state objects.
			// this give all children states an opportunity to complete registration of
			// workflow specific its specific handlers.
			foreach (WorkflowState state in m_stateTable.Values)
			{
				state.FireIntializeComplete();
			}

			if (IntializeComplete != null)
			{
				IntializeComplete(this, new WorkflowEventArgs(m_workflowId));
			}
		}

		/// <summary>
		/// Called on the execution thread when the workflow is restarted and after a call to Initialized.
		/// Inheriting classes must call this base method prior to performing any of their restart logic.
		/// </summary>
		protected virtual void OnRestarted() 
		{
			if (Restarted != null)
			{
				Restarted(this, new WorkflowEventArgs(m_workflowId));
			}
		}

		/// <summary>
		/// Called on the execution thread when the status is changed.
		/// </summary>
		/// <param name="oldStatus">The previous value for the active status.</param>
		/// <param name="newStatus">The newly assigned value for the active status.</param>
		protected virtual void OnStatusChanged( WorkflowStatus oldStatus, WorkflowStatus newStatus )
		{
			if (StatusChanged != null)
			{
				StatusChanged(this, new WorkflowStatusEventArgs( 
					m_workflowId,
					oldStatus,
					newStatus
					)
				);
			}
		}

		/// <summary>
		/// Called on the execution thread when the workflow transitions into the given state.
		/// <remarks>
		/// Callback handlers must be on the same thread as this method.
		/// </remarks>
		/// </summary>
		/// <param name="previousState">State that the workflow is transitioning from.</param>
		/// <remarks>The inheriting class must call this method prior to firing this event to all state
		/// to properly indicate which peer state has fire the event.</remarks>
		protected virtual void OnStateEnter( string previousState )  
		{
			if (StateEnter != null)
			{
				StateEnter(this, new WorkflowStateEventArgs(
					m_workflowId, 
					previousState
					));
			}
		}

		/// <summary>
		/// Called on the execution thread when the workflow transition out of the given state.
		/// </summary>
		/// <param name="nextState">The name of the state the workflow is transitioning to.</param>
		protected virtual void OnStateExit( string nextState ) 
		{
			if (StateExit != null)
			{
				StateExit(this, new WorkflowStateEventArgs(
					m_workflowId,
					nextState
					));
			}
		}

		/// <summary>
		/// Called on the execution thread when a save is imminent. 
		/// </summary>
		protected virtual void OnBeforeSave()
		{
			// perform book keeping
			m_context[ContextCurrentState] = m_currentState;
			m_context[ContextCompleted] = m_hasCompleted;
			m_context[ContextExitCode] = m_exitCode;

			// allow the other states to save their private state
			foreach (WorkflowState state in m_stateTable.Values)
			{
				state.FireBeforeSave();
			}

			// allow users to back in
			if (BeforeSave != null)
			{
				BeforeSave(this, new WorkflowEventArgs(m_workflowId));
			}
		}
		
		/// <summary>
		/// Called on the execution thread when OnComplete is called.
		/// </summary>
		protected virtual void OnCompleted()
		{
			if (Completed != null)
			{
				Completed(this, new WorkflowEventArgs(m_workflowId));
			}
		}

		/// <summary>
		/// Called on the execution thread when an exception has propegted from the execution thread.
		/// </summary>
		/// <param name="e">The unhandled exception information.</param>
		protected virtual void OnUnhandledException( Exception e )
		{
			ParamCode.AssertNotNull(e, "e");

			if (UnhandledException != null)
			{
				UnhandledException(this, new WorkflowExceptionEventArgs(
					m_workflowId,
					e
					));
			}
		}

		#endregion Protected methods and overloads

		#region Private helper methods

		/// <summary>
		/// Calls back into registered workflow States when a workflow state
		/// is about to be entered.
		/// </summary>
		/// <param name="stateName">Name of the state being entered.</param>
		/// <param name="previousStateName">Name of the state that is leaving.</param>
		private void CallEnterState( string stateName, string previousStateName )
		{
			ParamCode.AssertNotEmpty(stateName, "stateName");
			
			// make sure we declared the state in our constructor
			if (!m_stateTable.ContainsKey(stateName))
			{
				throw new WorkflowException(
					"Unknown state {0}", 
					stateName
					);
			}

			// Fire the state enter events on the base workflow class
			FireStateEnter(previousStateName);

			// Fire the state enter event on the state named "stateName"
			m_stateTable[stateName].FireStateEnter(previousStateName);
			
			// call save because the state has changed
			Save();
		}

		/// <summary>
		/// Calls back into registered workflow States when a workflow state
		/// is exiting.
		/// </summary>
		/// <param name="stateName">Name of the state being entered.</param>
		/// <param name="nextStateName">Name of the state that is entering.</param>
		private void CallExitState( string stateName, string nextStateName )
		{
			ParamCode.AssertNotEmpty(stateName, "stateName");
			
			// make sure we declared the state in our constructor
			if (!m_stateTable.ContainsKey(stateName))
			{
				throw new WorkflowException(
					"Unknown state {0}", 
					stateName
					);
			}

			// fire the state exit events on the base workflow class
			FireStateExit(nextStateName);

			// Fire the state exit event on the state named "stateName"
			m_stateTable[stateName].FireStateExit(nextStateName);

			// call save because the state has changed
			Save();
		}

		/// <summary>
		/// Throws an WorkflowException if the workflow is currently read only.
		/// </summary>
		private void ThrowIfReadOnly()
		{
			// Read-only is taken from the context, so every guarded member throws before
			// Initialize has assigned one.
			if (m_context.IsReadOnly)
			{
				throw new WorkflowException("Context and workflow objects are read only");
			}
		}

		#endregion
	}
}
