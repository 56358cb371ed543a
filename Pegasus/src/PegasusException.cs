#region Namespaces

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Pegasus.Diagnostics;

#endregion

namespace Pegasus {
	/// <summary>
	///		The default exception for Pegasus.
	/// </summary>
	[Serializable]
	public class PegasusException : Exception {
		#region Methods

		/// <summary>
		/// Initializes a new instance of the System.Exception class.
		/// </summary>
		public PegasusException() { }

		/// <summary>
		/// Initializes a new instance of the System.Exception class with a specified
		/// error message.
		/// </summary>
		/// <param name="message">
		///		The message that describes the error.
		/// </param>
		public PegasusException(string message, params object[] args) : base(string.Format(message, args)) {
			// The base constructor formats first, so a null message or args throws from
			// string.Format before these checks run. Literal braces in the message must be
			// doubled.
			ParamCode.AssertNotEmpty(message, "message");
            ParamCode.AssertNotNull(args, "args");
		}

		/// <summary>
		/// Initializes a new instance of the System.Exception class with serialized
		/// data.
		/// </summary>
		/// <param name="info">
		///		The System.Runtime.Serialization.SerializationInfo that holds the serialized
		///		object data about the exception being thrown.
		///	</param>
		/// <param name="context">
		///		The System.Runtime.Serialization.StreamingContext that contains contextual
		///		information about the source or destination.
		/// </param>
		protected PegasusException(SerializationInfo info, StreamingContext context) : base(info, context) {
			ParamCode.AssertNotNull(info, "info");
			ParamCode.AssertNotNull(context, "context");
		}

		/// <summary>
		///		Initializes a new instance of the System.Exception class with a specified error message and
		///		a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="innerException">
		///		The exception that is the cause of the current exception. If the
		///		innerException parameter is not a null reference, the current exception is
		///		raised in a catch block that handles the inner exception.
		/// </param>
		/// <param name="message">
		///		The message that describes the error.
		/// </param>
		/// <param name="args">
		///		Array of objects to write using format.
		/// </param>
		public PegasusException(Exception innerException, string message, params object[] args) : base(string.Format(message, args), innerException) {
			// This overload requires a cause; use the other one when there is none.
			ParamCode.AssertNotNull(innerException, "innerException");
			ParamCode.AssertNotEmpty(message, "message");
            ParamCode.AssertNotNull(args, "args");
		}

		#endregion
	}

	/// <summary>
	///		The default exception list for Pegasus.
	/// </summary>
	[Serializable]
	public class PegasusExceptionList : PegasusException {
		#region Properties

		/// <summary>
		///		Gets the number of exceptions in the original list.
		/// </summary>
		public int Count {
			// Counts only exceptions added through AddException; PrimaryException is not included.
			get { return m_exceptionList.Count; }
		}

		/// <summary>
		///		Gets or set the primary exception for this exception list.
		/// </summary>
		public Exception PrimaryException {
			// GetObjectData does not write this value, so it is null after deserialization.
			get { return m_primaryException; }
			set { m_primaryException = value; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Initializes a new instance of the PegasusExceptionList class.
		/// </summary>
		public PegasusExceptionList() { }

		/// <summary>
		/// Initializes a new instance of the PegasusExceptionList class with a specified
		/// error message.
		/// </summary>
		/// <param name="message">
		///		The message that describes the error.
		/// </param>
		public PegasusExceptionList(string message, params object[] args) : base(message, args) {
			ParamCode.AssertNotEmpty(message, "message");
            ParamCode.AssertNotNull(args, "args");
		}

		/// <summary>
		/// Initializes a new instance of the PegasusExceptionList class with serialized
		/// data.
		/// </summary>
		/// <param name="info">
		///		The System.Runtime.Serialization.SerializationInfo that holds the serialized
		///		object data about the exception being thrown.
		///	</param>
		/// <param name="context">
		///		The System.Runtime.Serialization.StreamingContext that contains contextual
		///		information about the source or destination.
		/// </param>
		protected PegasusExceptionList(SerializationInfo info, StreamingContext context) : base(info, context) {
			ParamCode.AssertNotNull(info, "info");
			ParamCode.AssertNotNull(context, "context");

			// The key must match the one written in GetObjectData.
			m_exceptionList = (List<Exception>)info.GetValue("ExceptionList", typeof(List<Exception>));
		}

		/// <summary>
		///		When overridden in a derived class, sets the  System.Runtime.Serialization.SerializationInfo
		///		with information about the exception.
		/// </summary>
		/// <param name="info">
		///		The System.Runtime.Serialization.SerializationInfo that holds the serialized
		///		object data about the exception being thrown.
		///	</param>
		/// <param name="context">
		///		The System.Runtime.Serialization.StreamingContext that contains contextual
		///		information about the source or destination.
		/// </param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			ParamCode.AssertNotNull(info, "info");
			ParamCode.AssertNotNull(context, "context");

			// The base class stores its own fields first; the list is added under a separate key.
			base.GetObjectData(info, context);

			info.AddValue("ExceptionList", m_exceptionList);
		}

		/// <summary>
		///		Adds an exception to the list of exceptions.
		/// </summary>
		/// <param name="e">
		///		Exception to be added to the list.
		/// </param>
		public void AddException(Exception e) {
			ParamCode.AssertNotNull(e, "e");

			m_exceptionList.Add(e);
		}

		#endregion

		#region Members

		private Exception m_primaryException;
		/// <summary>
		/// The parameterless and message constructors leave the list empty.
		/// </summary>
		private List<Exception> m_exceptionList = new List<Exception>();

		#endregion
	}
}
