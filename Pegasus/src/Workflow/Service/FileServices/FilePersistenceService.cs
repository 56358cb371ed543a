/*
 * Workflow persistence that writes each context as XML to a file of its own in one directory and
 * reads it back by id. Start creates the directory and scans the existing files so that new ids go
 * on past the highest one found. OnRegisterNewWorkflowContext hands out ids from that counter and
 * writes the first file. File access and the counter are guarded by m_lock, but a loaded context
 * is deserialized outside the lock.
 */
using System;
using System.IO;

using Pegasus.Diagnostics;
using Pegasus.Runtime.Serialization;

namespace Pegasus.Workflow.Service.FileServices
{
	/// <summary>
	/// Keeps each workflow context as an XML file Workflow{id}.xml in a directory, so workflows
	/// survive a restart of the service; ids go on after the highest one found on Start.
	/// </summary>
	public class FilePersistenceService : WorkflowPersistenceService
	{
		private const string FilePrefix = "Workflow";
		private const string FileExtension = ".xml";

		private string m_directory;
		private object m_lock = new object();
		private int m_nextWorkflowId = 1;

		public FilePersistenceService(string directory)
		{
			ParamCode.AssertNotEmpty(directory, "directory");
			m_directory = directory;
		}

		public override void Start(WorkflowService workflowService)
		{
			base.Start(workflowService);

			lock (m_lock)
			{
				Directory.CreateDirectory(m_directory);
				// The counter is reset and rebuilt from the files on each Start. For example,
				// Workflow3.xml and Workflow7.xml give 8 as the next id, and an empty directory
				// gives 1.
				m_nextWorkflowId = 1;
				foreach (string file in Directory.GetFiles(m_directory, FilePrefix + "*" + FileExtension))
				{
					// Files whose name after the prefix is not an integer are skipped.
					string name = Path.GetFileNameWithoutExtension(file).Substring(FilePrefix.Length);
					int workflowId;
					if (int.TryParse(name, out workflowId) && workflowId >= m_nextWorkflowId)
					{
						m_nextWorkflowId = workflowId + 1;
					}
				}
			}
		}

		protected override int OnRegisterNewWorkflowContext(WorkflowContext context)
		{
			lock (m_lock)
			{
				// The id is taken and its file written under the same lock, so two registrations
				// never get the same id.
				int workflowId = m_nextWorkflowId++;
				InitializeNewContext(context, workflowId);
				File.WriteAllText(GetFileName(workflowId), SerializationHelper.ObjectToXml(context));
				return workflowId;
			}
		}

		protected override void OnSaveWorkflowContext(WorkflowContext context, bool unlock)
		{
			lock (m_lock)
			{
				File.WriteAllText(GetFileName(context.WorkflowId), SerializationHelper.ObjectToXml(context));
				if (unlock)
				{
					// With unlock set, the saved context is marked read-only through the release
					// path.
					OnReleaseWorkflowContext(context);
				}
			}
		}

		protected override WorkflowContext OnLoadWorkflowContext(int workflowId, bool readOnly)
		{
			string xml;
			lock (m_lock)
			{
				string fileName = GetFileName(workflowId);
				if (!File.Exists(fileName))
				{
					// A missing file means the workflow is unknown, so the load throws
					// WorkflowNotFoundException.
					throw new WorkflowNotFoundException(workflowId);
				}
				xml = File.ReadAllText(fileName);
			}

			// Only the text already read is used here, so the lock is not held while
			// deserializing.
			WorkflowContext context = (WorkflowContext) SerializationHelper.XmlToObject(xml);
			InitializeExistingContext(workflowId, context, readOnly);
			return context;
		}

		protected override void OnReleaseWorkflowContext(WorkflowContext context)
		{
			SetContextAsReadOnly(context);
		}

		private string GetFileName(int workflowId)
		{
			// For example, id 12 maps to Workflow12.xml in the directory.
			return Path.Combine(m_directory, FilePrefix + workflowId + FileExtension);
		}
	}
}
