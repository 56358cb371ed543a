/*
 * Keeps workflow contexts in memory as XML strings keyed by workflow ID, so nothing survives Start
 * or Stop, which both reset the table and ID counter. Registering assigns the next ID and stores
 * the serialized context, saving overwrites that entry, and loading deserializes a fresh copy. One
 * lock guards both the table and the counter.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

using Pegasus.Workflow;
using Pegasus.Workflow.Service;
using Pegasus.Runtime.Serialization;

namespace Pegasus.Workflow.Service.DefaultServices
{
	public class NullPersistenceService : WorkflowPersistenceService
	{
		private object m_lock = new object();
		private Dictionary<int, string> m_memoryXmlTable = new Dictionary<int, string>();

		/// <summary>
		/// IDs start at 1 and rise by one per registration, so three registrations yield 1, 2 and
		/// 3.
		/// </summary>
		private int m_nextWorkflowId = 1;

		public NullPersistenceService()
		{
		}

		public override void Start(WorkflowService workflowService)
		{
			base.Start(workflowService);

			lock (m_lock)
			{
				m_nextWorkflowId = 1;
				m_memoryXmlTable.Clear();
			}
		}

		public override void Stop()
		{
			base.Stop();

			lock (m_lock)
			{
				m_nextWorkflowId = 1;
				m_memoryXmlTable.Clear();
			}
		}

		protected override int OnRegisterNewWorkflowContext(
			WorkflowContext context)
		{
			int newWorkflowId = -1;
			string contextXml;

			lock (m_lock)
			{
				// Create and return new ID
				newWorkflowId = m_nextWorkflowId++;
				// Runs before serialization so whatever it sets on the context is captured in the
				// stored XML.
				InitializeNewContext(context, newWorkflowId);

				// Serialize context to XML
				contextXml = SerializationHelper.ObjectToXml(context);

				// Store in XML table
				m_memoryXmlTable.Add(newWorkflowId, contextXml);
			}

			return newWorkflowId;
		}

		protected override void OnSaveWorkflowContext(WorkflowContext context, bool unlock)
		{
			string contextXml;

			lock (m_lock)
			{
				// Serialize context to XML
				contextXml = SerializationHelper.ObjectToXml(context);

				// Replace in XML table
				m_memoryXmlTable[context.WorkflowId] = contextXml;

				// Release runs inside the same lock; taking m_lock again there is allowed because
				// C# monitors are reentrant.
				if (unlock)
				{
					OnReleaseWorkflowContext(context);
				}
			}
		}

		protected override WorkflowContext OnLoadWorkflowContext(
			int workflowId, bool readOnly)
		{
			WorkflowContext context = null;

			lock (m_lock)
			{
				// Grab XML w/ specified ID if it exists...
				if (m_memoryXmlTable.ContainsKey(workflowId))
				{
					// Deserialize the returned XML...
					context = (WorkflowContext) SerializationHelper.XmlToObject(m_memoryXmlTable[workflowId]);
					// Each load returns a newly deserialized object, so edits reach the table only
					// through a later save.
					InitializeExistingContext(workflowId, context, readOnly);
				}
				else
				{
					// Unknown IDs, including any from before the last Start or Stop cleared the
					// table, throw rather than return null.
					throw new WorkflowNotFoundException(workflowId);
				}
			}

			return context;
		}

		protected override void OnReleaseWorkflowContext(
			WorkflowContext context)
		{
			lock (m_lock)
			{
				SetContextAsReadOnly(context);
			}
		}
	}
}
