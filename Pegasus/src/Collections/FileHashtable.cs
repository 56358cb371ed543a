using System;
using System.IO;
using System.Runtime.Serialization;

namespace Pegasus.Collections
{
	/// <summary>
	///		Hashtable that stores its contents in a file.
	/// </summary>
	[Serializable()]
	[Obsolete("Use the Generic class Pegasus.Collections.Generic.DictionaryAppData", false)]
	public class FileHashtable : StreamHashtable
	{
		/// <summary>
		/// The filename is not serialized, so an instance made through the deserialization
		/// constructor returns null from Filename.
		/// </summary>
		[NonSerialized()]
		private String m_filename;

		/// <summary>
		///		Initializes a new instance of the FileHashtable class 
		///		that is serializable and using the specified SerializationInfo and StreamingContext. 
		/// </summary>
		/// <param name="info">An object that holds all the data needed to serialize or deserialize the current FileHashtable object.</param>
		/// <param name="context">Describes the source and destination of the serialized stream specified by info.</param>
		protected FileHashtable(SerializationInfo info,StreamingContext context) : base(info,context)
		{
		}

		/// <summary>
		///		Initializes a new instance of the FileHashtable class 
		///		that is serializable and stores its information to 
		///		the file path passed into the constructor.
		/// </summary>
		/// <param name="filename">The path of and filename associated with the hashtable.</param>
		public FileHashtable(String filename) : base(File.Open(filename, FileMode.OpenOrCreate))
		{
			// File.Open with OpenOrCreate runs before this line, so a missing file is created
			// empty and handed to the base class as a stream.
			m_filename = filename;
		}

		/// <summary>
		///		Returns the path and filename that this hashtable has been assigned.
		/// </summary>
		public String Filename
		{
			get { return m_filename; }
		}
	}
}
