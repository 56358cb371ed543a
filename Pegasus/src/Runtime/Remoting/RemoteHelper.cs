/*
 * Sets up .NET Remoting channels for a process acting as server or client, and builds proxies to
 * objects another process publishes. Each Setup method gets a matched pair of client and server
 * formatter sink providers from GetFormatterSinks and collects the channel settings in a
 * Hashtable. It then has GetChannel build a TCP, HTTP or IPC channel, registers that channel with
 * ChannelServices and returns the name it gave it. ShutDownChannel matches that name, while
 * ShutDownRemoting drops every registered channel. A server calls a SetupAsServer overload and
 * then RegisterServerType for each published type; a client calls SetupAsClient and then
 * GetRemoteObject.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Collections;
using System.Runtime.Serialization.Formatters;
using System.Net;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Ipc;
using System.Net.Sockets;
using Pegasus.Runtime.Remoting.Channels;
using Pegasus.Diagnostics;

namespace Pegasus.Runtime.Remoting
{
    /// <summary>
    /// Keeps no state of its own; every channel it creates lives in the process-wide
    /// ChannelServices registry, so channels set up in one place can be shut down from any other.
    /// </summary>
    public static class RemoteHelper
    {
        /// <summary>
        /// Setup the calling application to be a remoting server.
        /// </summary>
        /// 
        /// <param name="channelType">
        /// The communication channel protocol to use.
        /// </param>
        /// 
        /// <param name="formatterType">
        /// The formatter to use for the streams over the channel.
        /// </param>
        /// 
        /// <param name="port">
        /// The port the channel should operate on.
        /// </param>
        public static string SetupAsServer(RemoteChannelType channelType, RemoteFormatterType formatterType, int port)
        {
            // This overload accepts ports 1 to IPEndPoint.MaxPort (65535), while the overloads it
            // forwards to also accept 0. It passes null subnets, so the channel binds to every
            // network interface.
            ParamCode.AssertRange(port, 1, IPEndPoint.MaxPort, "port");

            return RemoteHelper.SetupAsServer(channelType, formatterType, port, null);
        }

        /// <summary>
        /// Setup the calling application to be a remoting server.
        /// </summary>
        /// 
        /// <param name="channelType">
        /// The communication channel protocol to use.
        /// </param>
        /// 
        /// <param name="formatterType">
        /// The formatter to use for the streams over the channel.
        /// </param>
        /// 
        /// <param name="port">
        /// The port the channel should operate on.
        /// </param>
        /// 
        /// <param name="subnets">
        /// The IP subnets this server should listen on.
        /// If null is passed then it binds to all network interfaces.
        /// </param>
        public static string SetupAsServer(RemoteChannelType channelType, RemoteFormatterType formatterType, int port, string[] subnets)
        {
            ParamCode.AssertRange(port, 0, IPEndPoint.MaxPort, "port");
            //Only resolve a specific IP address if there are subnets passed in, otherwise return null (meaning bind to all available IP)
            IPAddress ipAddress = RemoteHelper.GetValidIPAddress(subnets); 

            // When subnets are given but none matches an address of this machine, ipAddress is the
            // loopback address, so the server then accepts only local connections.
            return RemoteHelper.SetupAsServer(channelType, formatterType, ipAddress, port);
        }

        /// <summary>
        /// Setup the calling application to be a remoting server.
        /// </summary>
        /// 
        /// <param name="channelType">
        /// The communication channel protocol to use.
        /// </param>
        /// 
        /// <param name="formatterType">
        /// The formatter to use for the streams over the channel.
        /// </param>
        /// 
        /// <param name="ipAddress">
        /// The IP address the channel should bind to.
        /// If null is passed then it binds to all network interfaces.
        /// </param>
        /// 
        /// <param name="port">
        /// The port the channel should operate on.
        /// </param>
        public static string SetupAsServer(RemoteChannelType channelType, RemoteFormatterType formatterType, IPAddress ipAddress, int port)
        {
            ParamCode.AssertRange(port, 0, IPEndPoint.MaxPort, "port");

            // Both providers are filled in even though this is a server; the channel gets the
            // pair, so it can also make outgoing calls with the same formatter.
            IClientChannelSinkProvider clientChannelSink;
            IServerChannelSinkProvider serverChannelSink;
            //Get the formatter type
            RemoteHelper.GetFormatterSinks(formatterType, out clientChannelSink, out serverChannelSink);

            //The name for this remoting service
            string name =
                string.Format("Server{0}{1}Address{2}Port{3}",
                                channelType,
                                formatterType,
                                ipAddress,
                                port);

            //Initalize some custom properties for the channel
            IDictionary properties = new Hashtable();
            // The name records every setting: Tcp, Binary, a null address and port 8080 give
            // "ServerTcpBinaryAddressPort8080", as string.Format writes null as an empty string.
            // Different settings therefore give different names, and registering the same settings
            // twice in one process fails in RegisterChannel because the name is already taken.
            properties["name"] = name;
            properties["port"] = port;
            properties["setupAsServer"] = true;
            // An IPC channel names its endpoint by portName rather than by port; here it is made
            // from the number, so port 8080 gives "localhost:8080".
            properties["portName"] = string.Format("localhost:{0}", port);
            // Without an address no bindTo entry is written, which leaves a TCP or HTTP channel
            // listening on all network interfaces.
            if (ipAddress != null)
            {
                properties["bindTo"] = ipAddress.ToString();
            }

            //Get the actual remoting channel
            IChannel channel = RemoteHelper.GetChannel(channelType, properties, clientChannelSink, serverChannelSink);
            //Register the channel for communication
            ChannelServices.RegisterChannel(channel, false);

            //return the name of the channel created.
            return name;
        }

        /// <summary>
        /// Registers a type to be exposed for remote calls.
        /// </summary>
        /// 
        /// <param name="type">
        /// The type to expose.
        /// </param>
        /// 
        /// <param name="name">
        /// The name for the type.  This is how the client is to request
        /// a remote instance of this object.
        /// </param>
        /// 
        /// <param name="mode">
        /// Tells the how to manage the Object, either as a singleton or per client instance.
        /// </param>
        public static void RegisterServerType(Type type, string name, System.Runtime.Remoting.WellKnownObjectMode mode)
        {
            ParamCode.AssertNotNull(type, "type");
            ParamCode.AssertNotEmpty(name, "name");

            System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownServiceType(type, name, mode);
        }

        /// <summary>
        /// Setup the calling applicaiton to be a remoting client.
        /// </summary>
        /// 
        /// <param name="channelType">
        /// The communication channel protocol to use.
        /// </param>
        /// 
        /// <param name="formatterType">
        /// The formatter to use for the streams over the channel.
        /// </param>
        public static string SetupAsClient(RemoteChannelType channelType, RemoteFormatterType formatterType)
        {
            // Port 0 is passed on, so the channel name ends in "Port0", e.g.
            // "ClientTcpBinaryPort0".
            return RemoteHelper.SetupAsClient(channelType, formatterType, 0);
        }

        /// <summary>
        /// Setup the calling application to be a remoting client.
        /// </summary>
        /// 
        /// <param name="channelType">
        /// The communication channel protocol to use.
        /// </param>
        /// 
        /// <param name="formatterType">
        /// The formatter to use for the streams over the channel. 
        /// </param>
        /// 
        /// <param name="port">
        /// The port the channel should operate on.
        /// </param>
        public static string SetupAsClient(RemoteChannelType channelType, RemoteFormatterType formatterType, int port)
        {
            ParamCode.AssertRange(port, 0, IPEndPoint.MaxPort, "port");

            // As in SetupAsServer, both providers are created and handed to the channel, so it
            // uses one formatter whichever way a call travels.
            IClientChannelSinkProvider clientChannelSink;
            IServerChannelSinkProvider serverChannelSink;
            //Get the formatter type
            RemoteHelper.GetFormatterSinks(formatterType, out clientChannelSink, out serverChannelSink);

            //The name for this remoting service
            string name =
                string.Format("Client{0}{1}Port{2}",
                                channelType,
                                formatterType,
                                port);

            //Initalize some custom properties for the channel
            IDictionary properties = new Hashtable();
            // The name has no address part, e.g. Http, Soap and port 0 give "ClientHttpSoapPort0";
            // a second SetupAsClient with the same arguments in one process fails at registration
            // because that name is already taken.
            properties["name"] = name;
            properties["port"] = port;
            // No portName or bindTo is set for a client, unlike SetupAsServer.
            properties["setupAsServer"] = false;

            //Get the actual remoting channel
            IChannel channel = RemoteHelper.GetChannel(channelType, properties, clientChannelSink, serverChannelSink);

            //Register the channel for communication
            ChannelServices.RegisterChannel(channel, false);

            //return the name of the channel created.
            return name;
        }

        /// <summary>
        /// Shuts down all communication Channels.
        /// </summary>
        public static void ShutDownRemoting()
        {
            // Unregistering a channel also stops it listening. Every channel registered in the
            // process goes, including ones not created through this class, and with no channels
            // registered nothing happens.
            IChannel[] iChannels = ChannelServices.RegisteredChannels;
            if (iChannels != null)
            {
                foreach (IChannel channel in iChannels)
                {
                    ChannelServices.UnregisterChannel(channel);
                }
            }
        }

        /// <summary>
        /// Shutdown a specific channel.
        /// </summary>
        /// 
        /// <param name="name">
        /// The name of the channel to shut down.
        /// </param>
        public static void ShutDownChannel(string name)
        {
            IChannel[] iChannels = ChannelServices.RegisteredChannels;
            if (iChannels != null)
            {
                foreach (IChannel channel in iChannels)
                {
                    // The comparison is exact and case-sensitive, so pass the string a Setup
                    // method returned; a name matching no channel leaves everything as it was.
                    if (channel.ChannelName == name)
                    {
                        ChannelServices.UnregisterChannel(channel);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves a reference to an instance of the specified remote object.
        /// </summary>
        /// 
        /// <param name="channelType">
        /// The communication channel protocol to use.
        /// </param>
        /// 
        /// <param name="server">
        /// The server to connect to to retrieve the remote object.
        /// </param>
        /// 
        /// <param name="port">
        /// The port the channel is listening on.
        /// </param>
        /// 
        /// <param name="name">
        /// The name of the remote object to activate.
        /// This is how the server is actually connected to.
        /// <para/> There may be multiple remote objects available at a specific port
        /// `        it is this name that allows to reference to a specific
        /// object.
        /// </param>
        public static object GetRemoteObject(RemoteChannelType channelType, string server, int port, string name)
        {
            // All three checks run before the URL is built, so a bad argument fails here rather
            // than at the first remote call.
            ParamCode.AssertNotEmpty(server, "server");
            ParamCode.AssertRange(port, 0, IPEndPoint.MaxPort, "port");
            ParamCode.AssertNotEmpty(name, "name");

            //the root reference Uri
            String url = "";

            switch (channelType)
            {
                case RemoteChannelType.Tcp:
                    url = string.Format("tcp://{0}:{1}/{2}", server, port, name);
                    break;
                case RemoteChannelType.Http:
                    url = string.Format("http://{0}:{1}/{2}", server, port, name);
                    break;
                case RemoteChannelType.Ipc:
                    url = string.Format("ipc://{0}:{1}/{2}", server, port, name);
                    break;
                default:
                    // Reached for a value outside the three channel types, such as an int cast to
                    // RemoteChannelType.
                    throw new ArgumentException("Unknown channel type", "channelType");
            }

            //retrieve the object from the remote server
            return Activator.GetObject(typeof(MarshalByRefObject), url);
        }

        /// <summary>
        /// Returns a client and a server formatter sink provider for the same format, so what one
        /// side's provider writes is read with the matching formatter on the other side.
        /// </summary>
        private static void GetFormatterSinks(RemoteFormatterType formatterType, out IClientChannelSinkProvider clientChannelSink, out IServerChannelSinkProvider serverChannelSink)
        {
            clientChannelSink = null;
            serverChannelSink = null;

            switch (formatterType)
            {
                case RemoteFormatterType.Binary:
                    clientChannelSink = new BinaryClientFormatterSinkProvider();
                    serverChannelSink = new BinaryServerFormatterSinkProvider();
                    ((BinaryServerFormatterSinkProvider)serverChannelSink).TypeFilterLevel = TypeFilterLevel.Full;
                    break;
                case RemoteFormatterType.Soap:
                    clientChannelSink = new SoapClientFormatterSinkProvider();
                    serverChannelSink = new SoapServerFormatterSinkProvider();
                    ((SoapServerFormatterSinkProvider)serverChannelSink).TypeFilterLevel = TypeFilterLevel.Full;
                    break;
                // PegasusXml uses this library's XML formatter sink providers; no type filter
                // level is set on these.
                case RemoteFormatterType.PegasusXml:
                    clientChannelSink = new XmlClientFormatterSinkProvider();
                    serverChannelSink = new XmlServerFormatterSinkProvider();
                    break;
                // An undefined formatter value stops setup before any channel is built.
                default:
                    throw new ArgumentException("Unknown formatter type", "formatterType");
            }
        }

        /// <summary>
        /// Builds the channel class for the chosen protocol from the shared settings table and the
        /// provider pair; the channel comes back unregistered and the callers register it.
        /// </summary>
        private static IChannel GetChannel(RemoteChannelType channelType, IDictionary properties, IClientChannelSinkProvider clientChannelSink, IServerChannelSinkProvider serverChannelSink)
        {
            IChannel channel = null;

            switch (channelType)
            {
                case RemoteChannelType.Tcp:
                    channel = new TcpChannel(properties, clientChannelSink, serverChannelSink);
                    break;
                case RemoteChannelType.Http:
                    channel = new HttpChannel(properties, clientChannelSink, serverChannelSink);
                    break;
                case RemoteChannelType.Ipc:
                    channel = new IpcChannel(properties, clientChannelSink, serverChannelSink);
                    break;
                default:
                    throw new ArgumentException("Unknown channel type", "channelType");
            }

            return channel;
        }

        /// <summary>
        /// Returns the first address of this machine that lies in one of the given subnets, trying
        /// the subnets in order and, within each, the machine's addresses in the order DNS lists
        /// them.
        /// </summary>
        private static IPAddress GetValidIPAddress(string[] subnets)
        {
            if (subnets == null)
            {
                return null;
            }

            // The fallback when no subnet matches, including an empty subnets array, which skips
            // the loops entirely.
            IPAddress ipAddress = IPAddress.Loopback;
            // The address list can hold IPv4 and IPv6 entries; the length check below compares
            // each only with subnets of the same family (4 or 16 bytes).
            IPAddress[] machineAddresses = Dns.GetHostEntry(Environment.MachineName).AddressList;
            foreach (string subnet in subnets)
            {
                foreach (IPAddress machineAddress in machineAddresses)
                {
                    byte[] machineBytes = machineAddress.GetAddressBytes();
                    // Each subnet must be a literal IP address; IPAddress.Parse throws
                    // FormatException otherwise.
                    byte[] subnetBytes = IPAddress.Parse(subnet).GetAddressBytes();
                    if (machineBytes.Length == subnetBytes.Length)
                    {
                        //the subnet's trailing zero bytes are its host part; the bytes before them must be equal
                        int length = subnetBytes.Length;
                        // E.g. a four-byte subnet ending in two zero bytes trims to length 2, so
                        // any machine address sharing its first two bytes matches; a zero byte
                        // followed by a non-zero byte is not trimmed, and a subnet with no
                        // trailing zeros must equal the machine address exactly.
                        while (length > 0 && subnetBytes[length - 1] == 0)
                        {
                            length--;
                        }
                        bool match = true;
                        for (int i = 0; i < length; i++)
                        {
                            match = match && (machineBytes[i] == subnetBytes[i]);
                        }
                        if (match)
                        {
                            //matched subnet and ip address
                            return machineAddress;
                        }
                    }
                }
            }

            return ipAddress;
        }
    }
}
