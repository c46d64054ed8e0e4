/*
 * Each test builds a Harness with its server, adds a ClientWork and drives it with the Harness's
 * Connect or RunUntil until the client reaches the state under test. The checks then read the
 * client's user values and the server's counters: the user record, players online, connections
 * accepted and frames received.
 */
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>ClientWork connects to the server and signs in; and its error paths.</summary>
public class ClientWorkTests
{
	[Fact]
	public void ConnectsAndSignsInAsGuest()
	{
		using (var h = new Harness()) {
			ClientWork client = h.AddClient();

			Assert.True(Harness.Connect(client));

			ServerUser server = h.Server.FindUser(client.user.userID);
			Assert.NotNull(server);
			Assert.Equal(server.Coins, client.user.CoinsNum);
			Assert.Equal(1000u, client.user.CoinsNum);
			Assert.Equal(0u, client.user.TimeToSpinWheel);
			Assert.Equal(1, h.Server.PlayersOnline);
		}
	}

	[Fact]
	public void NewerServerVersionAsksForAnUpdate()
	{
		using (var h = new Harness(new ServerOptions { Version = "1.1" })) {
			EngineHost.Version = "1.0.9";
			ClientWork client = h.AddClient();

			Assert.True(Harness.RunUntil(client.NeedToUpdateNow));
			Assert.False(client.IsConnectedToServer());
		}
	}

	[Fact]
	public void NoServerGivesInternetErrorAndTriesAgain()
	{
		using (var h = new Harness()) {
			ClientWork client = h.AddClient();
			// The list URL points at port 1, where the test expects no answer, so the client
			// reaches its internet-error state; switching back to the server's own list URL must
			// then let the same client connect.
			client.serverListURL = "http://" + Harness.Host + ":1/work/stonetower/getParamsString.php";

			Assert.True(Harness.RunUntil(client.IsInternetErrorNow));
			client.serverListURL = h.Server.ServerListURL;
			Assert.True(Harness.Connect(client));
		}
	}

	[Fact]
	public void CorruptAnswersAreResentThenTheClientReconnects()
	{
		using (var h = new Harness()) {
			// The first three answers come back corrupt: the auth frame is resent until the client
			// gives up on that connection and opens a second one.
			h.Server.CorruptNextAnswers(3);
			ClientWork client = h.AddClient();

			Assert.True(Harness.Connect(client, 60f));
			Assert.Equal(2, h.Server.ConnectionsAccepted);
			Assert.Equal(5, h.Server.FramesReceived);	// auth three times on the first connection, then auth and params
		}
	}
}
