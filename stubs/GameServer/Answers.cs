// Stand-in of the game's server, written for this project: the answer payloads of the wire format
// at the top of src/Packet.cs, and the records they carry.
using System.Collections.Generic;

namespace GameServer {
	/// <summary>One stake of the bets table.</summary>
	public class Bet {
		public ushort Id;
		public uint Fee;
		public uint Prize;
		public ushort WinCups;
		public ushort LoseCups;
		public byte Active;
		public byte NeedCups;

		public Bet(ushort id, uint fee, uint prize, ushort winCups, ushort loseCups, byte active, byte needCups) {
			Id = id; Fee = fee; Prize = prize; WinCups = winCups; LoseCups = loseCups; Active = active; NeedCups = needCups;
		}
	}

	/// <summary>One row of the rating table: a user and its two places.</summary>
	public class RatingRow {
		public ServerUser User;
		public uint PlaceCups;
		public uint PlaceMaxTower;

		public RatingRow(ServerUser user, uint placeCups, uint placeMaxTower) {
			User = user; PlaceCups = placeCups; PlaceMaxTower = placeMaxTower;
		}
	}

	/// <summary>One bot command of a bot move answer.</summary>
	public class BotCommand {
		public const byte MoveChooserToType = 0;
		public const byte ChooseType = 1;
		public const byte MoveType = 2;
		public const byte RotateType = 3;
		public const byte PauseType = 4;

		public byte Type;
		public byte StoneID;
		public float X;
		public float Y;
		public float Angle;
		public uint PauseMS;

		public static BotCommand MoveChooserTo(byte stoneID) { return new BotCommand { Type = MoveChooserToType, StoneID = stoneID }; }
		public static BotCommand Choose(byte stoneID) { return new BotCommand { Type = ChooseType, StoneID = stoneID }; }
		public static BotCommand Move(float x, float y) { return new BotCommand { Type = MoveType, X = x, Y = y }; }
		public static BotCommand Rotate(float angle) { return new BotCommand { Type = RotateType, Angle = angle }; }
		public static BotCommand Pause(uint pauseMS) { return new BotCommand { Type = PauseType, PauseMS = pauseMS }; }

		internal void Write(PayloadWriter w) {
			w.U8(Type);
			switch (Type) {
				case MoveChooserToType:
				case ChooseType:
					w.U8(StoneID);
					break;
				case MoveType:
					w.F32(X).F32(Y);
					break;
				case RotateType:
					w.F32(Angle);
					break;
				case PauseType:
					w.U32(PauseMS);
					break;
			}
		}
	}

	/// <summary>Answer payloads (type byte first, without CRC or framing; Protocol.Frame frames them).</summary>
	public static class Answers {
		public static byte[] Auth(byte error, uint programVersion, uint userID, uint sessionID) {
			return new PayloadWriter().U8(Protocol.Auth).U8(error).U32(programVersion).U32(userID).U32(sessionID).ToArray();
		}

		/// <summary>user may be null (an error answer with zeros).</summary>
		public static byte[] Params(byte error, uint programVersion, ServerUser user, uint spinSecondsLeft, uint placeCups, uint placeMaxTower) {
			PayloadWriter w = new PayloadWriter().U8(Protocol.GetParams).U8(error).U32(programVersion);
			if (user == null) {
				return w.U32(0).U32(0).U32(0).U32(0).U16(0).U16(0).U32(0).U32(0).U32(0).ToArray();
			}
			return w.U32(user.Coins).U32(user.Wins).U32(user.Fails).U32(user.Cups).U16(user.MaxTower).U16(user.Flags)
				.U32(spinSecondsLeft).U32(placeCups).U32(placeMaxTower).ToArray();
		}

		public static byte[] Credits(byte error, uint coins, uint spinSecondsLeft) {
			return new PayloadWriter().U8(Protocol.ChangeCredits).U8(error).U32(coins).U32(spinSecondsLeft).ToArray();
		}

		public static byte[] WheelList(byte error, uint spinSecondsLeft, IList<uint> prizes) {
			PayloadWriter w = new PayloadWriter().U8(Protocol.GetWheelList).U8(error).U32(spinSecondsLeft);
			for (int i = 0; i < 16; i++) {
				w.U32(i < prizes.Count ? prizes[i] : 0);
			}
			return w.ToArray();
		}

		public static byte[] SetParams(byte error) {
			return new PayloadWriter().U8(Protocol.SetParams).U8(error).ToArray();
		}

		public static byte[] Purchase(byte error, uint coins) {
			return new PayloadWriter().U8(Protocol.Purchase).U8(error).U32(coins).ToArray();
		}

		public static byte[] Bets(byte error, IList<Bet> bets) {
			PayloadWriter w = new PayloadWriter().U8(Protocol.GetBets).U8(error).U8((byte)bets.Count);
			foreach (Bet bet in bets) {
				w.U16(bet.Id).U32(bet.Fee).U32(bet.Prize).U16(bet.WinCups).U16(bet.LoseCups).U8(bet.Active).U8(bet.NeedCups);
			}
			return w.ToArray();
		}

		/// <summary>Rows that would make the escaped body longer than the client can receive are left out.</summary>
		public static byte[] RatingTable(byte error, uint userCupsPlace, uint userMaxTowerPlace, uint allPlacesNum, IList<RatingRow> rows) {
			int count = rows.Count > 255 ? 255 : rows.Count;
			for (; ; count--) {
				PayloadWriter w = new PayloadWriter().U8(Protocol.RatingTable).U8(error)
					.U32(userCupsPlace).U32(userMaxTowerPlace).U32(allPlacesNum).U8((byte)count);
				for (int i = 0; i < count; i++) {
					ServerUser u = rows[i].User;
					byte[] url = PayloadWriter.Utf8Cut(u.SocialID, 255);
					byte[] name = PayloadWriter.Utf8Cut(u.Name, 255);
					w.U32(u.UserID).U32(u.Wins).U32(u.Fails).U32(u.Cups).U32(u.Coins).U16(u.MaxTower)
						.U32(rows[i].PlaceCups).U32(rows[i].PlaceMaxTower).U8(u.SocialNetType)
						.U8((byte)((u.Flags & 1) == 1 ? 1 : 0)).U8((byte)url.Length).U8((byte)name.Length)
						.Bytes(url).Bytes(name);
				}
				byte[] payload = w.ToArray();
				if (count == 0 || Protocol.EncodeBody(payload).Length <= Protocol.MaxAnswerBody) {
					return payload;
				}
			}
		}

		public static byte[] ServerParams(byte error, uint usersOnline) {
			return new PayloadWriter().U8(Protocol.GetServerParams).U8(error).U32(usersOnline).ToArray();
		}

		/// <summary>opponent may be null (an error answer with zeros).</summary>
		public static byte[] BotOpponent(byte error, ServerUser opponent, uint cupsPlace, uint towerPlace) {
			PayloadWriter w = new PayloadWriter().U8(Protocol.GetBotOpponent).U8(error);
			if (opponent == null) {
				return w.U32(0).U32(0).U32(0).U32(0).U32(0).U16(0).U32(0).U32(0).ToArray();
			}
			return w.U32(opponent.UserID).U32(opponent.Coins).U32(opponent.Cups).U32(opponent.Fails).U32(opponent.Wins)
				.U16(opponent.MaxTower).U32(cupsPlace).U32(towerPlace).ToArray();
		}

		/// <summary>requestType is the bot request answered (11..15); answerType one of Protocol's bot answer types.</summary>
		public static byte[] BotMove(byte requestType, byte error, byte answerType, byte messageID, IList<BotCommand> commands) {
			int count = commands == null ? 0 : commands.Count;
			PayloadWriter w = new PayloadWriter().U8(requestType).U8(error).U8(answerType).U8(messageID).U8((byte)count);
			for (int i = 0; i < count; i++) {
				commands[i].Write(w);
			}
			return w.ToArray();
		}
	}
}
