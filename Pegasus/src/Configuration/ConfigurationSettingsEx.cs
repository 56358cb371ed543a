using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Configuration;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Xml;
using System.IO;

namespace Pegasus.Configuration
{
	/// <summary>
	/// Provides access to configuration settings for managed code by 
	/// reading and writing configuration file XML elements.
	/// </summary>
	/// <remarks>
	/// <para>
	/// ConfigurationSettingsEx is to be used as the handler for a configuration 
	/// section in a .NET Application Configuration File (Not the 
	/// machine.configuration). This allows XML configuration data to be
	/// parsed and used to initialise the .NET runtime.
	/// </para>
	/// <para>
	/// ConfigurationSettingsEx provides extra functionality to the default
	/// .NET configuration mechanism by providing the ability to want to 
	/// specify named sections of configuration manually.
	/// </para>
	/// </remarks>
	public class ConfigurationSettingsEx : IConfigurationSectionHandler
	{
		private string m_devLevel = null;

		/// <summary>
		/// Initializes a new instance of the ConfigurationSettingsEx class.
		/// </summary>
		public ConfigurationSettingsEx()
		{
		}

		#region Implementation of IConfigurationSectionHandler

		/// <summary>
		/// Parses a XML configuration section node.
		/// </summary>
		/// <param name="inParent">
		/// The configuration settings in a corresponding parent 
		/// configuration section.</param>
		/// <param name="inConfigContext">A configuration context object.</param>
		/// <param name="inSection">The XML node to parse.</param>
		/// <returns>
		/// A configuration setting for the outer section.
		/// </returns>
		public virtual object Create(object inParent, object inConfigContext, XmlNode inSection)
		{
			// Create a temporary XMLDoc
			XmlNode newSection = inSection.OwnerDocument.CreateNode(XmlNodeType.Element, inSection.Name, inSection.NamespaceURI);
			
			// Stack: track parent nodes when resolving cyclical references
			Stack stack = new Stack();
			
			// Build out our document from the given configuration file
			string parserName = ParseSection(newSection, inSection, stack);

			// The assertion covers resolving the handler type and creating it through a non-public
			// constructor, and it is reverted once the instance exists.
			ReflectionPermission perm = new ReflectionPermission(PermissionState.Unrestricted);
			perm.Assert();
			Type parserType = System.Type.GetType(parserName);

			if (parserType == null)
			{
				throw new ConfigurationErrorsException("ConfigurationSettingsEx: Failed to GetType for "+ parserName);
			}

			// The handler needs a parameterless constructor, public or not. The type must
			// implement IConfigurationSectionHandler, or this cast throws InvalidCastException.
			IConfigurationSectionHandler sectionHandler = (IConfigurationSectionHandler)Activator.CreateInstance(
				parserType, 
				BindingFlags.Instance 
				| BindingFlags.Public 
				| BindingFlags.NonPublic 
				| BindingFlags.CreateInstance, 
				null, 
				null, 
				null);

			ReflectionPermission.RevertAssert();

			// Delegate parsing of our document to another handler, e.g:
			// - System.Configuration.DictionarySectionHandler
			// - System.Configuration.NameValueFileSectionHandler
			// - System.Configuration.SingleTagSectionHandler
			// which are all built-in .NET configuration handlers
			return sectionHandler.Create(inParent, inConfigContext, newSection);
		}

		#endregion

		/// <summary>
		/// Keep a tag of the <c>setConfig</c> node to prevent infinite recursion.
		/// </summary>
		/// <param name="inSetNode">The node to add to the stack.</param>
		/// <param name="ioProcessStack">The current stack.</param>
		private void PushToStack(XmlNode inSetNode, Stack ioProcessStack)
		{
			XmlAttribute inSetAttribute = inSetNode.Attributes["setname"];

			string inSetName = null;

			if (inSetAttribute != null)
			{
				inSetName = inSetAttribute.Value;

				// A setname already on the stack means an include chain has looped back to itself.
				// With A then B pushed, revisiting A reports "A --> B --> A".
				if (ioProcessStack.Contains(inSetName))
				{
					// format an output string for our exception
					string	sChainPath = inSetName;

					while (ioProcessStack.Count > 0)
					{
						sChainPath = ioProcessStack.Pop().ToString() + " --> " + sChainPath;
					}

					throw new ConfigurationErrorsException("ConfigurationSettingsEx: Infinite recursion path found while processing setConfig: "  + sChainPath);
				}

				ioProcessStack.Push(inSetName);
			}
		}

		/// <summary>
		/// Determine if a node is an actual ConfigurationSectionHandler node.
		/// </summary>
		/// <param name="inNode">The node to examine.</param>
		/// <returns>
		/// True if the node is a handler node.
		/// </returns>
		private bool IsParentHandlerNode(XmlNode inNode)
		{
			// ignore comments and whitespace
			if (IsCommentOrWhitespaceNode(inNode))
			{
				// Every element not filtered out here is copied as a setting, so any new directive
				// or container name must be added here too, or it reaches the delegated handler.
				return false;
			}

			// ignore container nodes
			if (IsMachineConfigNode(inNode))
			{
				return false;
			}

			// ignore container nodes
			if (IsDefaultMachineConfigNode(inNode))
			{
				return false;
			}

			// ignore container nodes
			if (IsDevLevelConfigNode(inNode))
			{
				return false;
			}

			// ignore include command nodes
			if (IsIncludeNode(inNode))
			{
				return false;
			}

			// ignore setconfig command nodes.
			if (IsSetConfigNode(inNode))
			{
				return false;
			}

			// Passes all above tests so it is a handler node.
			return true;
		}

		/// <summary>
		/// These are the XmlNode.Name values the DOM gives whitespace and comment nodes.
		/// </summary>
		private bool IsCommentOrWhitespaceNode(XmlNode inNode)
		{
			return
				inNode.Name == "#whitespace" ||
				inNode.Name == "#comment";
		}

		private bool IsMachineConfigNode(XmlNode inNode)
		{
			return
				inNode.Name == "machineConfig";
		}

		private bool IsDefaultMachineConfigNode(XmlNode inNode)
		{
			return
				inNode.Name == "defaultMachineConfig";
		}

		private bool IsDevLevelConfigNode(XmlNode inNode)
		{
			return
				inNode.Name == "devLevelConfig";
		}

		private bool IsSetConfigNode(XmlNode inNode)
		{
			return
				inNode.Name == "setConfig";
		}

		private bool IsIncludeNode(XmlNode inNode)
		{
			return
				inNode.Name == "include";
		}
		
		/// <summary>
		/// Elements are appended in this order: top-level settings first, then the contents of the
		/// matching machineConfig and devLevelConfig in document order, then defaultMachineConfig
		/// if no machine matched. The delegated handler sees them in that order.
		/// </summary>
		private string ParseSection(XmlNode ioNewSection, XmlNode inSection, Stack ioProcessStack)
		{
			bool hasHandledMachineConfigNode = false;
			bool hasHandleDevLevelConfigNode = false;
			XmlNode defaultMachineConfigNode = null;

			// Handle all the root child nodes that are actual setting handlers
			foreach (XmlNode childNode in inSection.ChildNodes)
			{
				if (IsParentHandlerNode(childNode))
				{
					// Deep clones are appended, so the original configuration nodes are never
					// moved or changed.
					ioNewSection.AppendChild(childNode.CloneNode(true));
				}
			}
			// Now search for our machineNode node and handle the directives in it.
			foreach (XmlNode childNode in inSection.ChildNodes)
			{
				if (IsMachineConfigNode(childNode))
				{
					// Only the first machineConfig that matches this host is applied. Any later
					// match throws.
					if (IamHostMachine(childNode))
					{
						if (!hasHandledMachineConfigNode)
						{
							ParseMachineConfig(ioNewSection, childNode, ioProcessStack);
							hasHandledMachineConfigNode = true;
						}
						else if (hasHandledMachineConfigNode && IamHostMachine(childNode))
						{
							throw new Exception("ConfigurationSettingsEx: ERROR! There are multiple " + 
								"config settings for this machine!");
						}
					}
				}
				else if (IsDefaultMachineConfigNode(childNode))
				{
					// If there are several defaultMachineConfig elements, the last one wins. It is
					// used only when no machineConfig matched this host.
					defaultMachineConfigNode = childNode;
				}
				else if (IsDevLevelConfigNode(childNode) && IamInDevLevel(childNode))
				{
					if (!hasHandleDevLevelConfigNode)
					{
						ParseDevLevelConfig(ioNewSection, childNode, ioProcessStack);
						hasHandleDevLevelConfigNode = true;
					}
					else
					{
						throw new Exception("ConfigurationSettingsEx: ERROR! There are multiple " + 
							"config settings for this envrionment");
					}
				}
			}

			if (!hasHandledMachineConfigNode && defaultMachineConfigNode != null)
			{
				ParseDebugMachineConfig(ioNewSection, defaultMachineConfigNode, ioProcessStack);
			}

			// Now evaluate the machineNode attributes and get the name of the 
			// handler we need to send this configuration to
			string handlerClass = null;

			// parentHandlerType picks the handler that receives the built section. It is not
			// copied to that section.
			XmlAttribute typeAttribute = inSection.Attributes["parentHandlerType"];

			if (typeAttribute != null)
			{
				handlerClass = typeAttribute.Value;
			}
			else
			{
				Assembly systemAssembly = Assembly.GetAssembly(typeof(System.Configuration.NameValueFileSectionHandler));
				// Type.GetType needs an assembly-qualified name for types outside the calling
				// assembly and mscorlib, so the default uses the full name of the
				// System.Configuration handler's assembly.
				handlerClass = "System.Configuration.NameValueFileSectionHandler, " + systemAssembly.FullName;
			}

			// Next copy any attributes on the handler section itself to the
			// default handler specific section.
			foreach (XmlAttribute attribute in inSection.Attributes)
			{
				if (attribute.Name != "parentHandlerType")
				{
					// All other section attributes are copied so the delegated handler reads them
					// as if they were on the original element.
					ioNewSection.Attributes.Append((XmlAttribute) attribute.CloneNode(true));
				}
			}

			return handlerClass;
		}

		private void ParseDebugMachineConfig(XmlNode ioNewSection, XmlNode inDefaultMachineConfigNode, Stack ioProcessStack)
		{
			ParseMachineConfig(ioNewSection, inDefaultMachineConfigNode, ioProcessStack);
		}

		private void ParseSetConfig(XmlNode ioNewSection, XmlNode inSetNode, Stack ioProcessStack)
		{
			PushToStack(inSetNode, ioProcessStack);

			foreach (XmlNode childNode in inSetNode.ChildNodes)
			{
				// Handle all include nodes for this machine
				if (IsIncludeNode(childNode))
				{
					ParseInclude(ioNewSection, childNode, ioProcessStack);
				}
				// Copy over all setting nodes
				else if (IsParentHandlerNode(childNode))
				{
					ioNewSection.AppendChild(childNode.CloneNode(true));
				}
			}

			PopFromStack(ioProcessStack);
		}

		private void PopFromStack(Stack ioProcessStack)
		{
			ioProcessStack.Pop();
		}

		private void ParseInclude(XmlNode ioNewSection, XmlNode inIncludeNode, Stack inProcessStack)
		{
			XmlAttribute includeName = inIncludeNode.Attributes["setname"];

			if (includeName != null)
			{
				// The set is looked up among the siblings of the include's parent, so a setConfig
				// must sit at section level beside machineConfig, defaultMachineConfig and
				// devLevelConfig.
				XmlNode setNode = inIncludeNode.SelectSingleNode("../../setConfig[@setname=\"" + includeName.Value + "\"]");

				// A setname that matches no setConfig is skipped silently. Only a missing setname
				// attribute throws.
				if (setNode != null)
				{
					ParseSetConfig(ioNewSection, setNode, inProcessStack);
				}
			}
			else
			{
				throw new ConfigurationErrorsException("ConfigurationSettingsEx: Missing 'setname' attribute in configuration: " + inIncludeNode.OuterXml);
			}
		}

		private void ParseMachineConfig(XmlNode ioNewSection, XmlNode inMachineConfigNode, Stack ioProcessStack)
		{
			foreach (XmlNode childNode in inMachineConfigNode.ChildNodes)
			{
				// Handle all include nodes for this machine
				if (IsIncludeNode(childNode))
				{
					ParseInclude(ioNewSection, childNode, ioProcessStack);
				}
				// Copy over all setting nodes
				else if (IsParentHandlerNode(childNode))
				{
					ioNewSection.AppendChild(childNode.CloneNode(true));
				}
			}
		}

		private void ParseDevLevelConfig(XmlNode ioNewSection, XmlNode inConfigNode, Stack ioProcessStack)
		{
			foreach (XmlNode childNode in inConfigNode.ChildNodes)
			{
				// Handle all include nodes for this dev level
				if (IsIncludeNode(childNode))
				{
					ParseInclude(ioNewSection, childNode, ioProcessStack);
				}
				// Copy over all setting nodes
				else if (IsParentHandlerNode(childNode))
				{
					ioNewSection.AppendChild(childNode.CloneNode(true));
				}
			}
		}

		/// <summary>
		/// Evaluates the <c>machineConfig</c> element to see if the config
		/// information it contains is intended for the current host machine.
		/// </summary>
		/// <param name="inMachineConfigNode">
		/// The <c>machineConfig</c> element.
		/// </param>
		/// <returns>True if this machineConfig
		/// element is intended for the current host machine.</returns>
		/// <remarks>
		/// Resolves names using <c>Environment.MachineName</c>
		/// and the hostname/hostnameRegEx attributes of the <c>machineConfig</c> 
		/// element.
		/// </remarks>
		protected virtual bool IamHostMachine(XmlNode inMachineConfigNode)
		{
			XmlAttribute nameAttribute = inMachineConfigNode.Attributes["hostname"];

			if (nameAttribute != null)
			{
				string hostName = nameAttribute.Value;

				if (hostName != null && hostName.Length > 0)
				{
					// The attribute allows for a comma separated list of hostnames
					string[] hostNames = hostName.Split(new char[] {','});

					foreach (string singleHostName in hostNames)
					{
						if (CheckHostname(singleHostName))
						{
							return true;
						}
					}
				}
			}

			// The regex is checked only if no listed hostname matched. IsMatch is unanchored and
			// ignores case, so "app" matches both "APP01" and "MYAPP".
			nameAttribute = inMachineConfigNode.Attributes["hostnameRegEx"];

			if (nameAttribute != null)
			{
				string hostNameRegEx = nameAttribute.Value;

				if (hostNameRegEx != null && hostNameRegEx.Length > 0)
				{
					if (CheckHostnameRegEx(hostNameRegEx))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Evaluates the <c>devLevelConfig</c> element to see if the config
		/// information it contains is intended for the current dev level.
		/// </summary>
		/// <param name="inNode">
		/// The <c>devLevelConfig</c> element.
		/// </param>
		/// <returns>True if this devLevelConfig
		/// element is intended for the current dev level.</returns>
		protected bool IamInDevLevel(XmlNode inNode)
		{
			string level = null;
			XmlAttribute levelAttribute = inNode.Attributes["level"];

			if (levelAttribute != null)
			{
				level = levelAttribute.Value;
			}

			// A devLevelConfig without a level attribute never matches. Levels are compared
			// exactly and case-sensitively.
			return (level != null && GetCurrentDevLevel() == level);
		}

		/// <summary>
		/// Check name against Environment.MachineName, return true if
		/// they match.
		/// </summary>
		/// <param name="inHostName">The name to check.</param>
		/// <returns>True if the given name matches this machine.</returns>
		protected bool CheckHostname(string inHostName)
		{
			if (inHostName!=null)
			{
				return Environment.MachineName.ToLower().Equals(inHostName.ToLower());
			}

			return false;
		}

		/// <summary>
		/// Checks a given regular expression against host name, returns
		/// true if the name matches.
		/// </summary>
		/// <param name="inRegExHostName">The regular expression to search.</param>
		/// <returns>True if the given expression matches this machine.</returns>
		protected bool CheckHostnameRegEx(string inRegExHostName)
		{
			if (inRegExHostName!=null)
			{
				Regex re = new Regex(inRegExHostName,RegexOptions.IgnoreCase);
				return re.IsMatch(Environment.MachineName);
			}

			return false;
		}

		/// <summary>
		/// Searches the machine.config file for the 
		/// <c>devLevel</c> element.
		/// </summary>
		/// <returns>The current devLevel.</returns>
		private string GetCurrentDevLevel()
		{
			// The level is cached on this handler instance once found. Files are read in order,
			// and each existing one overrides the last: machine.config, then webenv.config in the
			// .NET config directory, the system directory and the current directory. A file
			// without the key still overrides earlier ones.
			if (m_devLevel == null)
			{
				// locate the machine.configuration file
				string dotNETConfigDirectory = EnvironmentEx.DotNetConfigurationDirectory;
				
				string filename = Path.Combine(dotNETConfigDirectory, "machine.config");
				if (File.Exists(filename))
				{
					m_devLevel = GetDevLevelFromFile(filename);
				}

				filename = Path.Combine(dotNETConfigDirectory, "webenv.config");
				if (File.Exists(filename))
				{
					m_devLevel = GetDevLevelFromFile(filename);
				}

				filename = Path.Combine(Environment.SystemDirectory, "webenv.config");
				if (File.Exists(filename))
				{
					m_devLevel = GetDevLevelFromFile(filename);
				}

				filename = Path.Combine(Environment.CurrentDirectory, "webenv.config");
				if (File.Exists(filename))
				{
					m_devLevel = GetDevLevelFromFile(filename);
				}
			}

			return m_devLevel;
		}

		private string GetDevLevelFromFile(string filename)
		{
			XmlDocument doc = new XmlDocument();
			// With no resolver, loading the file never fetches external DTDs or entities.
			doc.XmlResolver = null;
			doc.Load(filename);

			// last is important
			XmlNode addNode = doc.SelectSingleNode("configuration/appSettings/add[@key=\"DevLevel\"][last()]");

			if (addNode != null)
			{
				XmlAttribute valueAtt = addNode.Attributes["value"];

				if (valueAtt != null)
				{
					return valueAtt.Value;
				}
			}
			
			return string.Empty;
		}
	}
}
