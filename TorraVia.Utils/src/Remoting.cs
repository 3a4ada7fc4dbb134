/*
 * Passes a document path from one process to another over .NET Remoting IPC. The receiving process
 * calls Server.StartServer, which opens an IPC channel named PortName and publishes RemoteObject
 * as a singleton. The sending process calls SendDocumentPath, which maps RemoteObject to that URL,
 * so constructing it yields a proxy and ChangeDocument runs in the server. There, ChangeDocument
 * raises the static DocumentPathReceived event, so handlers attached in the receiving process get
 * the path. Both sides read the same PortName field.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Channels;

using System.Security.Policy;
using System.Security.Permissions;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels.Ipc;



namespace TorraVia.Utils
{
    public class Remoting
    {
        // The IPC port name that the server listens on and the client sends to.
        public static string PortName = "localhost:9090";

        // Method called by client
        [SecurityPermissionAttribute(SecurityAction.Demand)]
        public static void SendDocumentPath(string documentPath)
        {

            IpcChannel clientChannel = new IpcChannel();

            ChannelServices.RegisterChannel(clientChannel, false);

            // After this registration, new RemoteObject() below creates a proxy to the server's
            // object, not a local instance.
            RemotingConfiguration.RegisterWellKnownClientType(new WellKnownClientTypeEntry(typeof(RemoteObject), "ipc://" + PortName + "/RemoteObject.rem"));

            string uri;
            // The message sink is only used to log the channel URI and the sink type to the
            // console; the actual call goes through the proxy.
            IMessageSink messageSink = clientChannel.CreateMessageSink("ipc://" + PortName + "/RemoteObject.rem", null, out uri);
            System.Console.WriteLine("The URI of the message sink is {0}.", uri);
            if (messageSink != null)
            {
                System.Console.WriteLine("The type of the message sink is {0}.", messageSink.GetType().ToString());
            }

            RemoteObject remoteObject = new RemoteObject();
            System.Console.WriteLine("The client is invoking the remote object.");
            remoteObject.ChangeDocument(documentPath);
        }

        //--------------------------------------------------------------------------------------------------------------------
        public class Server
        {
            [SecurityPermissionAttribute(SecurityAction.Demand)]
            public void StartServer()
            {

                IpcChannel serverChannel = new IpcChannel(PortName);
                ChannelServices.RegisterChannel(serverChannel, false);

                System.Console.WriteLine("The name of the channel is {0}.", serverChannel.ChannelName);
                System.Console.WriteLine("The priority of the channel is {0}.", serverChannel.ChannelPriority);

                ChannelDataStore channelData = ((ChannelDataStore)serverChannel.ChannelData);
                foreach (string uri in channelData.ChannelUris)
                {
                    System.Console.WriteLine("The channel URI is {0}.", uri);
                }
                // Singleton mode means one RemoteObject instance serves every client call.
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemoteObject), "RemoteObject.rem", WellKnownObjectMode.Singleton);
                string[] urls = serverChannel.GetUrlsForUri("RemoteObject.rem");
                if (urls.Length > 0)
                {
                    string objectUrl = urls[0];
                    string objectUri;
                    string channelUri = serverChannel.Parse(objectUrl, out objectUri);
                    System.Console.WriteLine("The object URI is {0}.", objectUri);
                    System.Console.WriteLine("The channel URI is {0}.", channelUri);
                    System.Console.WriteLine("The object URL is {0}.", objectUrl);
                }
            }
        }


        //====================================================================================================================
        public class RemoteObject : MarshalByRefObject
        {
            public delegate void DocumentPathReceivedEventHandler(string documentPath);
            /// <summary>
            /// The event is static, so subscribers attach to the type and are reached whichever
            /// instance remoting creates. With no subscriber, the path is dropped.
            /// </summary>
            static public event DocumentPathReceivedEventHandler DocumentPathReceived;

            public void ChangeDocument(string documentPath)
            {

                if (DocumentPathReceived != null)
                {
                    DocumentPathReceived(documentPath);
                }

            }
        }

    }



}
