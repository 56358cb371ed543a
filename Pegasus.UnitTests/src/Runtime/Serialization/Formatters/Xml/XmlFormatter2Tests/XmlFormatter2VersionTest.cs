using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Runtime.Serialization.Formatters.Xml;

namespace Pegasus.UnitTests.Runtime.Serialization.Formatters.Xml.XmlFormatter2Tests
{
    /// <summary>
    /// Summary description for XmlFormatter2VersionTest
    /// </summary>
    [TestClass]
    public class XmlFormatter2VersionTest
    {
        #region "Standart VS code"
        public XmlFormatter2VersionTest()
        {
        }

        private TestContext m_testContextInstance;

        /// <summary>
        ///Gets or sets the test context which provides
        ///information about and functionality for the current test run.
        ///</summary>
        public TestContext TestContext
        {
            get
            {
                return m_testContextInstance;
            }
            set
            {
                m_testContextInstance = value;
            }
        }
        #endregion

        public void BackwardsVersionTest()
        {
        }
    }
}
