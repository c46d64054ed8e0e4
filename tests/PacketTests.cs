/*
 * Each test builds bytes with the Protocol and Answers helpers and passes them through Packet's
 * request builder, its frame check or ClientWork's private receive path, then compares field by
 * field. Engine state is reset for every test, since xUnit builds a new instance per test.
 * Reaching ClientWork's receive members by reflection ties the tests to their private names and
 * signatures.
 */
using System;
using System.Collections;
using System.Reflection;
using GameServer;
using UnityEngine;
using Xunit;

// Packet's rules, each once. Answers are built with the server stand-in's encoder and read
// by ClientWork's own receive code, so the test shows that both sides of the wire format agree.
public class PacketTests
{
	public PacketTests()
	{
		EngineHost.Reset();
	}

	[Fact]
	public void RequestWithMarkersAndEscapeInItsBodyComesBackWhole()
	{
		Packet packet = new Packet();
		byte[] prepare = new byte[ClientWork.sendBufferSize];
		byte[] send = new byte[ClientWork.sendBufferSize];
		// The three bytes that mark and escape frames, put in both stone arrays so the request
		// builder must escape them.
		byte[] awkward = { Protocol.BeginPacket, Protocol.EndPacket, Protocol.Escape };

		int size = packet.CreateGetBotAndOpponentStones(awkward, awkward, prepare, send);

		Assert.True(size > 2);
		Assert.Equal((byte)Packet.eCheckValues.BeginPacket, send[0]);
		Assert.Equal((byte)Packet.eCheckValues.EndPacket, send[size - 1]);
		byte[] body = send[1..(size - 1)];
		// Neither marker may appear inside the body, so the awkward bytes went out escaped.
		Assert.DoesNotContain((byte)Packet.eCheckValues.BeginPacket, body);
		Assert.DoesNotContain((byte)Packet.eCheckValues.EndPacket, body);
		// The payload before escaping: the BotStones code, three 32-bit values 0, 0 and 1, then
		// each array with its length 3 in front.
		byte[] expected = new PayloadWriter().U8(Protocol.BotStones).U32(0).U32(0).U32(1)
			.U8(3).Bytes(awkward).U8(3).Bytes(awkward).ToArray();
		// Decoding the body gives the payload back with the awkward bytes whole.
		Assert.Equal(expected, Protocol.DecodeBody(body, body.Length));
		// The check rewrites the body in place and returns the payload's length, so the leading
		// bytes must equal the payload.
		int length = packet.checkAndPreparePacket(body, body.Length);
		Assert.Equal(expected, body[..length]);
	}

	[Fact]
	public void FrameWithOneChangedByteIsRefused()
	{
		// A valid credits answer, framed, then stripped of its markers as the receive loop keeps
		// it.
		byte[] frame = Protocol.Frame(Answers.Credits(Protocol.NoError, 1234, 0));
		byte[] body = frame[1..^1];
		// Cloned because the check rewrites the array it is given; the unchanged body passes.
		Assert.True(new Packet().checkAndPreparePacket((byte[])body.Clone(), body.Length) > 0);

		for (int i = 0; i < body.Length; i++)
		{
			byte[] changed = (byte[])body.Clone();
			// Flipping the lowest bit of any single byte, header or data, must make the check
			// fail.
			changed[i] ^= 0x01;
			Packet packet = new Packet();
			Assert.True(packet.checkAndPreparePacket(changed, changed.Length) <= 0, "byte " + i);
			// A refused frame leaves the user's coins at 0.
			Assert.Equal(0u, packet.user.CoinsNum);
		}
	}

	[Fact]
	public void ProgramVersionsOrderAndGarbageGivesZero()
	{
		// Parts compare as numbers: 10 is above 9, where string order would put it below.
		Assert.True(Packet.GetProgramVersionFromString("1.2.10") > Packet.GetProgramVersionFromString("1.2.9"));
		Assert.True(Packet.GetProgramVersionFromString("1.2.9") > 0);
		// Null, empty, letters, a non-number part, four parts and a negative part all give 0.
		foreach (string garbage in new[] { null, "", "abc", "1.x", "1.2.3.4", "-1.0" })
			Assert.Equal(0, Packet.GetProgramVersionFromString(garbage));
	}

	[Fact]
	public void FixedAnswerIsReadIntoTheUser()
	{
		ServerUser user = new ServerUser { Coins = 4321, Wins = 7, Fails = 3, Cups = 12, MaxTower = 25, Flags = 3 };
		ClientWork client = NewClient();

		// Besides the user, the answer carries the program version, the wheel time 3600 and the
		// places 5 and 9.
		Packet.GetParamsAnswer answer = (Packet.GetParamsAnswer)Receive(client,
			Answers.Params(Protocol.NoError, 2003004, user, 3600, 5, 9), typeof(Packet.GetParamsAnswer));

		Assert.Equal(0, answer.ServerError);
		Assert.Equal(2003004u, answer.ProgramVersion);
		Assert.Equal(3600u, answer.TimeToSpinWheel);
		// The user's values land in client.user together with the wheel time and both places.
		Assert.Equal(4321u, client.user.CoinsNum);
		Assert.Equal(7u, client.user.Wins);
		Assert.Equal(3u, client.user.Fails);
		Assert.Equal(12u, client.user.Cups);
		Assert.Equal(25, client.user.maxTower);
		Assert.Equal(3, client.user.GameFlags);
		Assert.Equal(3600u, client.user.TimeToSpinWheel);
		Assert.Equal(5u, client.user.PlaceCups);
		Assert.Equal(9u, client.user.PlaceMaxTower);
	}

	[Fact]
	public void RatingTableAnswerIsReadWithItsRecords()
	{
		ServerUser anna = new ServerUser { UserID = 41, SocialNetType = 1, SocialID = "5551234", Name = "Анна", Wins = 9, Fails = 2, Cups = 30, Coins = 800, MaxTower = 14, Flags = 1 };
		// A guest with no social network and an empty name, listed first.
		ServerUser guest = new ServerUser { UserID = 42, SocialNetType = 0, Name = "", Wins = 1, Fails = 6, Cups = 2, Coins = 50, MaxTower = 31, Flags = 0 };
		ClientWork client = NewClient();

		// Rows keep their order; each carries its place in cups and in max tower.
		Packet.RatingTablePreparedAnswerPacket answer = (Packet.RatingTablePreparedAnswerPacket)Receive(client,
			Answers.RatingTable(Protocol.NoError, 3, 1, 17, new[] { new RatingRow(guest, 4, 1), new RatingRow(anna, 1, 2) }),
			typeof(Packet.RatingTablePreparedAnswerPacket));

		Assert.Equal(0, answer.header.serverError);
		Assert.Equal(3u, answer.header.userCupsPlace);
		Assert.Equal(1u, answer.header.userMaxTowerPlace);
		Assert.Equal(17u, answer.header.allPlacesNum);
		Assert.Equal(2, answer.recordsList.Count);
		Packet.RatingTableRecord first = (Packet.RatingTableRecord)answer.recordsList[0];
		Assert.Equal(42u, first.header.userID);
		Assert.Equal(31, first.header.maxTower);
		Assert.Equal(1u, first.header.placeMaxTower);
		Assert.Equal(0, first.header.socialNetType);
		Assert.Equal(0, first.header.showSocialURLToOther);
		// Without a social network the record has no url and no name, and its social url is not
		// shown to others.
		Assert.Null(first.url);
		Assert.Null(first.name);
		Packet.RatingTableRecord second = (Packet.RatingTableRecord)answer.recordsList[1];
		Assert.Equal(41u, second.header.userID);
		Assert.Equal(9u, second.header.wins);
		Assert.Equal(2u, second.header.fails);
		Assert.Equal(30u, second.header.cups);
		Assert.Equal(800u, second.header.coinsNum);
		Assert.Equal(14, second.header.maxTower);
		Assert.Equal(1u, second.header.placeCups);
		Assert.Equal(2u, second.header.placeMaxTower);
		Assert.Equal(1, second.header.socialNetType);
		Assert.Equal(1, second.header.showSocialURLToOther);
		// With a social network the url field holds the social id, and the name comes through in
		// non-ASCII letters.
		Assert.Equal("5551234", second.url);
		Assert.Equal("Анна", second.name);
	}

	[Fact]
	public void BetsAnswerIsReadWithItsRecords()
	{
		ClientWork client = NewClient();

		// The second bet has values above one byte (258, 300) and above 16 bits (70000, 130000),
		// so the wider fields are exercised.
		Packet.GetBetsAnswer answer = (Packet.GetBetsAnswer)Receive(client,
			Answers.Bets(Protocol.NoError, new[] { new Bet(3, 500, 900, 5, 2, 1, 1), new Bet(258, 70000, 130000, 300, 2, 0, 0) }),
			typeof(Packet.GetBetsAnswer));

		Assert.Equal(0, answer.header.serverError);
		Assert.Equal(2, answer.header.betsNum);
		Assert.Equal(2, answer.recordsList.Count);
		Packet.GetBetsAnswerBetDcr bet = (Packet.GetBetsAnswerBetDcr)answer.recordsList[0];
		Assert.Equal(3, bet.betID);
		Assert.Equal(500u, bet.betSum);
		Assert.Equal(900u, bet.winSum);
		Assert.Equal(5, bet.winCups);
		Assert.Equal(2, bet.loseCups);
		Assert.Equal(1, bet.active);
		Assert.Equal(1, bet.needCupsForBet);
		bet = (Packet.GetBetsAnswerBetDcr)answer.recordsList[1];
		Assert.Equal(258, bet.betID);
		Assert.Equal(70000u, bet.betSum);
		Assert.Equal(130000u, bet.winSum);
		Assert.Equal(300, bet.winCups);
		Assert.Equal(0, bet.active);
		Assert.Equal(0, bet.needCupsForBet);
	}

	[Fact]
	public void BotMoveAnswerIsReadWithItsCommands()
	{
		ClientWork client = NewClient();
		// One command of each of five kinds, with a negative x and an angle above 360 kept as
		// sent.
		BotCommand[] commands = {
			BotCommand.MoveChooserTo(7), BotCommand.Choose(7), BotCommand.Move(-1.25f, 6.5f), BotCommand.Rotate(372.5f), BotCommand.Pause(750)
		};

		Packet.GetBotMoveAnswer answer = (Packet.GetBotMoveAnswer)Receive(client,
			Answers.BotMove(Protocol.BotBiggestPlace, Protocol.NoError, Protocol.SendCommands, 3, commands),
			typeof(Packet.GetBotMoveAnswer));

		Assert.Equal(0, answer.header.serverError);
		Assert.Equal((byte)Packet.GetBotMoveAnswerHeader.TypeMove.SEND_COMMANDS, answer.header.answerType);
		Assert.Equal(3, answer.header.messageID);
		Assert.Equal(5, answer.header.commandsNum);
		Assert.Equal(5, answer.commandsList.Count);
		// Each command is read as its own type, checked in order.
		Assert.Equal(7, Assert.IsType<Packet.GetBotMoveAnswerCommandMoveChooserTo>(answer.commandsList[0]).stoneID);
		Assert.Equal(7, Assert.IsType<Packet.GetBotMoveAnswerCommandChoose>(answer.commandsList[1]).stoneID);
		Packet.GetBotMoveAnswerCommandMove move = Assert.IsType<Packet.GetBotMoveAnswerCommandMove>(answer.commandsList[2]);
		Assert.Equal(-1.25f, move.positionX);
		Assert.Equal(6.5f, move.positionY);
		Assert.Equal(372.5f, Assert.IsType<Packet.GetBotMoveAnswerCommandRotate>(answer.commandsList[3]).angle);
		Assert.Equal(750u, Assert.IsType<Packet.GetBotMoveAnswerCommandPause>(answer.commandsList[4]).pauseMS);
	}

	static ClientWork NewClient()
	{
		// ClientWork is a component, so it needs a GameObject to live on.
		return new GameObject("scripts").AddComponent<ClientWork>();
	}

	// Frames the payload as the server stand-in sends it, keeps what ClientWork's receive loop keeps
	// (the bytes between the markers), and lets ClientWork parse it and hand it out as it does for a
	// waiting request.
	static object Receive(ClientWork client, byte[] payload, Type answerType)
	{
		byte[] frame = Protocol.Frame(payload);
		byte[] received = new byte[ClientWork.receiveBufferSize];
		// The two markers are dropped: the buffer holds only the escaped body.
		int length = frame.Length - 2;
		Array.Copy(frame, 1, received, 0, length);

		BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
		// The private read count is set to the body's length before the receive method runs.
		typeof(ClientWork).GetField("currEndReceiveBufferReadBytes", flags).SetValue(client, length);
		typeof(ClientWork).GetMethod("ReceivePacketFromServer", flags).Invoke(client, new object[] { received, length });
		object[] args = { answerType, false };
		// Reflection writes a ref or out argument back into args, so args[1] is read after the
		// call and must be false.
		object answer = typeof(ClientWork).GetMethod("GetReceivedPacket", flags).Invoke(client, args);
		Assert.NotNull(answer);
		Assert.False((bool)args[1]);
		return answer;
	}
}
