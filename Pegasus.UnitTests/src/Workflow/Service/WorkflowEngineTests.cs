/*
 * Tests the workflow service: timers that are released, timers registered during a Stop, messages
 * sent after a Stop, a parent reading a completed child, and file persistence across a restart.
 * The nested states each become a one-state workflow through OneStateWorkflow<TState>. ExitCodeOf
 * registers the workflow types, starts the first one and polls it with WaitFor until it has
 * completed. WaitFor reads the workflow every 50 ms for up to 200 tries before failing. The
 * persistence test runs two services in turn on the same temporary directory.
 */
namespace Pegasus.UnitTests.Workflow.Service
{
	using System;
	using System.IO;
	using System.Threading;
	using global::Microsoft.VisualStudio.TestTools.UnitTesting;
	using pegFS = Pegasus.Workflow.Service.FileServices;
	using pegWFSvc = Pegasus.Workflow.Service;
	using pegWfTestSvc = Pegasus.UnitTests.Workflow.Service.Workflows;

	/// <summary> Tests for file persistence across a restart, timers and child workflows. </summary>
	[TestClass]
	public class WorkflowEngineTests
	{
		/// <summary> A workflow of the one state TState, which is also its initial state. </summary>
		private class OneStateWorkflow<TState> : pegWFSvc.Workflow where TState : pegWFSvc.WorkflowState, new()
		{
			/// <summary>
			/// The workflow name is the state type name plus "Workflow"; for example,
			/// OneStateWorkflow&lt;TimersState&gt; is named "TimersStateWorkflow", so each closed
			/// type gets its own name.
			/// </summary>
			public OneStateWorkflow() : base(typeof(TState).Name + "Workflow") { }

			public override void RegisterStates()
			{
				TState state = new TState();
				RegisterState(state);
				// The state is set as initial by the name it gave its base, after it has been
				// registered.
				SetInitialState(state.Name);
			}
		}

		/// <summary> Registers a timer and releases it, then registers one that completes with 10. </summary>
		private class TimersState : pegWFSvc.WorkflowState
		{
			public TimersState() : base("TimersState") { }

			protected override void OnStateEnter(string previousState)
			{
				// The first timer is released as soon as it is registered. If it fired anyway,
				// Released would complete the workflow with -1 at 100 ms, before Kept at 500 ms.
				Workflow.ReleaseTimer(Workflow.RegisterTimer(DateTime.Now.AddMilliseconds(100), Released));
				Workflow.RegisterTimer(DateTime.Now.AddMilliseconds(500), Kept);
			}

			private void Released(object sender, pegWFSvc.WorkflowEventArgs args)
			{
				Workflow.WorkflowComplete(-1);
			}

			private void Kept(object sender, pegWFSvc.WorkflowEventArgs args)
			{
				// Kept completes with 10 only if the workflow has not completed already, so an
				// earlier completion keeps its code.
				if (!Workflow.HasCompleted)
				{
					Workflow.WorkflowComplete(10);
				}
			}
		}

		/// <summary> Works 200 ms, then registers a 300 ms timer. </summary>
		private class LateTimerState : pegWFSvc.WorkflowState
		{
			public LateTimerState() : base("LateTimerState") { }

			protected override void OnStateEnter(string previousState)
			{
				// The sleep keeps the state entry busy while the test calls Stop, so the timer is
				// registered after the Stop has begun.
				Thread.Sleep(200);
				Workflow.RegisterTimer(DateTime.Now.AddMilliseconds(300), Fired);
			}

			private void Fired(object sender, pegWFSvc.WorkflowEventArgs args)
			{
				Workflow.WorkflowComplete();
			}
		}

		/// <summary> Completes with 10 and works on for 300 ms. </summary>
		private class CompleteThenWorkState : pegWFSvc.WorkflowState
		{
			public CompleteThenWorkState() : base("CompleteThenWorkState") { }

			protected override void OnStateEnter(string previousState)
			{
				// The state completes first and then goes on running for 300 ms. The parent test
				// expects the child to read as completed with 10 when the parent's handler runs.
				Workflow.WorkflowComplete(10);
				Thread.Sleep(300);
			}
		}

		/// <summary> Completes with the child's exit code as its completion handler reads it, -1 if not completed. </summary>
		private class ReadChildState : pegWFSvc.WorkflowState
		{
			public ReadChildState() : base("ReadChildState") { }

			protected override void OnStateEnter(string previousState)
			{
				Workflow.StartChildWorkflowEx(typeof(OneStateWorkflow<CompleteThenWorkState>), ChildCompleted);
			}

			private void ChildCompleted(object sender, pegWFSvc.WorkflowEventArgs args)
			{
				// The child context is opened by the id in the event args and is disposed by using
				// after it has been read.
				using (pegWFSvc.WorkflowContext child = Workflow.Context.WorkflowService.GetWorkflow(args.WorkflowId, true))
				{
					// -1 stands for a child that did not read as completed, and the test expects
					// 10.
					Workflow.WorkflowComplete(child.Workflow.HasCompleted ? child.Workflow.ExitCode : -1);
				}
			}
		}

		[TestMethod]
		public void StopCancelsTimersRegisteredDuringStopTest()
		{
			pegWFSvc.WorkflowService wfService = new pegWFSvc.WorkflowService();
			wfService.RegisterWorkflow(typeof(OneStateWorkflow<LateTimerState>));
			wfService.Start();
			// Stop follows at once, while each of the three workflows is still inside its 200 ms
			// state entry.
			for (int i = 0; i < 3; i++)
			{
				wfService.StartWorkflow(typeof(OneStateWorkflow<LateTimerState>));
			}
			wfService.Stop();
			// Started again, the service reports a timer that fires after the Stop: its workflow is gone.
			int failures = 0;
			// The handler is attached only after the first Stop, so only failures during the
			// second run are counted.
			wfService.UnhandledException += delegate { Interlocked.Increment(ref failures); };
			wfService.Start();
			// 1.5 s is enough for each workflow's 200 ms entry and 300 ms timer to have passed.
			Thread.Sleep(1500);
			wfService.Stop();
			Assert.AreEqual(0, failures);
		}

		[TestMethod]
		public void MessageToStoppedServiceFailsOnlyItsWorkerTest()
		{
			pegWFSvc.WorkflowService wfService = new pegWFSvc.WorkflowService();
			wfService.Start();
			wfService.Stop();
			pegWFSvc.DefaultServices.ThreadedMessageService messageService =
				wfService.GetService<pegWFSvc.DefaultServices.ThreadedMessageService>();
			// a handler after the service's own is reached only when that one returns
			Exception reported = null;
			messageService.ThreadPool.UnhandledException += delegate(WaitCallback callback, object state, Exception e) { reported = e; };
			// JoinWorkers waits for the worker that handles this message to end, so reported is
			// set before the assertion reads it.
			messageService.SendWorkflowStartMessage(1);
			messageService.ThreadPool.JoinWorkers();
			Assert.IsNotNull(reported);
		}

		[TestMethod]
		public void ParentCompletionHandlerSeesChildCompletedTest()
		{
			Assert.AreEqual(10, ExitCodeOf(typeof(OneStateWorkflow<ReadChildState>), typeof(OneStateWorkflow<CompleteThenWorkState>)));
		}

		[TestMethod]
		public void ReleasedTimerDoesNotFireTest()
		{
			Assert.AreEqual(10, ExitCodeOf(typeof(OneStateWorkflow<TimersState>)));
		}

		[TestMethod]
		public void FilePersistenceReloadsAfterRestartTest()
		{
			// Each run gets its own directory, which the outer finally deletes along with all its
			// files.
			string dir = Path.Combine(Path.GetTempPath(), "WorkflowReload" + Guid.NewGuid().ToString("N"));
			try
			{
				int workflowId;
				pegWFSvc.WorkflowService wfService = StartFileService(dir);
				try
				{
					workflowId = wfService.StartWorkflow(typeof(pegWfTestSvc.TestEventWorkflow));
					// The test waits until the workflow rests in StateCatchFirstEvent, so its file
					// holds that state when the service stops.
					WaitFor(wfService, workflowId, delegate(pegWFSvc.Workflow wf) { return wf.CurrentState == "StateCatchFirstEvent"; });
				}
				finally
				{
					wfService.Stop();
				}

				// The second service must load the workflow from its file; the first event then
				// moves it on to StateCatchSecondEvent.
				wfService = StartFileService(dir);
				try
				{
					wfService.GetService<pegWfTestSvc.TestDataExchangeService>().FireFirstEvent(
						new pegWfTestSvc.TestingEventArgs(workflowId, 1));
					WaitFor(wfService, workflowId, delegate(pegWFSvc.Workflow wf) { return wf.CurrentState == "StateCatchSecondEvent"; });
					// A new workflow must get an id other than the reloaded one, because Start
					// scans the files to choose the next id.
					Assert.AreNotEqual(workflowId, wfService.StartWorkflow(typeof(pegWfTestSvc.TestEventWorkflow)));
				}
				finally
				{
					wfService.Stop();
				}
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		private static pegWFSvc.WorkflowService StartFileService(string dir)
		{
			pegWFSvc.WorkflowService wfService = new pegWFSvc.WorkflowService();
			wfService.RegisterService(new pegFS.FilePersistenceService(dir));
			wfService.RegisterService(new pegWfTestSvc.TestDataExchangeService());
			wfService.RegisterWorkflow(typeof(pegWfTestSvc.TestEventWorkflow));
			wfService.Start();
			return wfService;
		}

		/// <summary> Registers the workflows, runs the first to completion and returns its exit code. </summary>
		private static int ExitCodeOf(params Type[] workflowTypes)
		{
			pegWFSvc.WorkflowService wfService = new pegWFSvc.WorkflowService();
			foreach (Type workflowType in workflowTypes)
			{
				wfService.RegisterWorkflow(workflowType);
			}
			wfService.Start();
			try
			{
				int workflowId = wfService.StartWorkflow(workflowTypes[0]);
				WaitFor(wfService, workflowId, delegate(pegWFSvc.Workflow wf) { return wf.HasCompleted; });
				using (pegWFSvc.WorkflowContext context = wfService.GetWorkflow(workflowId, true))
				{
					return context.Workflow.ExitCode;
				}
			}
			finally
			{
				wfService.Stop();
			}
		}

		private static void WaitFor(pegWFSvc.WorkflowService wfService, int workflowId, Predicate<pegWFSvc.Workflow> condition)
		{
			// 200 tries 50 ms apart give about 10 s before the assertion fails.
			for (int i = 0; i < 200; i++)
			{
				using (pegWFSvc.WorkflowContext context = wfService.GetWorkflow(workflowId, true))
				{
					if (condition(context.Workflow))
					{
						return;
					}
				}
				Thread.Sleep(50);
			}
			Assert.Fail("Workflow {0} did not reach the expected condition", workflowId);
		}
	}
}
