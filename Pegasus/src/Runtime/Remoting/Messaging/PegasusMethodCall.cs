using System;
using System.Reflection;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization.Formatters;
using Pegasus.Diagnostics;
using Pegasus.Runtime.Serialization;

namespace Pegasus.Runtime.Remoting.Messaging
{
    /// <summary>
    /// This class serializes a call context and all of it's arguments
    /// using the ObjectSerializationBinder to perform type resolution.
    /// </summary>
    /// <remarks>This class is based on the Microsoft class
    /// System.Runtime.Remoting.Messaging.MethodCall
    /// </remarks>
    [Serializable]
    internal class PegasusMethodCall : IMethodCallMessage, IMethodReturnMessage, ISerializable
    {
        /// <summary>
        /// Copied into a new Hashtable, so later changes to the source message's properties do not
        /// show here.
        /// </summary>
        private System.Collections.IDictionary m_properties;
        
        /// <summary>
        /// Empty arrays rather than null, so the count properties and the serializer work for
        /// messages that are not method messages.
        /// </summary>
        private object[] m_inArgs = new object[0];
        
        private string[] m_inArgsNames = new string[0];
        
        private object[] m_args = new object[0];
        
        private string[] m_argsNames = new string[0];
        
        private bool m_hasVarArgs;
        
        private LogicalCallContext m_logicalCallContext;
        
        private MethodBase m_methodInfo;
        
        private string m_methodUri;
        
        private object[] m_outArgs = new object[0];
        
        private string[] m_outArgsNames = new string[0];
        
        private object m_returnValue;
        
        private System.Exception m_exception;

        /// <summary> Used for de-serialization of object after a remote call </summary>
        private static ObjectSerializationBinder s_binder = new ObjectSerializationBinder();

        #region Public function Init()

        /// <summary>
        /// Initializes the call context from an <see cref="IMessage"/>.
        /// </summary>
        /// <param name="message">The <see cref="IMessage"/>.</param>
        public PegasusMethodCall(IMessage message)
        {
            ParamCode.AssertNotNull(message, "message");

            // create properties
            System.Collections.IDictionary messageProperties = message.Properties;
            m_properties = new System.Collections.Hashtable();
            foreach (object key in messageProperties.Keys)
            {
                m_properties.Add(key, messageProperties[key]);
            }

            // init serialization properties
            if (message is IMethodMessage)
            {
                // init from method message
                IMethodMessage mm = (IMethodMessage)message;
                // The argument arrays are held by reference and not copied from the source
                // message.
                m_args = mm.Args;
                int count = m_args.Length;

                m_argsNames = new String[count];
                for (int i = 0; i < count; i++)
                {
                    m_argsNames[i] = mm.GetArgName(i);
                }

                m_hasVarArgs = mm.HasVarArgs;
                m_logicalCallContext = mm.LogicalCallContext;
                // A MethodBase, as a constructor call's is a ConstructorInfo rather than a MethodInfo.
                m_methodInfo = mm.MethodBase;
                m_methodUri = mm.Uri;

                // One message may be both a call and a return, so both branches can run.
                if (message is IMethodCallMessage)
                {
                    // init from construction call
                    IMethodCallMessage cm = (IMethodCallMessage)message;
                    m_inArgs = cm.InArgs;
                    count = m_inArgs.Length;
                    m_inArgsNames = new String[count];

                    for (int i = 0; i < count; i++)
                    {
                        m_inArgsNames[i] = cm.GetInArgName(i);
                    }
                }

                if (message is IMethodReturnMessage)
                {
                    // init from method response
                    IMethodReturnMessage retm = (IMethodReturnMessage)message;

                    m_outArgs = retm.OutArgs;
                    count = m_outArgs.Length;
                    m_outArgsNames = new String[count];

                    for (int i = 0; i < count; i++)
                    {
                        m_outArgsNames[i] = retm.GetOutArgName(i);
                    }

                    m_returnValue = retm.ReturnValue;
                    m_exception = retm.Exception;
                }
            }
        }
        #endregion
        #region Remoting Formatter-Interface

        /// <summary>
        /// Constructs a call context from serialization information.
        /// This method is called during deserialization.
        /// </summary>
        /// <param name="info">Serialization information</param>
        /// <param name="context">Serialization context</param>
        public PegasusMethodCall(SerializationInfo info, StreamingContext context)
        {
            ParamCode.AssertNotNull(info, "info");
            ParamCode.AssertNotNull(context, "context");
            
            m_properties = (System.Collections.IDictionary)
                info.GetValue("m_properties", typeof(System.Collections.IDictionary));
            m_args = (object[]) info.GetValue("m_args", typeof(Object[]));
            m_argsNames = (string[])info.GetValue("m_argsNames", typeof(String[]));
            m_hasVarArgs = info.GetBoolean("m_hasVarArgs");
            
            m_inArgs = (object[]) info.GetValue("m_inArgs", typeof (Object[]));
            m_inArgsNames = (string[])info.GetValue("m_inArgsNames", typeof (String[]));

            m_outArgs = (object[]) info.GetValue("m_outArgs", typeof (Object[]));
            m_outArgsNames = (string[]) info.GetValue("m_outArgsNames", typeof (String[]));
            m_returnValue = info.GetValue("m_returnValue", typeof (Object));
            m_exception = (System.Exception) info.GetValue("m_exception", typeof (System.Exception));

            m_logicalCallContext = (LogicalCallContext)
                info.GetValue("m_logicalCallContext", typeof (LogicalCallContext));
            // The properties and argument arrays are read before the method is resolved, so any
            // failure to deserialize them is raised before the binder checks run.
            m_methodUri = info.GetString("m_methodUri");

            // Use the Pegasus Serialization Binder to get type information
            string methodName = info.GetString("MethodName");
            if (methodName == null)
            {
                // a message that is not a method message has no method
                return;
            }
            string typeName = info.GetString("TypeName");
            string assemblyName = info.GetString("AssemblyName");
            
            // Test whether type is still available (maybe assembly was updated on the client in the meantime)
            System.Type pType = s_binder.BindToType(assemblyName, typeName);
            
            // A null type is turned into a SerializationException naming both the type and the
            // assembly.
            if (pType == null)
            {
                throw new SerializationException(string.Format(
                    "Unable to find type {0} or assembly {1}",
                    typeName, assemblyName));
            }

            // Looks the public method or constructor up by name and parameter types, so
            // overloads are told apart; non-public methods are not found.
            Type[] signature = (Type[])info.GetValue("MethodSignature", typeof(Type[]));
            m_methodInfo = (methodName == ConstructorInfo.ConstructorName) ?
                (MethodBase)pType.GetConstructor(signature) : pType.GetMethod(methodName, signature);
            if (m_methodInfo == null)
            {
                throw new SerializationException(string.Format(
                    "Unable to find method {0} in type {1}",
                    methodName, typeName));
            }
        }
        #endregion

        #region IMethodCallMessage members
        /// <summary>
        /// Gets the message properties.
        /// </summary>
        /// <value>The <see cref="System.Collections.IDictionary"/> of 
        /// messge properties.</value>
        public System.Collections.IDictionary Properties
        {
            get { return m_properties; }
        }

        /// <summary>
        /// Gets the count of the in arguments.
        /// </summary>
        public int InArgCount
        {
            get { return m_inArgs.Length; }
        }

        /// <summary>
        /// Gets the in arguments.
        /// </summary>
        public System.Object[] InArgs
        {
            get { return m_inArgs; }
        }


        /// <summary>
        /// Gets the count of the arguments.
        /// </summary>
        public int ArgCount
        {
            get { return m_args.Length; }
        }

        /// <summary>
        /// Gets the arguments.
        /// </summary>
        public object[] Args
        {
            get { return m_args; }
        }

        /// <summary>
        /// Gets a value indicating whether
        /// the method has a variable number of arguments.
        /// </summary>
        public bool HasVarArgs
        {
            get { return m_hasVarArgs; }
        }

        /// <summary>
        /// Gets the logical call context.
        /// </summary>
        public System.Runtime.Remoting.Messaging.
            LogicalCallContext LogicalCallContext
        {
            get { return m_logicalCallContext; }
        }

        /// <summary>
        /// Gets the method base.
        /// </summary>
        public System.Reflection.MethodBase MethodBase
        {
            get { return m_methodInfo; }
        }

        /// <summary>
        /// Gets the name of the method.
        /// </summary>
        public string MethodName
        {
            get { return m_methodInfo.Name; }
        }


        /// <summary>
        /// Gets the method signature.
        /// </summary>
        public object MethodSignature
        {
            get
            {
                // Built again on each call from the resolved method's parameter list, not from
                // serialized data.
                ParameterInfo[] p = m_methodInfo.GetParameters();
                int count = p.Length;
                Type[] signature = new Type[count];
                for (int i = 0; i < count; i++)
                    signature[i] = p[i].ParameterType;
                return signature;
            }
        }
        
        /// <summary>
        /// Gets the type of the object class.
        /// </summary>
        public string TypeName
        {
            get { return m_methodInfo.DeclaringType.FullName; }
        }


        /// <summary>
        /// Gets the URI.
        /// </summary>
        public string Uri
        {
            get { return m_methodUri; }
        }
        #endregion

        #region IMethodReturnMessage members
        /// <summary>
        /// Gets the count of the out arguments.
        /// </summary>
        public int OutArgCount
        {
            get { return m_outArgs.Length; }
        }

        /// <summary>
        /// Gets the out arguments.
        /// </summary>
        public System.Object[] OutArgs
        {
            get { return m_outArgs; }
        }

        /// <summary>
        /// Gets the return value.
        /// </summary>
        public System.Object ReturnValue
        {
            get { return m_returnValue; }
        }

        /// <summary>
        /// Gets the exception.
        /// </summary>
        public System.Exception Exception
        {
            get { return m_exception; }
        }
        #endregion

        #region Public Function GetInArg(Int32 ArgNum) + GetArg(Int32 ArgNum) + GetArgName(Int32 Index) + GetInArgName(Int32 Index) + GetOutArg(Int32 ArgNum) + GetOutArgName(Int32 Index)

        /// <summary>
        /// Returns the input argument at the specified index.
        /// </summary>
        /// <param name="argNum">Argument index</param>
        /// <returns>The input argument</returns>
        public object GetInArg(int argNum)
        {
            // The upper bound is Length-1, so for an empty array every index is out of range.
            ParamCode.AssertRange(argNum, 0, m_inArgs.Length - 1, "argNum");
            return m_inArgs[argNum];
        }

        /// <summary>
        /// Returns the input argument name for the specified index.
        /// </summary>
        /// <param name="index">Index of input argument</param>
        /// <returns>Name of the input argument</returns>
        public string GetInArgName(int index)
        {
            ParamCode.AssertRange(index, 0, m_inArgsNames.Length - 1, "index");
            return m_inArgsNames[index];
        }

        /// <summary>
        /// Returns the argument at the specified index.
        /// </summary>
        /// <param name="argNum">Argument index</param>
        /// <returns>The argument</returns>
        public object GetArg(int argNum)
        {
            ParamCode.AssertRange(argNum, 0, m_args.Length - 1, "argNum");
            return m_args[argNum];
        }

        /// <summary>
        /// Returns the argument name for the specified index.
        /// </summary>
        /// <param name="index">Index of argument</param>
        /// <returns>Name of the argument</returns>
        public string GetArgName(int index)
        {
            ParamCode.AssertRange(index, 0, m_argsNames.Length - 1, "index");
            return m_argsNames[index];
        }

        /// <summary>
        /// Returns the output argument at the specified index.
        /// </summary>
        /// <param name="argNum">Argument index</param>
        /// <returns>The output argument</returns>
        public object GetOutArg(int argNum)
        {
            ParamCode.AssertRange(argNum, 0, m_outArgs.Length - 1, "argNum");
            return m_outArgs[argNum];
        }

        /// <summary>
        /// Returns the output argument name for the specified index.
        /// </summary>
        /// <param name="index">Index of output argument</param>
        /// <returns>Name of the output argument</returns>
        public string GetOutArgName(int index)
        {
            ParamCode.AssertRange(index, 0, m_outArgsNames.Length - 1, "index");
            return m_outArgsNames[index];
        }
        #endregion
        #region Serialization-interface

        /// <summary>
        /// Serializes the call context data
        /// </summary>
        /// <param name="info">Serialization information</param>
        /// <param name="context">Serialization context</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            ParamCode.AssertNotNull(info, "info");
            ParamCode.AssertNotNull(context, "context");
            
            info.AddValue("m_properties", m_properties);
            
            info.AddValue("m_args", m_args);
            info.AddValue("m_argsNames", m_argsNames);
            info.AddValue("m_hasVarArgs", m_hasVarArgs);
            
            info.AddValue("m_inArgs", m_inArgs);
            info.AddValue("m_inArgsNames", m_inArgsNames);
            
            info.AddValue("m_outArgs", m_outArgs);
            info.AddValue("m_outArgsNames", m_outArgsNames);
            info.AddValue("m_returnValue", m_returnValue);
            info.AddValue("m_exception", m_exception);
            
            info.AddValue("m_logicalCallContext", m_logicalCallContext);
            info.AddValue("m_methodUri", m_methodUri);

            if (m_methodInfo == null)
            {
                // a message that is not a method message has no method to store
                info.AddValue("MethodName", null);
                return;
            }

            // Store MethodInfo as strings so it can be resolved through the binder on deserialization
            info.AddValue("MethodName", m_methodInfo.Name);
            info.AddValue("MethodSignature", MethodSignature);
            // Uses the declaring type, so a method inherited from a base type is looked up on that
            // base type when deserialized.
            info.AddValue("TypeName", m_methodInfo.DeclaringType.FullName);
            // The full assembly name, version included, is handed to the binder, which decides how
            // strictly the version must match.
            info.AddValue("AssemblyName", m_methodInfo.DeclaringType.Assembly.FullName);
        }
        #endregion
    }
}
