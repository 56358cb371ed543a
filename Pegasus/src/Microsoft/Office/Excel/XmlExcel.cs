/*
 * Loads SpreadsheetML worksheets from a file, stream or parsed document into a table keyed by
 * worksheet name, for lookup by name or position and for enumeration; the file and stream
 * overloads parse the XML and then hand it to Load(XmlDocument).
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace Pegasus.Microsoft.Office.Excel {
	public class XmlExcel : System.Collections.IEnumerable {
		public const string NAMESPACE_SPREADSHEET = "urn:schemas-microsoft-com:office:spreadsheet";

		Hashtable m_worksheets = new Hashtable();

		public XmlExcel() {
		}

		public int Count {
			get { return m_worksheets.Count; }
		}

		public XmlWorksheet this[int x] {
			get {
				// Position follows Hashtable enumeration order, not document order; a negative x
				// passes this check and returns null.
				if (m_worksheets.Count > x) {
					int index = 0;
					foreach (XmlWorksheet ws in m_worksheets.Values) {
						if (index == x)
							return ws;
						index++;
					}
				} else {
					throw new IndexOutOfRangeException("Index out of range");
				}
				return null;
			}
		}

		public XmlWorksheet this[string name] {
			get { return (XmlWorksheet)m_worksheets[name]; }
		}

		public void Load(string xmlFilename) {
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(xmlFilename);
			Load(doc);
		}

		public void Load(Stream xmlStream) {
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(xmlStream);
			Load(doc);
		}

		public void Load(XmlDocument xmlDocument) {
			XPathNavigator navi = xmlDocument.CreateNavigator();
			XPathNodeIterator iter = navi.SelectDescendants("Worksheet", NAMESPACE_SPREADSHEET, false);
			while (iter.MoveNext()) {
				XmlWorksheet sheet = new XmlWorksheet(iter.Current);
				// Add throws on a repeated sheet name, including one left from an earlier Load,
				// since the table is never cleared.
				m_worksheets.Add(sheet.Name, sheet);
			}
		}

		#region IEnumerable Members

		public IEnumerator GetEnumerator() {
			return m_worksheets.Values.GetEnumerator();
		}
		#endregion
	}
}
