using System;
using System.Collections.Generic;

using Pegasus.Diagnostics;
using Pegasus.Workflow.Service.DefaultServices;

namespace Pegasus.Workflow.Service
{
	/// <summary>
	/// Hosts the workflow engine: holds the registered services and workflow types, starts
	/// workflows and hands out their contexts.
	/// </summary>
	public class WorkflowService
	{
		private log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(WorkflowService));
		private List<IWorkflowService> m_services = new List<IWorkflowService>();
		private List<Type> m_workflowTypes = new List<Type>();

		/// <summary>
		/// Occurs when a service reports an exception no workflow could handle.
		/// </summary>
		public event UnhandledExceptionEventHandler UnhandledException;

		public WorkflowService()
		{
		}

		/// <summary>
		/// Registers a service; register before Start.
		/// </summary>
		public void RegisterService(IWorkflowService service)
		{
			ParamCode.AssertNotNull(service, "service");
			m_services.Add(service);
		}

		/// <summary>
		/// Gets the first registered service that is of the given type, or null.
		/// </summary>
		public object GetService(Type serviceType)
		{
			ParamCode.AssertNotNull(serviceType, "serviceType");

			foreach (IWorkflowService service in m_services)
			{
				if (serviceType.IsInstanceOfType(service))
				{
					return service;
				}
			}
			return null;
		}

		public T GetService<T>()
		{
			return (T) GetService(typeof(T));
		}

		/// <summary>
		/// Registers a workflow type so it can be started and loaded.
		/// </summary>
		public void RegisterWorkflow(Type workflowType)
		{
			ParamCode.AssertNotNull(workflowType, "workflowType");
			ParamCode.Assert(workflowType.IsSubclassOf(typeof(Workflow)), "workflowType",
				"Type {0} does not inherit from Workflow", workflowType);

			if (!m_workflowTypes.Contains(workflowType))
			{
				m_workflowTypes.Add(workflowType);
			}
		}

		/// <summary>
		/// Adds the default persistence, tracking and message services where none is registered
		/// and starts all services, the message service last.
		/// </summary>
		public void Start()
		{
			if (GetService<WorkflowPersistenceService>() == null)
			{
				RegisterService(new NullPersistenceService());
			}
			if (GetService<WorkflowTrackingService>() == null)
			{
				RegisterService(new NullTrackingService());
			}
			if (GetService<WorkflowMessageService>() == null)
			{
				RegisterService(new ThreadedMessageService());
			}

			WorkflowMessageService messageService = GetService<WorkflowMessageService>();
			foreach (IWorkflowService service in m_services)
			{
				if (service != messageService)
				{
					service.Start(this);
				}
			}
			messageService.Start(this);
		}

		/// <summary>
		/// Stops the message service first, so queued messages finish, then the others.
		/// </summary>
		public void Stop()
		{
			WorkflowMessageService messageService = GetService<WorkflowMessageService>();
			messageService.Stop();
			foreach (IWorkflowService service in m_services)
			{
				if (service != messageService)
				{
					service.Stop();
				}
			}
		}

		/// <summary>
		/// Starts a new workflow; it runs on the message service's threads.
		/// </summary>
		/// <returns>The id of the new workflow.</returns>
		public int StartWorkflow(Type workflowType, params object[] args)
		{
			return StartWorkflowEx(workflowType, null, args);
		}

		/// <summary>
		/// Starts a new workflow; completedHandler, a method of another workflow or workflow state,
		/// is called when it completes. Bad startup arguments throw here.
		/// </summary>
		/// <returns>The id of the new workflow.</returns>
		public int StartWorkflowEx(Type workflowType, EventHandler<WorkflowEventArgs> completedHandler, params object[] args)
		{
			ParamCode.AssertNotNull(args, "args");

			Workflow workflow = CreateWorkflow(workflowType);
			workflow.SetStartupArgs(args);

			int workflowId;
			using (WorkflowContext context = new WorkflowContext(this, workflow))
			{
				workflowId = GetService<WorkflowPersistenceService>().RegisterNewWorkflowContext(context);
				if (completedHandler != null)
				{
					workflow.RegisterCompleteHandler(completedHandler);
				}
			}

			GetService<WorkflowMessageService>().SendWorkflowStartMessage(workflowId);
			return workflowId;
		}

		/// <summary>
		/// Loads a workflow. A writable context locks the workflow until it is disposed.
		/// </summary>
		public WorkflowContext GetWorkflow(int workflowId, bool readOnly)
		{
			return GetService<WorkflowPersistenceService>().LoadWorkflowContext(workflowId, readOnly);
		}

		/// <summary>
		/// Logs the exception and raises UnhandledException.
		/// </summary>
		public void FireUnhandledException(object sender, Exception e)
		{
			ParamCode.AssertNotNull(e, "e");

			m_log.Error("Unhandled exception in workflow service", e);
			if (UnhandledException != null)
			{
				UnhandledException(sender, new UnhandledExceptionEventArgs(e, false));
			}
		}

		/// <summary>
		/// Creates an instance of a registered workflow type.
		/// </summary>
		internal Workflow CreateWorkflow(Type workflowType)
		{
			ParamCode.AssertNotNull(workflowType, "workflowType");
			if (!m_workflowTypes.Contains(workflowType))
			{
				throw new WorkflowException("Workflow type {0} is not registered", workflowType);
			}
			return (Workflow) Activator.CreateInstance(workflowType);
		}
	}
}
