/*
 * A workflow that checks its startup arguments before passing them on, then runs the single
 * StateStartAndEnd state, completing with exit code 10. StartWorkflow with anything other than an
 * int and a string fails in SetStartupArgs.
 */
namespace Pegasus.UnitTests.Workflow.Service.Workflows
{
	using pegDiag = Pegasus.Diagnostics;
	using pegWFSer = Pegasus.Workflow.Service;
	using pegXmlSer = Pegasus.Xml.Serialization;

	public class TestStartupWorkflow : pegWFSer.Workflow
	{
		public TestStartupWorkflow()
			: base( "TestEventWorkflow" )
		{}

		public override void SetStartupArgs(object[] args)
		{
			// Checks run in order: a null array fails first, then the length must be exactly 2,
			// then the type of each element.
			pegDiag.ParamCode.AssertNotNull(args, "args");
			pegDiag.ParamCode.Assert(args.Length == 2, "args",
				"Wrong number of args");
			pegDiag.ParamCode.Assert(args[0] is int, "args[ 0 ]",
				"Wrong type for argument 0");
			pegDiag.ParamCode.Assert(args[1] is string, "args[ 1 ]",
				"Wrong type for argument 1");

			base.SetStartupArgs(args);
		}

		public override void RegisterStates()
		{
			StateStartAndEnd stateStartAndEnd = new StateStartAndEnd();
			this.RegisterState(stateStartAndEnd);
			// Using the state's Name keeps the initial state matched to the name the state gave
			// its base constructor.
			this.SetInitialState(stateStartAndEnd.Name);
		}
	}
}
