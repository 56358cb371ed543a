/*
 * Records workflow tracking events into an indented UTF-8 XML file: Start creates the file and
 * opens a WorkflowTracking root stamped with the start time, each RecordEvent appends one element
 * named after the action, and Stop closes the root and the file. Every writer use is taken under
 * m_lock so events from different threads do not interleave; RecordEvent needs Start to have run.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Pegasus.Diagnostics;

namespace Pegasus.Workflow.Service.FileServices
{
	public class FileTrackingService : WorkflowTrackingService
	{
		public FileTrackingService(string filename)
		{
			ParamCode.AssertNotEmpty(filename, "filename");
			m_filename = filename;
		}
		public override void Start(WorkflowService workflowService)
		{
			ParamCode.AssertNotNull(workflowService, "workflowService");
			// Default setup
			base.Start(workflowService);
			// File setup
			lock (m_lock)
			{
				// FileMode.Create replaces any earlier file of that name, and FileShare.None keeps
				// other opens out while tracking runs.
				m_xmlWriter = new XmlTextWriter(File.Open(m_filename, FileMode.Create, FileAccess.Write, FileShare.None), Encoding.UTF8);
				m_xmlWriter.Formatting = Formatting.Indented;
				m_xmlWriter.WriteStartDocument();
				m_xmlWriter.WriteStartElement("WorkflowTracking");
				m_xmlWriter.WriteAttributeString("StartDate", DateTime.Now.ToString());
			}
		}
		public override void Stop()
		{
			base.Stop();
			lock (m_lock)
			{
				// Ensure file is valid
				if (m_xmlWriter != null)
				{
					m_xmlWriter.WriteEndElement();
					m_xmlWriter.WriteEndDocument();
					m_xmlWriter.Flush();
					m_xmlWriter.Close();
					// Nulling the writer makes a repeated Stop do nothing.
					m_xmlWriter = null;
				}
			}
		}
		protected override void RecordEvent(TrackingActions action,
				WorkflowContext context, string messageName, string parametersXml)
		{
			lock (m_lock)
			{
				// Standard attributes
				m_xmlWriter.WriteStartElement(action.ToString());
				m_xmlWriter.WriteAttributeString("Date", DateTime.Now.ToString());
				m_xmlWriter.WriteAttributeString("WorkflowId", context.WorkflowId.ToString());
				m_xmlWriter.WriteAttributeString("CurrentState", context.Workflow.CurrentState);
				if (! string.IsNullOrEmpty(parametersXml))
				{
					m_xmlWriter.WriteStartElement("Parameters");
					// WriteRaw copies parametersXml unescaped, so it must already be well-formed
					// XML for the file to stay valid.
					m_xmlWriter.WriteRaw(parametersXml);
					m_xmlWriter.WriteEndElement();
				}
				m_xmlWriter.WriteEndElement();
			}
		}

		private string m_filename;
		private XmlTextWriter m_xmlWriter;
		private object m_lock = new object();
	}
}
