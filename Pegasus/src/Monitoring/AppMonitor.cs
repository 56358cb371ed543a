#region Using Directives

using System;
using System.Collections;
using System.Diagnostics;

using System.Configuration;
using System.Messaging;
using System.Net;

using Pegasus.Common;
using Pegasus.Diagnostics;

#endregion

namespace Pegasus.Monitoring
{
	/// <summary>
	/// Application Monitor helps with monitoring applications.
	/// </summary>
	[Obsolete("Use the Monitor.Application.dll", true)]
	public sealed class AppMonitor
	{
		//
		// Message Columns
		//

		/// <summary>
		/// Represents the names of the columns in messages.
		/// </summary>
		public class TableNames
		{
			/// <summary>
			/// Agent Device Specifier
			/// </summary>
			public const string AgentDeviceId = "AgentDeviceId";

			/// <summary>
			/// Call Context Specifier
			/// </summary>
			public const string CallContextId = "CallContextId";

			/// <summary>
			/// Date stamp
			/// </summary>
			public const string DateUTC = "DateUTC";

			/// <summary>
			/// Device Specifier
			/// </summary>
			public const string DeviceId = "DeviceId";

			/// <summary>
			/// Exception.ToString
			/// </summary>
			public const string ExceptionString = "ExceptionString";

			/// <summary>
			/// Exception.Type.FullName
			/// </summary>
			public const string ExceptionType = "ExceptionType";

			/// <summary>
			/// Http Status Code
			/// </summary>
			public const string HttpStatusCode = "HttpStatusCode";

			/// <summary>
			/// Machine name
			/// </summary>
			public const string MachineName = "MachineName";

			/// <summary>
			/// Message
			/// </summary>
			public const string Message = "Message";

			/// <summary>
			/// Metric Identifier
			/// </summary>
			public const string MetricId = "MetricId";

			/// <summary>
			/// SoftwareId
			/// </summary>
			public const string SoftwareId = "SoftwareId";

			/// <summary>
			/// Source methoid
			/// </summary>
			public const string SourceMethod = "SourceMethod";

			/// <summary>
			/// Metric
			/// </summary>
			public const string Value = "Value";
		}

		//
		// Message Labels
		//
		
		/// <summary>
		/// Messsage Label Names
		/// </summary>
		public class MessageLabelNames
		{
			/// <summary>
			/// Application Exception
			/// </summary>
			public const string AppException = "AppException";

			/// <summary>
			/// Application Metric
			/// </summary>
			public const string AppMetric = "AppMetric";

			/// <summary>
			/// Metric Web Pages
			/// </summary>
			public const string MetricWebPages = "MetricWebPages";
		}

		//
		// Fields
		//

		static private Guid					 s_softwareId;

		static private AppMonitorUnhandledExceptions   s_exceptions;
		static private bool				 s_sendMessages;
		static private MessageQueue			 s_queue;
		static private TraceSwitchEx			 traceSwitch;
		static private StatusManager			 s_statusManager;

		//
		// Constructors
		//

		static AppMonitor()
		{
			s_softwareId			= Guid.Empty;
			s_exceptions			= null;
			s_sendMessages			= true;
			s_queue					= null;
			s_statusManager			= null;
			// The trace switch is created before OpenMessageQueue runs, because opening the queue
			// writes trace output through it.
			traceSwitch				= TraceSwitchEx.AllocateTraceSwitch("Pegasus.Monitoring.AppMonitor","Application Monitoring Class");
			s_exceptions			= new AppMonitorUnhandledExceptions();
			OpenMessageQueue();
		}

		//
		// Interface
		//
		private AppMonitor()
		{
		}

		/// <summary>
		/// Gets or sets the software identifier for this software.
		/// </summary>
		static public Guid SoftwareId
		{
			get { return s_softwareId; }
			set { s_softwareId = value; }
		}

		/// <summary>
		/// Registers an application status interface, so that this AppDomain can 
		/// be monitored for health.
		/// </summary>
		/// <param name="applicationStatus">Object that inherits IApplicationStatus.</param>
		static public void RegisterApplicationStatus(IApplicationStatus applicationStatus)
		{
			ParamCode.AssertNotNull(applicationStatus,"applicationStatus");
			// Only one status interface is allowed per AppDomain. A second registration throws
			// until UnregisterApplicationStatus clears the first.
			if (s_statusManager==null)
			{
				s_statusManager = new StatusManager(applicationStatus);
			}
			else
			{
				throw new ArgumentException("An interface has already been registered for this AppDomain.","applicationStatus");
			}
		}

		/// <summary>
		/// Unregisters an application status interface.
		/// </summary>
		static public void UnregisterApplicationStatus()
		{
			if (s_statusManager!=null) s_statusManager = null;
		}

		/// <summary>
		/// Sends integer metrics to the application monitoring services.
		/// </summary>
		/// <param name="metricId">The metric identifier.</param>
		/// <param name="value">The metric value.</param>
		static public void Metric(Guid metricId, int value)
		{
			ParamCode.AssertNotEmpty(metricId,"metricId");
			// Every overload sends Value as a double. Longs above 2^53 lose precision, so
			// 9007199254740993 is sent as 9007199254740992.
			SendMetric(metricId,Convert.ToDouble(value));
		}

		/// <summary>
		/// Sends long integer metrics to the application monitoring services.
		/// </summary>
		/// <param name="metricId">The metric identifier.</param>
		/// <param name="value">The metric value.</param>
		static public void Metric(Guid metricId, long value)
		{
			ParamCode.AssertNotEmpty(metricId,"metricId");
			SendMetric(metricId,Convert.ToDouble(value));
		}
		
		/// <summary>
		/// Sends double metrics to the application monitoring services.
		/// </summary>
		/// <param name="metricId">The metric identifier.</param>
		/// <param name="value">The metric value.</param>
		static public void Metric(Guid metricId, double value)
		{
			ParamCode.AssertNotEmpty(metricId,"metricId");
			SendMetric(metricId,value);
		}

		/// <summary>
		/// Sends Web Page metrics to the application monitoring services.
		/// </summary>
		/// <param name="metricId">The metric identifier.</param>
		/// <param name="dateUTC">The event time.</param>
		/// <param name="deviceId">The device identifier.</param>
		/// <param name="agentId">The agent identifier.</param>
		/// <param name="seconds">The time to transfer the web page.</param>
		/// <param name="httpStatusCode">The HTTP status code for the request.</param>
		static public void MetricWebPages(Guid metricId, DateTime dateUTC, Guid deviceId, Guid agentId, double seconds, int httpStatusCode)
		{
			if (CheckReadyToSend())
			{
				// Unlike SendMetric, this message carries the caller's event time and device ids,
				// and no machine name.
				Hashtable table = new Hashtable();
				table[TableNames.SoftwareId]	= s_softwareId;
				table[TableNames.MetricId]		= metricId;
				table[TableNames.DateUTC]		= dateUTC;
				table[TableNames.DeviceId]		= deviceId;
				table[TableNames.AgentDeviceId]	= agentId;
				table[TableNames.Value]			= seconds;
				table[TableNames.HttpStatusCode] = httpStatusCode;
				SendMessage(table,MessageLabelNames.MetricWebPages);
			}
		}

		/// <summary>
		/// Sends an exception to the application monitoring services.
		/// </summary>
		/// <param name="e">The exception.</param>
		static public void Exception(Exception e)
		{
			ParamCode.AssertNotNull(e,"e");
			SendException(e,null,null);
		}

		/// <summary>
		/// Sends an exception to the application monitoring services.
		/// </summary>
		/// <param name="e">The exception.</param>
		/// <param name="message">The message.</param>
		/// <param name="args">The message arguments.</param>
		static public void Exception(Exception e, string message, params object[] args)
		{
			ParamCode.AssertNotNull(e,"e");
			SendException(e,message,args);
		}

		/// <summary>
		/// Reserved for sending an alert; currently does nothing.
		/// </summary>
		/// <param name="alertId">The alert identifier.</param>
		static public void Alert(Guid alertId)
		{
		}

		/// <summary>
		/// Reserved for sending an alert; currently does nothing.
		/// </summary>
		/// <param name="alertId">The alert identifier.</param>
		/// <param name="message">The message.</param>
		/// <param name="args">The message arguments.</param>
		static public void Alert(Guid alertId, string message, params object[] args)
		{
		}

		//
		// Internal
		//
	
		static private void SendMetric(Guid metricId, double value)
		{
			if (CheckReadyToSend())
			{
				Hashtable table = new Hashtable();
				table[TableNames.SoftwareId]	= s_softwareId;
				table[TableNames.MetricId]		= metricId;
				table[TableNames.DateUTC]		= DateTime.UtcNow;
				table[TableNames.MachineName]	= Environment.MachineName;
				table[TableNames.Value]			= value;
				SendMessage(table,MessageLabelNames.AppMetric);
			}
		}

		static private void SendException(Exception e, string message, params object[] args)
		{
			if (CheckReadyToSend())
			{
				Hashtable table = new Hashtable();
				table[TableNames.SoftwareId]     = s_softwareId;
				table[TableNames.DateUTC]        = DateTime.UtcNow;
				table[TableNames.MachineName]    = Environment.MachineName;
				// The message is formatted only when both message and args are non-null. Otherwise
				// it is stored as given, which may be null.
				table[TableNames.Message]        = (message != null && args != null) ? string.Format(message,args) : message;
				// Frame 0 is SendException and frame 1 is the public Exception overload, so frame
				// 2 is the code that called AppMonitor.Exception. Calling SendException from any
				// other depth shifts this.
				table[TableNames.SourceMethod]   = TraceDumper.GetCallingMethod(new StackFrame(2,true));
				table[TableNames.ExceptionType]  = e.GetType().FullName;
				table[TableNames.ExceptionString] = TraceDumper.BuildDumpException(3,e,message,args);
				SendMessage(table,MessageLabelNames.AppException);
			}
		}

		static void SendMessage(Hashtable table, string messageLabel)
		{
			try
			{
				// The Hashtable is serialized by the BinaryMessageFormatter set when the queue was
				// opened, so every value put in it must be binary-serializable.
				s_queue.Send(table,messageLabel);
			}
			catch (Exception e)
			{
				// Send failures are only traced, so reporting a metric or exception never throws
				// into the caller.
				TraceCode.ExceptionIf(traceSwitch.TraceError,e,"Exception sending message");
			}
		}

		static private void OpenMessageQueue()
		{
			// Only send messages in the programmer deployment environment
			s_sendMessages = false;
			string envDev = ConfigurationSettings.AppSettings["DeploymentEnvironment"];
			if (envDev != null && envDev == "Programmer")
			{
				s_sendMessages = true;
			}
			// If debug or live, don't send messages
			if (!s_sendMessages) return;
			// Open the queue
			try
			{
				IPHostEntry ipEntry = Dns.GetHostByName("queue.monitor.example");
				// Only the first resolved address is used. A failed lookup or an empty list throws
				// and is caught below.
				IPAddress ipAddress = ipEntry.AddressList[0];
				string path = String.Format("FORMATNAME:DIRECT=TCP:{0}\\private$\\monitoring",ipAddress.ToString());
				TraceCode.WriteLineIf(traceSwitch.TraceInfo,"Opening queue {0}",path);
				// Set up before it is shared, so another thread never sends on a half-set queue.
				MessageQueue queue = new MessageQueue(path);
				queue.Formatter			= new BinaryMessageFormatter();
				queue.DefaultPropertiesToSend.Priority			= MessagePriority.Normal;
				// Messages that cannot reach the queue within 5 minutes, or are not received
				// within 24 hours, expire.
				queue.DefaultPropertiesToSend.TimeToReachQueue	= TimeSpan.FromMinutes(5);
				queue.DefaultPropertiesToSend.TimeToBeReceived	= TimeSpan.FromHours(24);
				s_queue = queue;
			}
			catch (Exception e)
			{
				// Leaving the queue null makes CheckReadyToSend try to open it again on the next
				// send.
				s_queue = null;
				TraceCode.ExceptionIf(traceSwitch.TraceError,e,"Exception opening message queue");
			}
		}

		private static bool CheckReadyToSend()
		{
			// An empty SoftwareId throws even when sending is off, so SoftwareId must be set
			// before any metric or exception call in every environment.
			if (s_softwareId==Guid.Empty) throw new ArgumentException("Application Id has not been set.");
			if (!s_sendMessages) return false;
			// While the queue stays unavailable, every send repeats the DNS lookup and the open
			// attempt.
			if (s_queue==null) OpenMessageQueue();
			if (s_queue==null) return false;
			return true;
		}

	}
}
