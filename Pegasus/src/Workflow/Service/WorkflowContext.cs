using System;
using System.Collections.Generic;

using Pegasus.Diagnostics;

namespace Pegasus.Workflow.Service
{
	/// <summary>
	/// The persisted part of a workflow instance: its id, its type and a key/value table the
	/// workflow and its states keep their data in. A writable context holds the workflow's lock
	/// until it is saved with unlock or disposed.
	/// </summary>
	[Serializable]
	public class WorkflowContext : IDisposable
	{
		/// <summary> What a stored completed handler is bound to. </summary>
		public enum WorkflowCompletedBindingType
		{
			None,
			Workflow,
			State
		}

		/// <summary> A completed handler binding as stored by earlier versions. </summary>
		[Serializable]
		public class WorkflowCompletedEventInfo
		{
			public WorkflowCompletedBindingType BindingType;
			public int WorkflowId;
			public string StateName;
			public string MethodName;
		}

		private int m_workflowId = -1;
		private Type m_workflowType;
		private Dictionary<string, object> m_table = new Dictionary<string, object>();

		[NonSerialized]
		private WorkflowService m_workflowService;
		[NonSerialized]
		private Workflow m_workflow;
		[NonSerialized]
		private bool m_readOnly;
		[NonSerialized]
		private Dictionary<WorkflowDataExchangeService, WorkflowDataExchangeService> m_exchangeServices;

		/// <summary>
		/// Creates the writable context of a new workflow instance.
		/// </summary>
		internal WorkflowContext(WorkflowService workflowService, Workflow workflow)
		{
			m_workflowType = workflow.GetType();
			Attach(workflowService, workflow, false);
		}

		/// <summary> Gets the process wide id of the workflow. </summary>
		public int WorkflowId
		{
			get { return m_workflowId; }
			internal set { m_workflowId = value; }
		}

		/// <summary> Gets the type of the workflow. </summary>
		public Type WorkflowType
		{
			get { return m_workflowType; }
		}

		/// <summary> Gets the workflow instance loaded with this context. </summary>
		public Workflow Workflow
		{
			get { return m_workflow; }
		}

		/// <summary> Gets the workflow service that loaded the context. </summary>
		public WorkflowService WorkflowService
		{
			get { return m_workflowService; }
		}

		/// <summary> Gets whether the context may not be changed or saved. </summary>
		public bool IsReadOnly
		{
			get { return m_readOnly; }
			internal set { m_readOnly = value; }
		}

		/// <summary> Gets or sets the value stored under the key. </summary>
		public object this[string key]
		{
			get { return m_table[key]; }
			set { m_table[key] = value; }
		}

		public bool ContainsKey(string key)
		{
			return m_table.ContainsKey(key);
		}

		public void Add(string key, object value)
		{
			m_table.Add(key, value);
		}

		/// <summary>
		/// Gets the value stored under the key; false if there is none or it is not a T.
		/// </summary>
		public bool TryGetValue<T>(string key, out T value)
		{
			object stored;
			if (m_table.TryGetValue(key, out stored) && stored is T)
			{
				value = (T) stored;
				return true;
			}
			value = default(T);
			return false;
		}

		public T GetService<T>()
		{
			return (T) GetService(typeof(T));
		}

		/// <summary>
		/// Gets the registered service of the type. A data exchange service is handed out as a copy
		/// owned by this context, so the handlers the workflow's states subscribe belong to this
		/// instance only.
		/// </summary>
		public object GetService(Type serviceType)
		{
			ParamCode.AssertNotNull(serviceType, "serviceType");

			object service = m_workflowService.GetService(serviceType);
			WorkflowDataExchangeService exchangeService = service as WorkflowDataExchangeService;
			if (exchangeService == null)
			{
				return service;
			}

			if (m_exchangeServices == null)
			{
				m_exchangeServices = new Dictionary<WorkflowDataExchangeService, WorkflowDataExchangeService>();
			}
			WorkflowDataExchangeService copy;
			if (!m_exchangeServices.TryGetValue(exchangeService, out copy))
			{
				copy = exchangeService.CreateContextCopy();
				m_exchangeServices.Add(exchangeService, copy);
			}
			return copy;
		}

		/// <summary>
		/// Saves the workflow and this context to the persistence service.
		/// </summary>
		/// <param name="unlock">True to release the workflow's lock; the context is then read only.</param>
		public void Save(bool unlock)
		{
			if (m_readOnly)
			{
				throw new WorkflowException("Context and workflow objects are read only");
			}

			m_workflow.FireBeforeSave();
			GetService<WorkflowPersistenceService>().SaveWorkflowContext(this, unlock);
		}

		/// <summary>
		/// Saves and unlocks a writable context; a read only context is left as it is.
		/// </summary>
		public void Dispose()
		{
			if (!m_readOnly)
			{
				Save(true);
			}
		}

		internal void Attach(WorkflowService workflowService, Workflow workflow, bool readOnly)
		{
			m_workflowService = workflowService;
			m_workflow = workflow;
			m_readOnly = readOnly;
		}
	}
}
