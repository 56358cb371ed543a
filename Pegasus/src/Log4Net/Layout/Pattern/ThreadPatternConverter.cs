/*
 * Writes the name of the thread that raised each logging event into the pattern layout's output
 * text, unchanged.
 */
#region Using Directives

using System;
using System.IO;
using Pegasus.Log4Net.Core;
using log4net.Core;

#endregion

namespace Pegasus.Log4Net.Layout.Pattern 
{
	internal sealed class ThreadPatternConverter : PatternLayoutConverter
	{				
		protected override void Convert(TextWriter writer, LoggingEvent loggingEvent) 
		{
			writer.Write(loggingEvent.ThreadName);
		}
	}
}
