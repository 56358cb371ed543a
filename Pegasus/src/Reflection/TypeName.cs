using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

using System.Text;
using Pegasus.Diagnostics;

namespace Pegasus.Reflection
{
    /// <summary>
    /// Parses a fully qualified type name.
    /// </summary>
    public class TypeName
    {
        private const char TypeAssemblySeperator = ',';
        private const char SubTypeSeperator = '+';
        private const char NameValueSeperator = '=';
        private const char ArrayLeader = '[';
        private const char ArrayTrailer = ']';
        private const char GenericParameterStart = '`';
        private const char GenericParameterLeader = '[';
        private const char GenericParameterTrailer = ']';
        private const char GenericParameterSeperator = ',';


        private static readonly Version EmptyVersion = new Version(0, 0, 0, 0);
        /// <summary>
        /// Default culture, used when the assembly part has no culture or says "neutral".
        /// </summary>
        private static readonly CultureInfo InvariantCulture = new CultureInfo(0x7f);


        private string m_baseTypeName = string.Empty;
        private string m_fullTypeName = string.Empty;
        private bool m_isArray = false;
        private bool m_isArrayItemGenericType = false;
        private bool m_isGenericType = false;
        private string m_fullAssemblyName = string.Empty;
        private string m_assemblyName = string.Empty;
        private Version m_version = EmptyVersion;
        private CultureInfo m_culture = InvariantCulture;
        private string m_publicKey;



        /// <summary>
        /// Parsing leaves this empty for names without generic arguments.
        /// </summary>
        private TypeName[] m_genericParameterTypeNames = new TypeName[0];
        private string m_displayName;


        /// <summary>
        /// Initializes a new instance of the TypeName class.
        /// </summary>
        /// <param name="assemblyQualifiedName">The assembly qualified name of the type.</param>
        public TypeName(string assemblyQualifiedName)
        {
            ParamCode.AssertNotEmpty(assemblyQualifiedName, "assemblyQualifiedName");

            // m_isArray is passed as the isArray out argument, so the writes to m_isArray inside
            // the parser and to isArray hit the same field.
            ParseQualifiedName(assemblyQualifiedName, out m_baseTypeName, out m_fullTypeName, out m_fullAssemblyName, out m_isArray, out this.m_genericParameterTypeNames);
            FinishSetup();
        }


        /// <summary>
        /// Initializes a new instance of the TypeName class.
        /// </summary>
        /// <param name="assemblyQualifiedName">The full name of the containing assembly.</param>
        /// <param name="typeName">The fully qualified name of the type.</param>
        public TypeName(string assemblyQualifiedName, string typeName) :
            this(string.Format("{0}, {1}", typeName, assemblyQualifiedName))
        {
            ParamCode.AssertNotEmpty(assemblyQualifiedName, "assemblyQualifiedName");
            ParamCode.AssertNotEmpty(typeName, "typeName");
        }


        /// <summary>
        /// Gets a value indicating whether the type represented by this object has generic parameters in its name.
        /// </summary>
        public bool IsGenericType
        {
            get { return m_isGenericType; }
        }


        /// <summary>
        /// Gets a value indicating whether the type represented by this object has generic parameters in its name. The object is an array with items of the generic type
        /// </summary>
        public bool IsArrayItemGenericType
        {
            get { return m_isArrayItemGenericType; }
        }


        /// <summary>
        /// Gets the parameter types used by this type.
        /// </summary>
        public ReadOnlyCollection<TypeName> GenericParameters
        {
            get { return Array.AsReadOnly(m_genericParameterTypeNames); }
        }


        /// <summary>
        /// Gets a value idicating whether this is an array.
        /// </summary>
        public bool IsArray
        {
            get { return m_isArray; }
        }


        /// <summary>
        /// Gets the display name of the type.
        /// </summary>
        public string DisplayName
        {
            get { return m_displayName; }
        }

        /// <summary>
        /// Gets the base type name, which does not include generic parameters or array bracket.
        /// </summary>
        public string BaseTypeName
        {
            get { return m_baseTypeName; }
        }


        /// <summary>
        /// Gets the full name of the type.
        /// </summary>
        public string FullTypeName
        {
            get { return m_fullTypeName; }
        }


        /// <summary>
        /// Gets the short name of the assembly containing the type.
        /// </summary>
        public string AssemblyName
        {
            get { return m_assemblyName; }
        }


        /// <summary>
        /// Gets the version of the assembly containing the type.
        /// </summary>
        public Version Version
        {
            get { return m_version; }
        }


        /// <summary>
        /// Gets the culture of the assembly containing the type.
        /// </summary>
        public CultureInfo Culture
        {
            get { return m_culture; }
        }


        /// <summary>
        /// Gets the public key of the assembly containing the type.
        /// </summary>
        public string PublicKeyToken
        {
            get { return m_publicKey; }
        }


        /// <summary>
        /// Gets the fully qualified name of the type including the full name of the assembly.
        /// </summary>
        public string FullyQualifiedTypeName
        {
            get { return string.Format ("{0}, {1}", FullTypeName, FullyQualifiedAssemblyName); }
        }


        /// <summary>
        /// Gets the fully qualified name of the assembly containing the type.
        /// </summary>
        public string FullyQualifiedAssemblyName
        {
            get { return m_fullAssemblyName; }
        }


        /// <summary>
        /// Gets the fully qualified type name which is filtered by the requested attributes.
        /// </summary>
        /// <param name="filter">The requested attributes.</param>
        /// <returns>The filtered name.</returns>
        public string GetFullyQualifiedTypeName(TypeNameFilter filter)
        {
            StringBuilder qualifiedName = new StringBuilder();
            // Uses the short assembly name, so version, culture and token come only from the
            // filter branches below. An Exclude flag wins over the matching Use flag.
            qualifiedName.Append(m_fullTypeName).Append(", ").Append(m_assemblyName);
            if (0 == (filter & TypeNameFilter.ExcludeVersion))
            {
                if (0 < (filter & TypeNameFilter.UseEmptyVersion))
                {
                    qualifiedName.Append(", Version=0.0.0.0");
                }
                else
                {
                    qualifiedName.Append(", Version=").Append(m_version);
                }
            }
            if (0 == (filter & TypeNameFilter.ExcludeCulture))
            {
                // UseNeutralCulture takes precedence over UseInvariantCulture when both are set.
                if (0 < (filter & TypeNameFilter.UseNeutralCulture))
                {
                    qualifiedName.Append(", Culture=neutral");
                }
                else if (0 < (filter & TypeNameFilter.UseInvariantCulture))
                {
                    qualifiedName.Append(", Culture=").Append(InvariantCulture.Name);
                }
                else
                {
                    // A parsed "neutral" was stored as the invariant culture, so this branch never
                    // writes the word neutral.
                    qualifiedName.Append(", Culture=").Append(m_culture.Name);
                }
            }
            if (0 == (filter & TypeNameFilter.ExcludePublicKeyToken))
            {
                // With no parsed token, m_publicKey is null and nothing follows the equals sign.
                qualifiedName.Append(", PublicKeyToken=").Append(m_publicKey);
            }
            return qualifiedName.ToString();
        }


        /// <summary>
        /// Returns a new instance of TypeName with the specified generic parameters.
        /// </summary>
        /// <param name="newGenericParameters">The parameter types for the generic type.</param>
        /// <returns>The new type name.</returns>
        public TypeName ReplaceGenericParameters(TypeName[] newGenericParameters)
        {
            ParamCode.Assert(this.m_isGenericType | this.m_isArrayItemGenericType, "This type is not a generic type.");
            ParamCode.AssertNotNull(newGenericParameters, "newGenericParameters");
            ParamCode.Assert(this.m_genericParameterTypeNames.Length == newGenericParameters.Length, "newGenericParameters has differt number of elements than the generic parameters.");

            // strip any existing generic parameter informaiton from the name
            int typeNameEndPosition = this.m_fullTypeName.IndexOf(GenericParameterStart);

            // parse up to the generic parameter declaration
            string baseTypename = this.m_fullTypeName.Substring(0, typeNameEndPosition + 1);

            StringBuilder typename = new StringBuilder();
            typename.Append(baseTypename).Append(newGenericParameters.Length);

            typename.Append(GenericParameterLeader);
            foreach (TypeName genericParameter in newGenericParameters)
            {
                // Each argument gets its own brackets and its assembly name, the form the parser
                // requires.
                typename.Append(GenericParameterLeader).Append(genericParameter.FullTypeName).Append(GenericParameterSeperator).Append(' ').Append(genericParameter.FullyQualifiedAssemblyName).Append(GenericParameterTrailer);
                typename.Append(GenericParameterSeperator);
            }
            // remove trailing seperator
            typename.Remove(typename.Length - 1, 1);
            typename.Append(GenericParameterTrailer);

            // keep the array specifier
            if (m_fullTypeName.EndsWith(string.Format("{0}{1}", ArrayLeader, ArrayTrailer)))
            {
                typename.AppendFormat("{0}{1}", ArrayLeader, ArrayTrailer);
            }

            // The new name keeps this type's assembly part, if any. Only the generic arguments change.
            return this.m_fullAssemblyName.Length == 0 ? new TypeName(typename.ToString()) : new TypeName(this.m_fullAssemblyName, typename.ToString());
        }


        private void FinishSetup()
        {
            // The two generic flags are exclusive. An array of a generic type sets only
            // IsArrayItemGenericType.
            if (this.m_genericParameterTypeNames != null && this.m_genericParameterTypeNames.Length > 0)
            {
                if (m_isArray)
                {
                    this.m_isArrayItemGenericType = true;
                }
                else
                {
                    this.m_isGenericType = true;
                }
            }

            // With no assembly part the parser leaves the full assembly name null. Both names
            // become empty, and version, culture and token keep their defaults.
            if (!string.IsNullOrEmpty(m_fullAssemblyName))
            {
                m_assemblyName = ParseFullAssemblyName(m_fullAssemblyName, out m_version, out m_culture, out m_publicKey);
            }
            else
            {
                m_fullAssemblyName = string.Empty;
                m_assemblyName = string.Empty;
            }


            StringBuilder displayName = new StringBuilder();
            BuildDisplayName(displayName);
            m_displayName = displayName.ToString();
        }


        /// <summary>
        /// Scans left to right. Generic brackets are skipped by moving i, so only the first comma
        /// outside them splits type from assembly. Example: "Ns.Map`2[[A, X],[B, Y]][], Asm" gives
        /// base "Ns.Map", type "Ns.Map`2[[A, X],[B, Y]][]", assembly "Asm", array true and two
        /// arguments.
        /// </summary>
        private void ParseQualifiedName(string name, out string baseTypeName, out string typeName, out string assemblyName, out bool isArray, out TypeName[] genericParameters)
        {
            ParamCode.AssertNotEmpty(name, "name");

            baseTypeName = null;
            typeName = null;
            assemblyName = null;
            isArray = false;
            genericParameters = new TypeName[0];

            string[] genericParameterStrings = null;
            int nlength = name.Length;

            for (int i = 0; i < nlength; i++)
            {
                char ch = name[i];
                int numberofparams;
                switch (ch)
                {
                    case TypeAssemblySeperator:

                        typeName = name.Substring(0, i).Trim();
                        assemblyName = name.Substring(i + 1).Trim();
                        if (baseTypeName == null)
                        {
                            baseTypeName = typeName;
                        }
                        return;

                    case GenericParameterStart:

                        // For a nested name such as "Outer`1+Inner[...]", the base name stops at
                        // the backtick, giving "Outer".
                        baseTypeName = name.Substring(0, i).Trim();
                        numberofparams = this.GetGenericNumberOfParameters(name, i + 1, out i);
                        if (numberofparams == 0)
                        {
                            // An open generic name such as "List`1" has no arguments.
                            break;
                        }
                        genericParameterStrings = new string[numberofparams];
                        // i comes back pointing just before the closing generic bracket. The loop
                        // increment then lands on that bracket, which no case handles.
                        this.GetGenericParameters(name, i, genericParameterStrings, out i);
                        genericParameters = new TypeName[numberofparams];
                        for (int p = 0; p < numberofparams; p++)
                        {
                            // Each argument text, such as "A, X", is parsed recursively as a full
                            // assembly-qualified name.
                            genericParameters[p] = new TypeName(genericParameterStrings[p]);
                        }
                        break;

                    case ArrayLeader:
                        // Only "[]", or "[,]" and so on for more than one dimension, is taken as an
                        // array marker. Any other bracket content outside generic arguments throws.
                        // An array's base name stops before its brackets.
                        if (baseTypeName == null)
                        {
                            baseTypeName = name.Substring(0, i).Trim();
                        }
                        while (name[i + 1] == ',')
                        {
                            i++;
                        }
                        if (name[i + 1] == ArrayTrailer)
                        {
                            m_isArray = true;
                            i++;
                        }
                        else
                        {
                            this.ThrowError(i + 1);
                        }
                        break;
                }
            }

            // No comma was found, so the whole name is the type and there is no assembly part.
            typeName = name;
            if (baseTypeName == null)
            {
                baseTypeName = typeName;
            }
        }


        private string ParseFullAssemblyName(string fullAssemblyName, out Version version, out CultureInfo cultureInfo, out string publicKey)
        {
            ParamCode.AssertNotEmpty(fullAssemblyName, "fullAssemblyName");

            version = EmptyVersion;
            cultureInfo = InvariantCulture;
            publicKey = null;

            string[] parts = fullAssemblyName.Split(new char[] { TypeAssemblySeperator });
            string assemblyName = parts[0].Trim();
            int partCount = parts.Length;
            for (int i = 1; i < partCount; i++)
            {
                string part = parts[i].Trim();
                string[] nameAndValue = part.Split(new char[] { NameValueSeperator });
                if (nameAndValue.Length > 1)
                {
                    string attributeName = nameAndValue[0].Trim();
                    string attributeValue = nameAndValue[1].Trim();
                    switch (attributeName.ToLower())
                    {
                        case "version":
                            // Throws if the value is not a valid version string.
                            version = new Version(attributeValue);
                            continue;

                        case "culture":
                            if (attributeValue == "neutral")
                            {
                                cultureInfo = InvariantCulture;
                            }
                            else
                            {
                                // Throws for culture names that are not recognised.
                                cultureInfo = new CultureInfo(attributeValue);
                            }
                            continue;

                        case "publickeytoken":
                            publicKey = attributeValue;
                            continue;
                    }
                }
            }
            return assemblyName;
        }


        /// <summary>
        /// Reads the digits after the backtick up to '+' or '['. "`2[[" gives 2. Non-digit text
        /// makes int.Parse throw.
        /// </summary>
        private int GetGenericNumberOfParameters(string name, int startOffset, out int endOffset)
        {
            ParamCode.AssertNotEmpty(name, "name");
            ParamCode.AssertRange(startOffset, 0, name.Length - 1, "startOffset");

            endOffset = -1;
            int numberofparameters = 0;
            char ch = ' ';
            int nameLength = name.Length;
            for (int i = startOffset; i < nameLength; i++)
            {
                ch = name[i];
                if (ch == SubTypeSeperator || ch == GenericParameterLeader)
                {
                    endOffset = i;
                    numberofparameters = int.Parse(name.Substring(startOffset, endOffset - startOffset));
                    break;
                }
            }

            // For nested names the count ends at '+', so this moves endOffset on to the '[' that
            // opens the arguments. Without one the name is an open generic: no arguments, and the
            // caller's scan goes on from the count.
            while (ch != GenericParameterLeader && endOffset < nameLength - 1) // move to next bracket
            {
                endOffset++;
                ch = name[endOffset];
            }
            if (ch != GenericParameterLeader)
            {
                endOffset = startOffset;
                numberofparameters = 0;
            }
            return numberofparameters;
        }


        /// <summary>
        /// Gets the specific generic type names
        /// </summary>
        /// <param name="name">The type name containing the generic parameters.</param>
        /// <param name="startOffset">The position of the opening bracket of the generic parameters.</param>
        /// <param name="parameterStrings">Receives the text of each generic parameter.</param>
        /// <param name="endOffset">The position just before the closing bracket of the generic parameters.</param>
        public void GetGenericParameters(string name, int startOffset, string[] parameterStrings, out int endOffset)
        {
            ParamCode.AssertNotEmpty(name, "name");
            ParamCode.AssertRange(startOffset, 0, name.Length - 1, "startOffset");
            ParamCode.AssertNotNull(parameterStrings, "parameterStrings");
            ParamCode.AssertRange(parameterStrings.Length, 1, int.MaxValue, "parameterStrings");

            endOffset = -1;

            int textLength;
            if (name[startOffset] != GenericParameterLeader)
            {
                ThrowError(startOffset);
            }

            // endOffset ends up just before the outer closing bracket, and the caller resumes from
            // there.
            string text = GetTextInBracket(name, startOffset, out endOffset);
            int numberofparams = parameterStrings.Length;
            textLength = text.Length;
            int startOfText = 0;
            for (int i = 0; i < numberofparams; i++)
            {
                int startOfBracket = 0;
                parameterStrings[i] = GetTextInBracket(text, startOfText, out startOfBracket);

                // startOfBracket + 1 is the closing bracket of the argument just read.
                if (startOfBracket + 1 < textLength) // add one before checking array bounds
                {
                    if (text[startOfBracket + 1] != GenericParameterTrailer)
                    {
                        ThrowError(startOfText);
                    }
                    if (startOfBracket + 2 < textLength) // add two before checking array bounds
                    {
                        if (text[startOfBracket + 2] == GenericParameterSeperator)
                        {
                            // Steps past "]," to the next '['. "[A, X], [B, Y]" throws, because a
                            // space after the comma leaves startOfText on a character other than
                            // '['.
                            startOfText = startOfBracket + 3;
                        }
                    }
                }
                else
                {
                    ThrowError(startOfText);
                }
            }
        }


        /// <summary>
        /// Returns the text between the bracket at startOffset and its matching bracket, counting
        /// nesting. For "[[A, X]]" from 0 it returns "[A, X]" with endOffset 6, the index just
        /// before the closing bracket. An unbalanced bracket throws.
        /// </summary>
        private string GetTextInBracket(string name, int startOffset, out int endOffset)
        {
            ParamCode.AssertNotEmpty(name, "name");
            ParamCode.AssertRange(startOffset, 0, name.Length - 1, "startOffset");

            endOffset = -1;

            int nameLength = name.Length;
            int numberofbrackets = 0;
            if (name[startOffset] != GenericParameterLeader)
            {
                ThrowError(startOffset);
            }
            for (int i = startOffset; i < nameLength; i++)
            {
                switch (name[i])
                {
                    case GenericParameterLeader:
                        numberofbrackets++;
                        break;
                    case GenericParameterTrailer:
                        numberofbrackets--;
                        if (numberofbrackets == 0)
                        {
                            endOffset = i - 1;
                            return name.Substring(startOffset + 1, endOffset - startOffset);
                        }
                        break;
                }
            }
            ThrowError(startOffset);
            return null;
        }


        private void BuildDisplayName(StringBuilder displayName)
        {
            displayName.Append(this.BaseTypeName);
            // Only IsGenericType shows arguments. An array of a generic type displays as
            // "Ns.Map[]", and "Ns.Map`2[[A, X],[B, Y]]" displays as "Ns.Map< A, B >".
            if (IsGenericType)
            {
                displayName.Append("< ");
                int i = 0;
                foreach (TypeName generic in GenericParameters)
                {
                    if (i != 0)
                    {
                        displayName.Append(", ");
                    }
                    generic.BuildDisplayName(displayName);
                    i++;
                }
                displayName.Append(" >");
            }
            if (IsArray)
            {
                displayName.Append("[]");
            }
        }



        /// <summary>
        /// Always throws, so the code after its calls is never reached. Every malformed case gets
        /// the same message.
        /// </summary>
        private void ThrowError(int pos)
        {
            throw new Exception("Malformed type name, did not find generic parameter count position " + pos);
        }

    }
}
