using System;
using System.Runtime.Remoting.Channels;
using System.Threading;
using TorraVia.Utils;
using Xunit;

namespace TorraVia.Tests.Utils
{
	public class RemotingTests
	{
		[Fact]
		public void PathSentByASecondStartReachesTheRunningServer()
		{
			// A name of its own, so that a running program or another test run cannot clash.
			Remoting.PortName = "torravia-test-" + Guid.NewGuid().ToString("N");
			string received = null;
			ManualResetEvent done = new ManualResetEvent(false);
			Remoting.RemoteObject.DocumentPathReceivedEventHandler handler = p => { received = p; done.Set(); };
			Remoting.RemoteObject.DocumentPathReceived += handler;
			// The second start is another process: here another application domain, with its own channels.
			AppDomain client = AppDomain.CreateDomain("second start", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				new Remoting.Server().StartServer();
				client.SetData("port", Remoting.PortName);
				client.DoCallBack(SendFromClient);
				Assert.True(done.WaitOne(10000));
				Assert.Equal("/models/street.tvx", received);
			}
			finally
			{
				Remoting.RemoteObject.DocumentPathReceived -= handler;
				AppDomain.Unload(client);
				IChannel channel = ChannelServices.GetChannel("ipc");
				if (channel != null)
					ChannelServices.UnregisterChannel(channel);
			}
		}

		private static void SendFromClient()
		{
			Remoting.PortName = (string)AppDomain.CurrentDomain.GetData("port");
			Remoting.SendDocumentPath("/models/street.tvx");
		}
	}
}
