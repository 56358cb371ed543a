using System;
using System.Reflection;
using System.Runtime.Serialization;

using Pegasus.Reflection;

namespace Pegasus.Runtime.Serialization
{
    /// <summary>
    /// Binds stored type names to the loaded types, whatever assembly version, culture
    /// or key the name was stored with.
    /// </summary>
    public class ObjectSerializationBinder : SerializationBinder
    {
        private bool m_unknownTypeReplacement = false;

        /// <summary>
        /// Gets or sets whether a type that cannot be found binds to typeof(object) in place of null.
        /// </summary>
        public bool UnknownTypeReplacement
        {
            get { return m_unknownTypeReplacement; }
            set { m_unknownTypeReplacement = value; }
        }

        /// <summary>
        /// Bind the stored assembly and type name to a type.
        /// </summary>
        /// <param name="assemblyName">The assembly name that was stored</param>
        /// <param name="typeName">The type name that was stored</param>
        /// <returns>The type, typeof(object) for an unknown type with UnknownTypeReplacement set, else null</returns>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = null;
            try
            {
                type = BindToType(string.IsNullOrEmpty(assemblyName) ? new TypeName(typeName) : new TypeName(assemblyName, typeName));
            }
            catch (ArgumentException)
            {
                // a name that does not parse is an unknown type
            }

            if (type == null && m_unknownTypeReplacement)
            {
                type = typeof(object);
            }
            return type;
        }

        private static Type BindToType(TypeName typeName)
        {
            if (!typeName.IsGenericType && !typeName.IsArrayItemGenericType)
            {
                return FindType(typeName.FullTypeName, typeName);
            }

            Type[] arguments = new Type[typeName.GenericParameters.Count];
            for (int i = 0; i < arguments.Length; i++)
            {
                arguments[i] = BindToType(typeName.GenericParameters[i]);
                if (arguments[i] == null)
                {
                    return null;
                }
            }

            string fullTypeName = typeName.FullTypeName;
            Type definition = FindType(fullTypeName.Substring(0, fullTypeName.IndexOf('[', fullTypeName.IndexOf('`'))), typeName);
            if (definition == null)
            {
                return null;
            }

            Type type = definition.MakeGenericType(arguments);
            return typeName.IsArrayItemGenericType ? type.MakeArrayType() : type;
        }

        private static Type FindType(string fullTypeName, TypeName typeName)
        {
            if (string.IsNullOrEmpty(typeName.AssemblyName))
            {
                return GetType(fullTypeName);
            }

            Type type = GetType(fullTypeName + ", " + typeName.FullyQualifiedAssemblyName);
            if (type != null)
            {
                return type;
            }

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Equals(assembly.GetName().Name, typeName.AssemblyName, StringComparison.OrdinalIgnoreCase))
                {
                    type = assembly.GetType(fullTypeName, false);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }

            return GetType(fullTypeName + ", " + typeName.AssemblyName);
        }

        private static Type GetType(string name)
        {
            try
            {
                return Type.GetType(name, false);
            }
            catch (Exception)
            {
                // the assembly cannot be loaded under this name
                return null;
            }
        }
    }
}
