/*
 * Checks that the ConfigurationSettingsEx section handler picks entries by host name, development
 * level and named set, and that it reports a loop of set includes. The test writes an application
 * config and a webenv.config into a fresh temporary directory, makes that the current directory,
 * and runs ReadSections inside a new AppDomain that uses the written config. ReadSections hands
 * its results back as strings stored with SetData, and the test reads them with GetData once the
 * callback returns. The finally block restores the current directory, unloads the domain and
 * removes the directory.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Pegasus.UnitTests.Configuration
{
    /// <summary>
    /// Unit test for ConfigurationSettingsEx, read through ConfigurationManager in an AppDomain whose
    /// application configuration file the test writes. The DevLevel comes from a webenv.config in the
    /// current directory, the last file the handler reads it from.
    /// </summary>
    [TestClass]
    public class ConfigurationSettingsExTest
    {
        /// <summary>
        /// This is a format string: {0} becomes the escaped machine name, so only the second
        /// machineConfig matches this host, and any other literal brace here would have to be
        /// doubled. The loop section has set a include b and b include a, which forces the
        /// include-cycle error.
        /// </summary>
        private const string Config =
            "<configuration><configSections>" +
            "<section name='settings' type='Pegasus.Configuration.ConfigurationSettingsEx, Pegasus.Library'/>" +
            "<section name='loop' type='Pegasus.Configuration.ConfigurationSettingsEx, Pegasus.Library'/>" +
            "</configSections>" +
            "<settings>" +
            "<add key='top' value='1'/>" +
            "<machineConfig hostname='no-such-host'><add key='host' value='other'/></machineConfig>" +
            "<machineConfig hostnameRegEx='^{0}$'><add key='host' value='this'/><include setname='shared'/></machineConfig>" +
            "<defaultMachineConfig><add key='host' value='default'/></defaultMachineConfig>" +
            "<devLevelConfig level='PROD'><add key='level' value='prod'/></devLevelConfig>" +
            "<devLevelConfig level='DEV'><add key='level' value='dev'/></devLevelConfig>" +
            "<setConfig setname='shared'><add key='shared' value='yes'/></setConfig>" +
            "</settings>" +
            "<loop>" +
            "<defaultMachineConfig><include setname='a'/></defaultMachineConfig>" +
            "<setConfig setname='a'><include setname='b'/></setConfig>" +
            "<setConfig setname='b'><include setname='a'/></setConfig>" +
            "</loop></configuration>";

        [TestMethod]
        public void SectionsByHostDevLevelAndSetTest()
        {
            string directory = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString() );
            string currentDirectory = Environment.CurrentDirectory;
            Directory.CreateDirectory( directory );
            AppDomain domain = null;
            try
            {
                string configFile = Path.Combine( directory, "app.config" );
                // Regex.Escape keeps a dot in the machine name from matching any character inside
                // the ^...$ pattern.
                File.WriteAllText( configFile, string.Format( Config, Regex.Escape( Environment.MachineName ) ) );
                File.WriteAllText( Path.Combine( directory, "webenv.config" ),
                    "<configuration><appSettings><add key='DevLevel' value='DEV'/></appSettings></configuration>" );
                // The current directory is process-wide, so the new domain sees it too; it must be
                // set before DoCallBack reads the sections.
                Environment.CurrentDirectory = directory;

                AppDomainSetup setup = new AppDomainSetup();
                // The new domain has to load this test assembly to run ReadSections, so its base
                // is that assembly's folder.
                setup.ApplicationBase = Path.GetDirectoryName( typeof( ConfigurationSettingsExTest ).Assembly.Location );
                setup.ConfigurationFile = configFile;
                domain = AppDomain.CreateDomain( "ConfigurationSettingsExTest", null, setup );
                domain.DoCallBack( ReadSections );

                // The expected order follows the order the keys are added: the top entry, this
                // host's entry with its included set, then the DEV entry. host=this shows the
                // default block is not used once a host matches.
                Assert.AreEqual( "top=1 host=this shared=yes level=dev", domain.GetData( "settings" ) );
                // If reading loop does not throw, no "loop" data is stored and this assertion
                // fails on null.
                StringAssert.Contains( (string) domain.GetData( "loop" ), "a --> b --> a" );
            }
            finally
            {
                Environment.CurrentDirectory = currentDirectory;
                if ( domain != null )
                {
                    // The domain is unloaded before the directory holding its config file is
                    // deleted.
                    AppDomain.Unload( domain );
                }
                Directory.Delete( directory, true );
            }
        }

        /// <summary> Runs in the test's AppDomain, as an application reads its sections. </summary>
        private static void ReadSections()
        {
            NameValueCollection settings = (NameValueCollection) ConfigurationManager.GetSection( "settings" );
            string pairs = "";
            // A NameValueCollection enumerates its keys in insertion order.
            foreach ( string key in settings )
            {
                pairs += " " + key + "=" + settings[key];
            }
            // Trim drops the space before the first pair; a plain string is stored so GetData can
            // read it from the test's domain.
            AppDomain.CurrentDomain.SetData( "settings", pairs.Trim() );
            try
            {
                ConfigurationManager.GetSection( "loop" );
            }
            catch ( ConfigurationErrorsException e )
            {
                AppDomain.CurrentDomain.SetData( "loop", e.ToString() );
            }
        }
    }
}
