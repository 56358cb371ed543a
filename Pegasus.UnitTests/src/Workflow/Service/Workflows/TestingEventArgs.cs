/*
 * Workflow event arguments that carry an extra integer besides the workflow id. The timer and
 * event states pass it around, and StateTimer expects the value 160.
 */
namespace Pegasus.UnitTests.Workflow.Service.Workflows
{
	using System;
	using pegDiag = Pegasus.Diagnostics;
	using pegXmlSer = Pegasus.Xml.Serialization;
	using pegWorkSvc = Pegasus.Workflow.Service;

	[Serializable]
	public class TestingEventArgs : pegWorkSvc.WorkflowEventArgs
	{
		#region Private Fields

		private int m_anotherValue;

		#endregion // Private Fields


		#region Constructors

		public TestingEventArgs(int workflowId, int anotherValue)
			: base(workflowId)
		{
			// The workflow id must be at least 1 and the extra value at least 0; the base
			// constructor has already run with workflowId before these checks.
			pegDiag.ParamCode.AssertRange(workflowId, 1, int.MaxValue,
				"workflowId" );
			pegDiag.ParamCode.AssertRange(anotherValue, 0, int.MaxValue,
				"anotherValue");

			m_anotherValue = anotherValue;
		}

		#endregion // Constructors


		#region Public Properties

		public int AnotherValue
		{
			get { return m_anotherValue; }
		}

		#endregion // Public Properties
	}
}
