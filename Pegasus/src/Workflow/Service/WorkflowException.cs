using System;
using System.Runtime.Serialization;

namespace Pegasus.Workflow.Service
{
	/// <summary>
	/// Thrown by the workflow engine.
	/// </summary>
	[Serializable]
	public class WorkflowException : PegasusException
	{
		public WorkflowException(string message, params object[] args)
			: base(message, args)
		{
		}

		protected WorkflowException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}

	/// <summary>
	/// Thrown when no workflow with the requested id is persisted.
	/// </summary>
	[Serializable]
	public class WorkflowNotFoundException : WorkflowException
	{
		public WorkflowNotFoundException(int workflowId)
			: base("Workflow {0} was not found", workflowId)
		{
		}

		protected WorkflowNotFoundException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
