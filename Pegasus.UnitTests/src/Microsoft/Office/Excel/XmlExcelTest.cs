/*
 * Loads a two-sheet SpreadsheetML workbook from a stream and checks that XmlExcel counts both
 * sheets, keeps their names, and returns the same sheet object by name as by index.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Microsoft.Office.Excel;

namespace Pegasus.UnitTests.Microsoft.Office.Excel
{
    /// <summary> Unit test for XmlExcel reading a SpreadsheetML 2003 workbook. </summary>
    [TestClass]
    public class XmlExcelTest
    {
        /// <summary>
        /// The second sheet has an empty Table, so a sheet with no rows must still be counted.
        /// </summary>
        private const string Workbook =
            "<?xml version='1.0'?><?mso-application progid='Excel.Sheet'?>" +
            "<Workbook xmlns='urn:schemas-microsoft-com:office:spreadsheet' xmlns:ss='urn:schemas-microsoft-com:office:spreadsheet'>" +
            "<Worksheet ss:Name='First'><Table><Row><Cell><Data ss:Type='String'>a</Data></Cell></Row></Table></Worksheet>" +
            "<Worksheet ss:Name='Second'><Table/></Worksheet>" +
            "</Workbook>";

        [TestMethod]
        public void LoadFromStreamTest()
        {
            XmlExcel excel = new XmlExcel();
            using ( Stream stream = new MemoryStream( Encoding.UTF8.GetBytes( Workbook ) ) )
            {
                // The stream is disposed right after Load, so the assertions rely only on what was
                // read during the call.
                excel.Load( stream );
            }

            Assert.AreEqual( 2, excel.Count );
            Assert.AreEqual( "First", excel["First"].Name );
            Assert.AreEqual( "Second", excel["Second"].Name );
            // Looking up a sheet by its own name must give the very object the index returns.
            Assert.AreSame( excel[excel[0].Name], excel[0] );
            Assert.AreSame( excel[excel[1].Name], excel[1] );
            Assert.AreNotSame( excel[0], excel[1] );
        }
    }
}
