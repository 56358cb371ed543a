using System;

namespace Pegasus.Workflow.Service
{
	/// <summary> What a stored workflow event binding is bound to. </summary>
	public enum WorkflowEventType
	{
		None,
		Workflow,
		State
	}

	/// <summary> A workflow event binding as stored by earlier versions of the context. </summary>
	[Serializable]
	public class WorkflowEventInfo
	{
		public WorkflowEventType BindingType;
		public int WorkflowId;
		public string StateName;
		public string MethodName;
	}
}
