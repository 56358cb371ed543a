/*
 * Tests the ParamCode guard methods Assert, AssertNull, AssertNotNull and AssertNotEmpty, both
 * without and with a message format and arguments. Each test first calls the guard with a passing
 * value, which must not throw. It then calls the guard with a failing value inside a try block.
 * The test returns only if it catches an ArgumentException whose message contains the parameter
 * name, the calling test method's name and, for the format overloads, the fully formatted message.
 * Any other outcome, whether no exception, a different exception type or a message missing a part,
 * ends in an exception that fails the test.
 */
using System;
using Pegasus.Diagnostics;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Pegasus.UnitTests.Diagnostics
{
    /// <summary> Unit test for ParamCode class. </summary>
    [TestClass]
    public class ParamCodeTest
    {
        #region Constructor

        /// <summary> Class constructor. </summary>
        public ParamCodeTest()
        {
            // Builds the text that the format overloads must embed: "TheMessage TheString 123 "
            // followed by the string form of MessageArg3. MessageArg3's field initializer runs
            // before this body, so the field is already set here.
            m_messageWithParams = string.Format( MessageFormat, MessageArg1, MessageArg2, MessageArg3 );
        }

        #endregion

        #region Methods

        [TestMethod]
        public void ParamCodeAssertTest1()
        {
            // The passing call must return quietly, because an exception here escapes the test and
            // fails it.
            ParamCode.Assert( true, ParameterName );
            
            try
            {
                ParamCode.Assert( false, ParameterName );
            }
            catch ( ArgumentException e )
            {
                // The test method's name is matched as a literal, so renaming the method means
                // changing this string too. A message missing either part falls through to the
                // failure below.
                if ( e.Message.Contains( ParameterName ) && e.Message.Contains( "ParamCodeAssertTest1" ) )
                {
                    return;
                }
            }
            // Reached when Assert did not throw, or threw an ArgumentException whose message was
            // wrong.
            throw new Exception( TestFailedExceptionTest );
        }

        [TestMethod]
        public void ParamCodeAssertTest2()
        {
            ParamCode.Assert( true, ParameterName, MessageFormat, MessageArg1, MessageArg2, MessageArg3 );

            try
            {
                ParamCode.Assert( false, ParameterName, MessageFormat, MessageArg1, MessageArg2, MessageArg3 );
            }
            catch ( ArgumentException e )
            {
                // Beyond the two names, the message must contain the whole formatted text, so all
                // three arguments must have been substituted into MessageFormat.
                if ( e.Message.Contains( ParameterName ) && e.Message.Contains( "ParamCodeAssertTest2" ) && e.Message.Contains( this.m_messageWithParams ) )
                {
                    return;
                }
            }
            throw new Exception( TestFailedExceptionTest );
        }

        [TestMethod]
        public void ParamCodeAssertNullTest1()
        {
            // The cast types the null as object, so the object overload is the one exercised.
            ParamCode.AssertNull( ( object ) null, ParameterName );

            try
            {
                // A non-null object is the failing input for AssertNull.
                ParamCode.AssertNull( new object(), ParameterName );
            }
            catch ( ArgumentException e )
            {
                if ( e.Message.Contains( ParameterName ) && e.Message.Contains( "ParamCodeAssertNullTest1" ) )
                {
                    return;
                }
            }
            throw new Exception( TestFailedExceptionTest );
        }

        [TestMethod]
        public void ParamCodeAssertNullTest2()
        {
            ParamCode.AssertNull( ( object ) null, ParameterName, MessageFormat, MessageArg1, MessageArg2, MessageArg3 );

            try
            {
                ParamCode.AssertNull( new object(), ParameterName, MessageFormat, MessageArg1, MessageArg2, MessageArg3 );
            }
            catch ( ArgumentException e )
            {
                if ( e.Message.Contains( ParameterName ) && e.Message.Contains( "ParamCodeAssertNullTest2" ) && e.Message.Contains( this.m_messageWithParams ) )
                {
                    return;
                }
            }
            throw new Exception( TestFailedExceptionTest );
        }

        [TestMethod]
        public void ParamCodeAssertNotNullTest1()
        {
            ParamCode.AssertNotNull( new object(), ParameterName );

            try
            {
                // Null is the failing input for AssertNotNull.
                ParamCode.AssertNotNull( ( object ) null, ParameterName );
            }
            catch ( ArgumentException e )
            {
                if ( e.Message.Contains( ParameterName ) && e.Message.Contains( "ParamCodeAssertNotNullTest1" ) )
                {
                    return;
                }
            }
            throw new Exception( TestFailedExceptionTest );
        }

        [TestMethod]
        public void ParamCodeAssertNotNullTest2()
        {
            ParamCode.AssertNotNull( new object(), ParameterName, MessageFormat, MessageArg1, MessageArg2, MessageArg3 );
            try
            {
                ParamCode.AssertNotNull( ( object ) null, ParameterName, MessageFormat, MessageArg1, MessageArg2, MessageArg3 );
            }
            catch ( ArgumentException e )
            {
                if ( e.Message.Contains( ParameterName ) && e.Message.Contains( "ParamCodeAssertNotNullTest2" ) && e.Message.Contains( this.m_messageWithParams ) )
                {
                    return;
                }
            }
            throw new Exception( TestFailedExceptionTest );
        }

        [TestMethod]
        public void ParamCodeAssertNotEmptyStringTest1()
        {
            ParamCode.AssertNotEmpty( "test", ParameterName );
            try
            {
                // string.Empty is the failing input here, and the next test covers null.
                ParamCode.AssertNotEmpty( string.Empty, ParameterName );
            }
            catch ( ArgumentException e )
            {
                if ( e.Message.Contains( ParameterName ) && e.Message.Contains( "ParamCodeAssertNotEmptyStringTest1" ) )
                {
                    return;
                }
            }
            throw new Exception( TestFailedExceptionTest );
        }

        [TestMethod]
        public void ParamCodeAssertNotEmptyStringTest2()
        {
            ParamCode.AssertNotEmpty( "test", ParameterName );

            try
            {
                // A typed null variable picks the string overload. The test requires null to be
                // rejected just as an empty string is.
                string s = null;
                ParamCode.AssertNotEmpty( s, ParameterName );
            }
            catch ( ArgumentException e )
            {
                if ( e.Message.Contains( ParameterName ) && e.Message.Contains( "ParamCodeAssertNotEmptyStringTest2" ) )
                {
                    return;
                }
            }
            throw new Exception( TestFailedExceptionTest );
        }

        [TestMethod]
        public void ParamCodeAssertNotEmptyStringTest3()
        {
            ParamCode.AssertNotEmpty( "test", ParameterName, MessageFormat, MessageArg1, MessageArg2, MessageArg3 );
            try
            {
                ParamCode.AssertNotEmpty( string.Empty, ParameterName, MessageFormat, MessageArg1, MessageArg2, MessageArg3 );
            }
            catch ( ArgumentException e )
            {
                // Same three-part message check as the other format tests, here applied to an
                // empty string.
                if ( e.Message.Contains( ParameterName ) && e.Message.Contains( "ParamCodeAssertNotEmptyStringTest3" ) && e.Message.Contains( this.m_messageWithParams ) )
                {
                    return;
                }
            }
            throw new Exception( TestFailedExceptionTest );
        }

        [TestMethod]
        public void ParamCodeAssertNotEmptyStringTest4()
        {
            ParamCode.AssertNotEmpty( "test", ParameterName, MessageFormat, MessageArg1, MessageArg2, MessageArg3 );

            try
            {
                string s = null;
                // Null combined with the format overload must also produce the formatted message.
                ParamCode.AssertNotEmpty( s, ParameterName, MessageFormat, MessageArg1, MessageArg2, MessageArg3 );
            }
            catch ( ArgumentException e )
            {
                if ( e.Message.Contains( ParameterName ) && e.Message.Contains( "ParamCodeAssertNotEmptyStringTest4" ) && e.Message.Contains( this.m_messageWithParams ) )
                {
                    return;
                }
            }
            throw new Exception( TestFailedExceptionTest );
        }

        #endregion

        /// <summary> Gets or sets the test context which provides information about and functionality for the current test run. </summary>
        public TestContext TestContext
        {
            // The MSTest runner assigns this before running tests, and no test here reads it.
            get
            {
                return m_testContextInstance;
            }

            set
            {
                m_testContextInstance = value;
            }
        }

        #region Fields

        private const string ParameterName = "ParameterName";
        private TestContext m_testContextInstance;

        #endregion
        private string m_messageWithParams;
        /// <summary>
        /// A Guid cannot be const, so this is a readonly instance field. An instance field
        /// initializer cannot read another instance field, which is why m_messageWithParams is
        /// built in the constructor.
        /// </summary>
        private readonly Guid MessageArg3 = Guid.Empty;

        /// <summary>
        /// Message of the exception thrown when a failing call does not yield the expected
        /// ArgumentException.
        /// </summary>
        private const string TestFailedExceptionTest = "Assert failed to act correctly";
        private const string MessageFormat = "TheMessage {0} {1} {2}";
        private const string MessageArg1 = "TheString";
        /// <summary>
        /// Together with MessageArg1 and MessageArg3, this fills the three placeholders of
        /// MessageFormat in order.
        /// </summary>
        private const int MessageArg2 = 123;
    }
}
