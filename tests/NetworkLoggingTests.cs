/*
 * Checks the network logging path end to end against an in-process logging server built from a
 * JSON config. Custom types must round-trip through a raw Photon peer, NetworkLogging must send
 * logs and receive news and radio lists, and it must follow a redirect and back off after a
 * refused connect. Each test starts a server with StartServer and then a fresh component with
 * StartNetworkLogging. Frames are pumped with Player.RunUntil so that the component's per-frame
 * work runs. The "Player" collection keeps these tests from running in parallel with other tests
 * that share the player.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExitGames.Client.Photon;
using LoggingServerStandIn;
using Quavolia.Common.Network;
using ShroudDatabase;
using UnityEngine;
using Xunit;

[Collection("Player")]
public class NetworkLoggingTests
{
	/// <summary>
	/// Ignores everything but events and forwards each event to OnEvent, which the test assigns
	/// before calling Service.
	/// </summary>
	private class EventListener : IPhotonPeerListener
	{
		public Action<EventData> OnEvent;

		void IPhotonPeerListener.DebugReturn(DebugLevel level, string message)
		{
		}

		void IPhotonPeerListener.OnOperationResponse(OperationResponse operationResponse)
		{
		}

		void IPhotonPeerListener.OnStatusChanged(StatusCode statusCode)
		{
		}

		void IPhotonPeerListener.OnEvent(EventData eventData)
		{
			// Throws NullReferenceException if an event arrives before OnEvent is assigned.
			OnEvent(eventData);
		}
	}

	/// <summary>
	/// The config file is deleted in finally, even if construction throws. The server can therefore
	/// read its config only while it is being constructed. The new server also replaces
	/// LoggingServer.Current.
	/// </summary>
	private static LoggingServer StartServer(string json)
	{
		string file = Path.GetTempFileName();
		try
		{
			File.WriteAllText(file, json);
			return LoggingServer.Current = new LoggingServer(file);
		}
		finally
		{
			File.Delete(file);
		}
	}

	private static NetworkLogging StartNetworkLogging()
	{
		Player.Reset();
		return new GameObject("NetworkLogging").AddComponent<NetworkLogging>();
	}

	[Fact]
	public void CustomTypesCrossThePeerThroughTheirSerializers()
	{
		// Types are registered before any traffic, since both ends serialize the parameters
		// through them.
		CustomTypes.Register();
		LoggingServer server = StartServer("{}");
		var listener = new EventListener();
		var peer = new PhotonPeer(listener, ConnectionProtocol.Udp);
		peer.Connect("127.0.0.1:5057", "Logging");
		peer.Service();
		// One Service call is expected to finish the connect to the in-process server.
		Assert.Equal(PeerStateValue.Connected, peer.PeerState);

		// Capacity is 16 but only 4 bytes are written, so the round trip must carry the written
		// length rather than the capacity.
		var buffer = new DataBuffer(16);
		buffer.Write(new byte[] { 1, 2, 0, 250 }, 0, 4);
		MongoObjectId mongoId = MongoObjectId.GenerateNewId();
		var sent = new Dictionary<byte, object>
		{
			{ 1, new PlotId("plot-\u00e9-7") },
			{ 2, mongoId },
			{ 3, new InventoryId("0123456789abcdef01234567") },
			{ 4, buffer },
			// Empty values travel as zero length and come back as Empty or null.
			{ 5, PlotId.Empty },
			{ 6, MongoObjectId.Empty },
			{ 7, new DataBuffer(4) },
		};
		Dictionary<byte, object> received = null;
		listener.OnEvent = eventData =>
		{
			received = eventData.Parameters;
			// A received DataBuffer is valid only until the deserialize cache is returned.
			var data = (DataBuffer)received[4];
			Assert.Equal(new byte[] { 1, 2, 0, 250 }, data.ToArray());
			// Called inside the handler and after the buffer check. The other parameters stay in
			// received for the asserts after Service.
			CustomTypes.DeserializeCacheContext.ReturnToCache();
		};
		server.SendEvent(200, sent);
		// The event is dispatched to the listener during this Service call, so received is set
		// when it returns.
		peer.Service();

		Assert.NotNull(received);
		Assert.Equal(new PlotId("plot-\u00e9-7"), received[1]);
		Assert.Equal(mongoId, received[2]);
		// InventoryId is compared through its Id string.
		Assert.Equal("0123456789abcdef01234567", ((InventoryId)received[3]).Id);
		Assert.Equal(PlotId.Empty, received[5]);
		Assert.Equal(MongoObjectId.Empty, received[6]);
		// The empty DataBuffer is the one value that comes back as null.
		Assert.Null(received[7]);
		peer.StopThread();
	}

	[Fact]
	public void LogsReachTheServerAndNewsAndRadioComeBack()
	{
		// Three news entries are configured, but the waits below expect two, keyed 3 and m. The
		// entry under x is not kept.
		LoggingServer server = StartServer(@"{
			""newsOfTheDay"": { ""m"": { ""t"": ""Welcome"", ""e"": 1 }, ""3"": { ""t"": ""Patch day"", ""e"": 1 }, ""x"": { ""t"": ""dropped"" } },
			""internetRadioURLs"": { ""Classic"": ""http://127.0.0.1:8000/classic"" }
		}");
		NetworkLogging networkLogging = StartNetworkLogging();
		// Both lists arrive asynchronously, so frames are pumped until both counts match or the
		// limit of 10 is reached.
		Assert.True(Player.RunUntil(() => networkLogging.InternetRadioURLs.Count == 1 && networkLogging.ServerMessages.Count == 2, 10));

		Assert.Equal("http://127.0.0.1:8000/classic", networkLogging.InternetRadioURLs.GetValueAsString("Classic"));
		Assert.Equal(new[] { "3", "m" }, networkLogging.ServerMessages.Keys.OrderBy(k => k));
		Assert.Equal("Welcome", networkLogging.ServerMessages.GetValueAsJSONPropertyBag("m").GetValueAsString("t"));
		// On connect the component reports system info and its version as warnings, recorded as
		// "Level: text".
		Assert.Contains(server.Logs, l => l.StartsWith("Warning: SystemInfo, graphicsDeviceName="));
		Assert.Contains(server.Logs, l => l.StartsWith("Warning: " + GameVersion.GetFullVersionString() + ", LocalTime="));

		// Exceptions that reach Unity's log are sent; plain logs and errors are not.
		Debug.LogError("not sent");
		Debug.LogException(new InvalidOperationException("sent once"));
		networkLogging.LogEvent("explicit event", LogType.Error);
		// The explicit error is logged after the exception, so waiting for it gives the exception
		// time to arrive. Assert.Single then checks that it was sent exactly once.
		Assert.True(Player.RunUntil(() => server.Logs.Any(l => l == "Error: explicit event"), 10));
		Assert.Single(server.Logs, l => l.StartsWith("Exception: ") && l.Contains("sent once"));
		Assert.DoesNotContain(server.Logs, l => l.Contains("not sent"));

		// A change event adds the new key, keeps the old ones and is announced once per changed key.
		int changes = 0;
		networkLogging.NewsOfTheDayChanged += (before, after) => changes++;
		// Only key 4 is added; y is dropped like x was, and 3 and m stay.
		server.SetNewsOfTheDay(@"{ ""4"": { ""t"": ""Event tonight"" }, ""y"": { ""t"": ""dropped"" } }");
		Assert.True(Player.RunUntil(() => networkLogging.ServerMessages.ContainsKey("4"), 10));
		Assert.Equal(new[] { "3", "4", "m" }, networkLogging.ServerMessages.Keys.OrderBy(k => k));
		Assert.Equal(1, changes);
	}

	[Fact]
	public void RedirectIsFollowedAndConnectionErrorsBackOff()
	{
		// One server answers on both ports and records every connect address. The first entry is
		// the initial connect and the second is the redirected one.
		LoggingServer server = StartServer(@"{ ""redirect"": ""127.0.0.1:5058"", ""internetRadioURLs"": { ""One"": ""x"" } }");
		NetworkLogging networkLogging = StartNetworkLogging();
		Assert.True(Player.RunUntil(() => networkLogging.InternetRadioURLs.Count == 1, 10));
		Assert.Equal(2, server.ConnectAddresses.Length);
		Assert.EndsWith(":5057", server.ConnectAddresses[0]);
		Assert.Equal("127.0.0.1:5058", server.ConnectAddresses[1]);

		// A refused connect is not retried during the back-off, and what is logged then is dropped.
		server = StartServer(@"{ ""refuse"": true }");
		networkLogging = StartNetworkLogging();
		Assert.True(Player.RunUntil(() => server.ConnectAddresses.Length == 1, 10));
		// From here a connect would succeed and show up as a second address, so a single address
		// proves that no retry happened.
		server.RefuseConnections = false;
		networkLogging.LogEvent("during back-off", LogType.Error);
		int frames = 0;
		// The return value is ignored; this only pumps 30 frames as the window being checked.
		Player.RunUntil(() => ++frames == 30, 10);
		Assert.Single(server.ConnectAddresses);
		Assert.Empty(server.Logs);
	}
}
