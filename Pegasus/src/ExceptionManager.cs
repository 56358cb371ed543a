/*
 * Subscribes to an application domain's UnhandledException event when constructed, and shows each
 * unhandled exception it reports in an error box titled "[Unhandled Exception]".
 */
using Pegasus.Windows.Forms;
using System;
using Pegasus.Diagnostics;

namespace Pegasus
{
	public class ExceptionManager
	{
		private AppDomain m_appDomain;

		public ExceptionManager(AppDomain domain)
		{
			ParamCode.AssertNotNull(domain,"domain");

			m_appDomain=domain;
			// Each instance constructed adds its own handler, so two instances on one domain show
			// two boxes.
			m_appDomain.UnhandledException+=new UnhandledExceptionEventHandler(AppDomain_UnhandledException);
		}

		private void AppDomain_UnhandledException(Object sender,UnhandledExceptionEventArgs args)
		{
			ParamCode.AssertNotNull(sender,"sender");
			ParamCode.AssertNotNull(args,"args");
			ParamCode.AssertNotNull(args.ExceptionObject,"args.ExceptionObject");

			MsgBox.ErrorBox("[Unhandled Exception]",(Exception)(args.ExceptionObject));
		}
	}
}
