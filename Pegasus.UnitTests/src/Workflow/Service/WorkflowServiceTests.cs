/*
 * Runs end-to-end tests against a real WorkflowService, backed by file persistence and file
 * tracking in a WorkflowData folder under the current directory. Each test calls
 * StartWorkflowService, which registers the services and the five test workflow types before
 * Start. The test then runs and stops the service in a finally block, so a failed assertion still
 * shuts it down. Results are read by polling GetWorkflow every m_waitTimeMS milliseconds, either
 * until the workflow reaches a named state or until it completes and reports its exit code. The
 * polling gives up with a TimeoutException after m_maxPolls checks.
 */
namespace Pegasus.UnitTests.Workflow.Service
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using global::Microsoft.VisualStudio.TestTools.UnitTesting;
	using pegFS = Pegasus.Workflow.Service.FileServices;
	using pegWFSvc = Pegasus.Workflow.Service;
	using pegXmlSer = Pegasus.Xml.Serialization;
	using pegWfTestSvc = Pegasus.UnitTests.Workflow.Service.Workflows;
	using pegTestDataExSvc =
		Pegasus.UnitTests.Workflow.Service.Workflows.TestDataExchangeService;

	/// <summary>
	/// Summary description for WorkflowServiceTests
	/// </summary>
	[TestClass]
	public class WorkflowServiceTests
	{
		#region Private Fields

		private TestContext m_testContextInstance;
		/// <summary>
		/// Folder for persisted workflow and tracking files, shared by every test in the class.
		/// </summary>
		private string m_dataDir;
		/// <summary>
		/// Poll count limit: the actual wait is m_maxPolls times m_waitTimeMS, so 30
		/// polls of 500 ms is about 15 seconds.
		/// </summary>
		private int m_maxPolls = 30;
		/// <summary>
		/// Delay before each poll in the two wait helpers.
		/// </summary>
		private int m_waitTimeMS = 500;

		#endregion // Private Fields


		#region Constructors

		public WorkflowServiceTests()
		{
			// Environment.CurrentDirectory is read when the test class is constructed, so the
			// folder depends on where the test runner is running.
			m_dataDir = Path.Combine(Environment.CurrentDirectory, "WorkflowData");
		}

		#endregion // Constructors


		#region Public Properties

		/// <summary>
		///Gets or sets the test context which provides
		///information about and functionality for the current test run.
		///</summary>
		public TestContext TestContext
		{
			get
			{
				return m_testContextInstance;
			}
			set
			{
				m_testContextInstance = value;
			}
		}

		#endregion // Public Properties


		#region Public Methods

		[TestMethod]
		public void StartStopWorkflowServiceTest()
		{
			// Start must come before GetService so that the data exchange service has already
			// received its Start call when the asserts check it.
			pegWFSvc.WorkflowService wfService = StartWorkflowService();
			pegTestDataExSvc testSvc;

			try
			{
				// testSvc is declared outside the try block so StopCalled can still be checked
				// after the finally block has stopped the service.
				testSvc = wfService.GetService<pegTestDataExSvc>();
				Assert.IsNotNull(testSvc);
				Assert.IsNotNull(testSvc.WorkflowService,
					"WorkfowService property not set");
				Assert.AreSame(wfService, testSvc.WorkflowService,
					"Different workflow services");
				// StartCalled is set by TestDataExchangeService.Start, which the service runs
				// during wfService.Start.
				Assert.IsTrue(testSvc.StartCalled,
					"OnStart method was not called");
				Assert.IsFalse(testSvc.StopCalled,
					"OnStop method was called");
			}
			finally
			{
				StopWorkflowService(wfService);
			}

			// Only after StopWorkflowService has run should the Stop override have set this flag.
			Assert.IsTrue(testSvc.StopCalled,
				"OnStop method was not called");
		}

		[TestMethod]
		public void CreateWorkflowTest1()
		{
			pegWFSvc.WorkflowService wfService = StartWorkflowService();

			try
			{
				// TestStartupWorkflow.SetStartupArgs accepts exactly an int followed by a string;
				// its single StateStartAndEnd state completes the workflow at once with exit code
				// 10.
				int workflowId = wfService.StartWorkflow(
					typeof(pegWfTestSvc.TestStartupWorkflow),
					new object[] { 1, "test arguement" });

				int exitCode = WaitForWorkflowToComplete(wfService, workflowId);
				Assert.IsTrue(exitCode == 10,
					"The wrong exit code was returned.");
			}
			finally
			{
				StopWorkflowService(wfService);
			}
		}

		[TestMethod]
		[ExpectedException(typeof(ArgumentException))]
		public void CreateWorkflowTest2()
		{
			pegWFSvc.WorkflowService wfService = StartWorkflowService();

			try
			{
				// This one-element array fails the two-argument check in
				// TestStartupWorkflow.SetStartupArgs, and the test expects StartWorkflow to
				// surface that as ArgumentException.
				wfService.StartWorkflow(typeof(pegWfTestSvc.TestStartupWorkflow),
					new object[] { 0 });
			}
			finally
			{
				StopWorkflowService(wfService);
			}
		}

		[TestMethod]
		public void WorkflowDataExchangeTest()
		{
			pegWFSvc.WorkflowService wfService = StartWorkflowService();

			try
			{
				// This is the same instance that RegisterService added in StartWorkflowService, so
				// its events reach the states' handlers.
				pegTestDataExSvc testSvc = wfService.GetService<pegTestDataExSvc>();
				Assert.IsNotNull(testSvc, "Missing data exchange service");

				int workflowId = wfService.StartWorkflow(
					typeof(pegWfTestSvc.TestEventWorkflow), new object[] { });

				// Each event is fired only after the workflow has been seen in the state whose
				// handler moves it on.
				this.WaitForWorkflowToBeInState(wfService, workflowId,
					"StateCatchFirstEvent");
				// The first-event handler switches to StateCatchSecondEvent; the value 5 is not
				// read by the handler.
				testSvc.FireFirstEvent(new pegWfTestSvc.TestingEventArgs(
					workflowId, 5));
				this.WaitForWorkflowToBeInState(wfService, workflowId,
					"StateCatchSecondEvent");
				// The second-event handler completes the workflow with 123; the value 6 is not
				// read.
				testSvc.FireSecondEvent(new pegWfTestSvc.TestingEventArgs(
					workflowId, 6));

				int exitCode = WaitForWorkflowToComplete(wfService, workflowId);
				Assert.IsTrue(exitCode == 123,
					"The wrong exit code was returned.");
			}
			finally
			{
				StopWorkflowService(wfService);
			}
		}

		[TestMethod]
		public void ParentChildWorkflowTest()
		{
			pegWFSvc.WorkflowService wfService = StartWorkflowService();

			try
			{
				int workflowId = wfService.StartWorkflow(
					typeof(pegWfTestSvc.TestParentWorkflow), new object[] { });

				// The parent finishes only after its child completes, so by this point the child
				// id list should already hold one entry.
				int exitCode = WaitForWorkflowToComplete(wfService, workflowId);
				List<int> childIds = null;
				// The context is disposed as soon as the id list has been copied out, before the
				// asserts run.
				using (pegWFSvc.WorkflowContext wfCtx =
					wfService.GetWorkflow(workflowId, true))
				{
					childIds = wfCtx.Workflow.ChildWorkflowsIds;
				}

				Assert.IsNotNull(childIds, "No child list was found on workflow.");
				Assert.IsTrue(childIds.Count == 1,
					"Workflow list should have 1 item but it has {0}",
					childIds.Count);

				int childWfId = childIds[ 0 ];
				// The child may already have completed; in that case the first poll, about 500 ms
				// later, returns its exit code 10 at once.
				int workflowChildExitCode = WaitForWorkflowToComplete(wfService,
					childWfId);
				Assert.IsTrue(workflowChildExitCode == 10, "The child workflow has " +
					"the wrong exit code {0}, expecting 10.", workflowChildExitCode);
				// 456 is the exit code that StateCallChildWorkflow sets once its child-completed
				// callback runs.
				Assert.IsTrue(exitCode == 456,
					"The parent workflow has the wrong exit code {0}, expecting 456.",
					exitCode);				
			}
			finally
			{
				StopWorkflowService(wfService);
			}
		}

		[TestMethod]
		public void WorkflowTimerTest()
		{
			pegWFSvc.WorkflowService wfService = StartWorkflowService();

			try
			{
				int workflowId = wfService.StartWorkflow(
					typeof(pegWfTestSvc.TestTimerWorkflow), new object[] { });

				// StateTimer fires five times at intervals of about 500 ms, roughly 2.5 seconds in
				// all, which is well inside the 15-second polling limit.
				int exitCode = WaitForWorkflowToComplete(wfService, workflowId);
				Assert.IsTrue(exitCode == 10,
					"The wrong exit code was returned.");
			}
			finally
			{
				StopWorkflowService(wfService);
			}
		}

		#endregion // Public Methods


		#region Helper Methods

		/// <summary>
		/// Creates the data folder if needed, then builds the service with persistence, tracking
		/// and the test data exchange service, registers all five test workflow types, and starts
		/// it. A workflow type that is not registered here cannot be started by the tests.
		/// </summary>
		private pegWFSvc.WorkflowService StartWorkflowService()
		{
			if (!Directory.Exists(m_dataDir))
			{
				Directory.CreateDirectory(m_dataDir);
			}
			pegWFSvc.WorkflowService wfService = new
				pegWFSvc.WorkflowService();
			wfService.RegisterService(new
				pegFS.FilePersistenceService(m_dataDir));
			wfService.RegisterService(new	
				pegFS.FileTrackingService(Path.Combine(m_dataDir, 
				"XmlTracking.xml")));
			wfService.RegisterService(new pegWfTestSvc.
				TestDataExchangeService());
			wfService.RegisterWorkflow(
				typeof(pegWfTestSvc.TestStartupWorkflow));
			wfService.RegisterWorkflow(
				typeof(pegWfTestSvc.TestEventWorkflow));
			wfService.RegisterWorkflow(
				typeof(pegWfTestSvc.TestParentWorkflow));
			wfService.RegisterWorkflow(
				typeof(pegWfTestSvc.TestChildWorkflow));
			wfService.RegisterWorkflow(
				typeof(pegWfTestSvc.TestTimerWorkflow));
			wfService.Start();
			return wfService;
		}

		/// <summary>
		/// Called from each test's finally block; this is what triggers
		/// TestDataExchangeService.Stop.
		/// </summary>
		private void StopWorkflowService(pegWFSvc.WorkflowService wfService)
		{
			wfService.Stop();
		}

		/// <summary>
		/// Sleeps before every read, so the first check happens after one wait; throws
		/// TimeoutException if the state still differs after m_maxPolls reads.
		/// </summary>
		private void WaitForWorkflowToBeInState(pegWFSvc.WorkflowService wfService,
			int workflowId, string state)
		{
			string currentState;
			int sleepCount = 0;
			do
			{
				sleepCount++;
				System.Threading.Thread.Sleep(m_waitTimeMS);
				// A fresh context is taken and disposed on every poll rather than held across
				// sleeps.
				using (pegWFSvc.WorkflowContext wfCtx =
					wfService.GetWorkflow(workflowId, true))
				{
					currentState = wfCtx.Workflow.CurrentState;
				}

			} while (sleepCount < m_maxPolls &&
				currentState != state);

			// The loop also ends when the poll count runs out, so the state is checked again here
			// to tell a match from a timeout.
			if (currentState != state)
			{
				throw new TimeoutException("Workflow didn't complete within " +
					"timeout value");
			}
		}

		/// <summary>
		/// Returns the ExitCode read on the same poll that saw HasCompleted true; after 30 polls
		/// without completion it throws instead of returning the -1 placeholder.
		/// </summary>
		private int WaitForWorkflowToComplete(pegWFSvc.WorkflowService wfService,
			int workflowId)
		{
			bool hasCompleted = false;
			int exitCode = -1;

			int sleepCount = 0;
			do
			{
				sleepCount++;
				System.Threading.Thread.Sleep(m_waitTimeMS);
				using (pegWFSvc.WorkflowContext wfCtx =
					wfService.GetWorkflow(workflowId, true))
				{
					hasCompleted = wfCtx.Workflow.HasCompleted;
					exitCode = wfCtx.Workflow.ExitCode;
				}
				
			} while (sleepCount < m_maxPolls && !hasCompleted);

			if (!hasCompleted)
			{
				throw new TimeoutException("Workflow didn't complete within " +
					"timeout value");
			}

			return exitCode;
		}

		#endregion // Helper Methods
	}
}
