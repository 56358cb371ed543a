using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using System.Xml.Serialization;
using System.Reflection;

namespace Pegasus.Runtime.Serialization {
	/// <summary>
    /// This class is used to map data from one class to another. The ideal scenario is to have 2 objects
    /// of the interchangeable type with identical shapes and names, which would allow us to use a serializer
    /// to project on the data.
    /// Maybe they use different namespaces or have extra fields that we need to account for or just the names
    /// are different.  In either case we will try to map the values from one to the other using the default
    /// serializer.  Provided the underlying class structures are correct typewise, ideally we want to have the
    /// serialization succeed, else we'll go to the reflection route and start looking at the fields and
    /// properties.
	/// </summary>
    [Obsolete("Use SqlObjectMapper in place of this class.")]
	public class DataMapper {
        // Fields 
        private static Hashtable serializerCache = new Hashtable(10);
        /// <summary>
        /// Every serializer shares this root element name. The source's output and the
        /// destination's input therefore agree on the root even when the type names differ.
        /// </summary>
        private static XmlRootAttribute xRoot = new XmlRootAttribute("MyVery_CustomRoot");
        /// <summary>
        /// Per thread, each source object being mapped by reflection paired with the object made
        /// for it, so a back reference in the source graph maps to that object.
        /// </summary>
        [ThreadStatic]
        private static ArrayList reflectionMapping;

		private DataMapper() { }

         /// <summary>
         /// This method is used only to map data onto the other or objects of opposite types for
         /// which we already have some instance of.  We do the type contruction here to get it
         /// out of the way.
         /// </summary>
         public static object MapIt(object source, object destination) {
             // destination may be a Type or an instance. Only its type is used, and the returned
             // object is a new instance.
             Type destinationType = (destination is Type) ? (Type)destination : destination.GetType();
             return MapIt(source, destinationType);
         }

        /// <summary>
        /// We want to reutilize the serializers so cache them locally.
        /// </summary>
        private static XmlSerializer GetUniqueSerializerFromCache(Type type) {
            XmlSerializer serializer = null;
            // One serializer per type is built on first request and kept for the life of the
            // process.
            if (serializerCache.ContainsKey(type))
                serializer = serializerCache[type] as XmlSerializer;
            else {
                serializer = new XmlSerializer(type, xRoot);
                serializerCache[type] = serializer;
            }
            return serializer;
        }

		public static object MapIt(object source, Type destinationType) {

            // We want to be able to reutilize the serializers so cache them locally.
            XmlSerializer sourceSerializer = GetUniqueSerializerFromCache(source.GetType());
            XmlSerializer destinationSerializer = GetUniqueSerializerFromCache(destinationType);            

			// Namespaces come from [XmlType] on each type and are null when the attribute is
			// absent.
			string sourceNamespace = GetNamespace(source);
			string destinationNamespace = GetNamespace(destinationType);

			MemoryStream stmSource = new MemoryStream();
            sourceSerializer.Serialize(stmSource, source);
			// The stream is rewound, because Serialize leaves the position at the end.
			stmSource.Seek(0, SeekOrigin.Begin);

            // Have to replace the namespace of the serialzed XML so does not bomb
			string serializedXML = new StreamReader(stmSource).ReadToEnd(); 

            string serializedXML2  = serializedXML;
            // Rewriting happens only when the source declares a namespace, and only for the exact
            // text ' xmlns="ns">'. If the destination has no [XmlType], the result is '
            // xmlns="">'.
            if (sourceNamespace != null)
                serializedXML2 = serializedXML.Replace(String.Format(" xmlns=\"{0}\">", sourceNamespace), String.Format(" xmlns=\"{0}\">", destinationNamespace));

			StringReader stmBackString = new StringReader(serializedXML2); 

            // Formally swapping happens here
            object target_instance = destinationSerializer.Deserialize(stmBackString);

			stmSource.Close();
			stmBackString.Close();

			return target_instance;
		}

        private static string GetNamespace(object obj) {
            Type type = (obj is Type) ? (Type)obj : obj.GetType();
            foreach (Object attr in type.GetCustomAttributes(true)) {
				if (attr is XmlTypeAttribute) {
                    return ((XmlTypeAttribute)attr).Namespace;
				}
            }
            return null;
        }

		/// <summary>
		/// Round-trips source through SoapFormatter, which requires source's type to be
		/// [Serializable].
		/// </summary>
		public static object MapIt_Soap(object source, Type destinationType) {
			MemoryStream istr = null; 
			
			try {
				SoapFormatter formatter = new SoapFormatter();

                DumpAttributes(source);
                DumpAttributes(destinationType);

				istr = new MemoryStream();						//Get a Stream for writing the object data.
				formatter.Serialize(istr, source);				//Add Soap Formatter 
				istr.Seek(0, SeekOrigin.Begin);					//reset the position
				string temp = new StreamReader(istr).ReadToEnd(); //Just read whats in there for myio
				istr.Seek(0, SeekOrigin.Begin);					//reset the position
				formatter.Binder = new MyBinder(source.GetType().FullName, destinationType);	//Add the Binder here; it binds the source's type to destinationType

				// Do a full deserialize
				return formatter.Deserialize(istr);
			} catch (Exception) {
				throw;
			} finally {
				if (istr != null) {
					istr.Close();
				}
			}
		}

        /// <summary>
        /// Dump the attributes of the type if any ..
        /// </summary>
        private static void DumpAttributes(object obj) {
            Type type = (obj is Type) ? (Type)obj : obj.GetType();
            foreach (Object attr in type.GetCustomAttributes(true)) {
            }
        }

        private sealed class MyBinder : SerializationBinder {
            private string m_sourceTypeName;
            private Type m_destinationType;

            public MyBinder(string sourceTypeName, Type destinationType) {
                m_sourceTypeName = sourceTypeName;
                m_destinationType = destinationType;
            }

            public override Type BindToType(string assemblyName, string typeName) {
                if (typeName == m_sourceTypeName) {
                    return m_destinationType;
                }
                // For the deserializer.
                Type typeToDeserialize = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
                return typeToDeserialize;
            }
        }

        /// <summary>
        /// Needs a public parameterless constructor. Failing that, a constructor taking a string
        /// receives source.ToString(). Otherwise the result is null.
        /// </summary>
        public static object MapIt_Reflection(object source, Type destinationType) {

            // Validate the input
            if (source == null) { return null; }

            // Get the constructor for the type
            ConstructorInfo ctor = destinationType.GetConstructor(new Type[] { });
            if (ctor == null) {
                // we may want a string
                ConstructorInfo ctorString = destinationType.GetConstructor(new Type[] { typeof(System.String) });
                if (ctorString == null) {
                    // must be some Type that does not really care about the structure of the object, so return null then
                    return null;
                }
                return ctorString.Invoke(new object[] { source.ToString() });
            }

            // A source object already being mapped to this type (a back reference) maps to the
            // object made for it.
            if (reflectionMapping == null) {
                reflectionMapping = new ArrayList();
            }
            foreach (object[] pair in reflectionMapping) {
                if (pair[0] == source && pair[1].GetType() == destinationType) {
                    return pair[1];
                }
            }
            int depth = reflectionMapping.Count;

            try {
                object target_instance = ctor.Invoke(new object[] { });
                reflectionMapping.Add(new object[] { source, target_instance });
                // Fields are copied before properties. A destination member matched by both a
                // source field and a source property ends with the property's value.
                ReflectFields(source, target_instance);
                ReflectProperties(source, target_instance);
                return target_instance;
            } catch (Exception) {
                throw;
            } finally {
                reflectionMapping.RemoveRange(depth, reflectionMapping.Count - depth);
            }
		}

        /// <summary>
        /// Parsing is case-insensitive, so "red" matches a member named Red. An unmatched name
        /// throws ArgumentException.
        /// </summary>
        public static object MapIt_Enum(object source, object destination) {
            // These Should both be Enums so go ahead and just try Parsing them
            return Enum.Parse(destination.GetType(), source.ToString(), true);
        }

        protected static void ReflectFields(object source, object destination) {
            Type type_source = (source is Type) ? (Type)source : source.GetType();
            Type type_dest = null;
            type_dest = (source is Type) ? (Type)destination : destination.GetType();

            FieldInfo[] fields = type_source.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.FlattenHierarchy);
            foreach (FieldInfo info in fields) {
                // Only public members are matched by name. A destination field wins, and the
                // destination property is tried only when no such field exists.
                MemberInfo mi = destination.GetType().GetField(info.Name);
                if (mi != null) {
                    ReflectDude(source, info, destination, mi);
                    continue;
                }

                mi = destination.GetType().GetProperty(info.Name);
                if (mi != null) {
                    ReflectDude(source, info, destination, mi);
                    continue;
                }
            }
        }

        protected static void ReflectProperties(object source, object destination) {
            Type type_source = (source is Type) ? (Type)source : source.GetType();
            Type type_dest = null;
            type_dest = (source is Type) ? (Type)destination : destination.GetType();

            PropertyInfo[] properties = type_source.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.FlattenHierarchy);
            foreach (PropertyInfo info in properties) {
                MemberInfo mi = destination.GetType().GetProperty(info.Name);
                if (mi != null) {
                    ReflectDude(source, info, destination, mi);
                }
                mi = destination.GetType().GetField(info.Name);
                if (mi != null) {
                    ReflectDude(source, info, destination, mi);
                }
            }
        }

        /// <summary>
        /// This could be generic but we'll stick to a fieldinfo/fieldinfo and propertyinfo/propertyinfo match type for now
        /// </summary>
        protected static void ReflectDude(object source, MemberInfo source_info, object destination, MemberInfo destination_info) {
            Type source_type = null;
            object source_value = null;
            Type dest_type = null;
            object dest_value = null;

            // figure out the source and dest info/values/types
            if (source_info is FieldInfo) {
                FieldInfo fi = (FieldInfo)source_info;
                source_value = fi.GetValue(source);
                source_type = fi.FieldType;
            } else if (source_info is PropertyInfo) {
                PropertyInfo pi = (PropertyInfo)source_info;
                source_value = pi.GetValue(source, null);
                source_type = pi.PropertyType;
            }

            if (destination_info is FieldInfo) {
                FieldInfo fi = (FieldInfo)destination_info;
                dest_value = fi.GetValue(destination);
                dest_type = fi.FieldType;
            } else if (destination_info is PropertyInfo) {
                PropertyInfo pi = (PropertyInfo)destination_info;
                dest_value = pi.GetValue(destination, null);
                dest_type = pi.PropertyType;
            }

            // Check to see if we are a struct type, this can be overridden iwth attributes later.
            if (!destination_info.DeclaringType.IsClass) {
                DoSetValue(destination, destination_info, source_value);
                return;
            }

            // With identical types, reference values are shared, not cloned.
            if (dest_type == source_type) {
                // the types are identical you !
                DoSetValue(destination, destination_info, source_value);
                return;
            }

            if (dest_type.IsEnum && source_type.IsEnum) {
                // Enums convert by name, case-sensitively. source_value must be non-null here.
                object value = Enum.Parse(dest_type, source_value.ToString());
                DoSetValue(destination, destination_info, value);
                return;
            }

            if (dest_type.IsArray && source_type.IsArray) {
                // We have to copy the array's also
                object value = MapArray_Reflection(source_value, dest_type);
                DoSetValue(destination, destination_info, value);
                return;
            }

            // Simple types such as int, long and string are converted.
            if (source_value is IConvertible && !dest_type.IsEnum && typeof(IConvertible).IsAssignableFrom(dest_type)) {
                DoSetValue(destination, destination_info, Convert.ChangeType(source_value, dest_type));
                return;
            }

            // Any other type pair is mapped recursively, member by member. A null source value
            // sets null.
            DoSetValue(destination, destination_info, MapIt_Reflection(source_value, dest_type));
        }

        /// <summary>
        /// Eitehr assigns to a field or a property based on the parameters. A property without
        /// a setter is left as it is.
        /// </summary>
        protected static void DoSetValue(object destination, MemberInfo destination_info, object new_value) {
            if (destination_info is FieldInfo) {
                ((FieldInfo)destination_info).SetValue(destination, new_value);
            } else if (((PropertyInfo)destination_info).CanWrite) {
                ((PropertyInfo)destination_info).SetValue(destination, new_value, null);
            }
        }

        protected static object[] MapArray_Reflection(object source, Type type) {

            if (source == null) {
                return null;
            }

            // See if simply typing to the array will work ..
            if (type == source.GetType().GetElementType()) {
                return (object[])source;
            }

            ArrayList ret = new ArrayList();
            // The cast to object[] needs an array of reference-type elements. An int[] source
            // throws InvalidCastException.
            foreach (object item in (object[])source) {
                ret.Add(MapIt_Reflection(item, type.GetElementType()));
            }

            // ToArray with the element type builds a typed array, such as Foo[] rather than
            // object[], so it can be assigned to the destination member.
            return (object[])ret.ToArray(type.GetElementType());
        }
	}
}
