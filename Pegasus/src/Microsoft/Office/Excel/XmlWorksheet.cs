using System;
using System.Xml.XPath;

namespace Pegasus.Microsoft.Office.Excel {
	/// <summary>
	/// A worksheet of a SpreadsheetML workbook read by XmlExcel.
	/// </summary>
	public class XmlWorksheet {
		XPathNavigator m_navigator;

		/// <summary>
		/// Initializes a new instance of the XmlWorksheet class on the worksheet's element.
		/// </summary>
		public XmlWorksheet(XPathNavigator worksheet) {
			// The iterator that hands over the navigator moves it on, so a clone is kept.
			m_navigator = worksheet.Clone();
		}

		/// <summary>
		/// The worksheet's name (its ss:Name attribute).
		/// </summary>
		public string Name {
			get { return m_navigator.GetAttribute("Name", XmlExcel.NAMESPACE_SPREADSHEET); }
		}
	}
}
