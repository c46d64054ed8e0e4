// Stand-in of the game's server, written for this project: what it does for each request of the
// wire format at the top of src/Packet.cs, from its own state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GameServer {
	public partial class Server {
		// Called under the lock.
		private byte[] Handle(Connection connection, byte[] request) {
			byte type = request[0];
			if (type > Protocol.BotChoosedStone || type == 4) {
				return null;
			}
			try {
				PayloadReader r = new PayloadReader(request, 1);
				uint userID = r.U32();
				uint sessionID = r.U32();
				r.U32();	// packetNum
				if (type == Protocol.Auth) {
					return DoAuth(connection, r);
				}
				ServerUser user = connection.User;
				if (user == null || user.UserID != userID || connection.SessionID != sessionID) {
					return ErrorAnswer(type, Protocol.ErrNotAuthorized, null);
				}
				switch (type) {
					case Protocol.GetParams:
						r.U8();	// flag
						return ParamsAnswer(Protocol.NoError, user);
					case Protocol.ChangeCredits:
						return DoChangeCredits(user, r.U8(), r.U32(), r.U32(), r.U8());
					case Protocol.GetWheelList:
						return Answers.WheelList(Protocol.NoError, user.SpinSecondsLeft, WheelPrizes);
					case Protocol.SetParams:
						user.MaxTower = r.U16();
						user.Flags = (ushort)((user.Flags & ~1) | (r.U8() != 0 ? 1 : 0));
						return Answers.SetParams(Protocol.NoError);
					case Protocol.Purchase:
						purchases.Add(new Purchase { UserID = user.UserID, Coins = r.U32(), PurchaseTime = r.I64(), CRC32 = r.U32(), ReceiptSHA256 = r.Bytes(32) });
						return Answers.Purchase(Protocol.ErrPurchaseRefused, user.Coins);	// no purchase key here
					case Protocol.GetBets:
						return Answers.Bets(Protocol.NoError, Bets);
					case Protocol.RatingTable:
						return DoRatingTable(user, r.U8(), r.U32(), r.U8());
					case Protocol.GetServerParams:
						r.U16();	// betID
						return Answers.ServerParams(Protocol.NoError, (uint)CountOnline());
					case Protocol.GetBotOpponent:
						return DoBotOpponent(user, r.U32());
					default:
						return DoBot(connection, type, r);
				}
			} catch (EndOfStreamException) {
				return ErrorAnswer(type, Protocol.ErrBadRequest, connection.User);
			}
		}

		// An answer of the request's type carrying error, with the user's current values (zeros without a user).
		private byte[] ErrorAnswer(byte type, byte error, ServerUser user) {
			switch (type) {
				case Protocol.Auth:
					return Answers.Auth(error, ProgramVersion, 0, 0);
				case Protocol.GetParams:
					return user == null ? Answers.Params(error, ProgramVersion, null, 0, 0, 0) : ParamsAnswer(error, user);
				case Protocol.ChangeCredits:
					return user == null ? Answers.Credits(error, 0, 0) : Answers.Credits(error, user.Coins, user.SpinSecondsLeft);
				case Protocol.GetWheelList:
					return Answers.WheelList(error, user == null ? 0 : user.SpinSecondsLeft, WheelPrizes);
				case Protocol.SetParams:
					return Answers.SetParams(error);
				case Protocol.Purchase:
					return Answers.Purchase(error, user == null ? 0 : user.Coins);
				case Protocol.GetBets:
					return Answers.Bets(error, new Bet[0]);
				case Protocol.RatingTable:
					return Answers.RatingTable(error, 0, 0, 0, new RatingRow[0]);
				case Protocol.GetServerParams:
					return Answers.ServerParams(error, 0);
				case Protocol.GetBotOpponent:
					return Answers.BotOpponent(error, null, 0, 0);
				default:
					return Answers.BotMove(type, error, Protocol.NoMove, 255, null);
			}
		}

		private byte[] DoAuth(Connection connection, PayloadReader r) {
			r.U8();	// flag
			byte[] deviceID = r.Bytes(16);
			byte socialNetType = r.U8();
			string socialID = r.Str8();
			string name = r.Str8();
			string pictureURL = r.Str8();
			ServerUser user;
			if (socialNetType != 0) {
				if (socialID.Length == 0) {
					return Answers.Auth(Protocol.ErrBadValue, ProgramVersion, 0, 0);
				}
				user = FindSocial(socialNetType, socialID);
				if (user == null) {
					user = NewUser();
					user.SocialNetType = socialNetType;
					user.SocialID = socialID;
				}
				user.Name = name;
				user.PictureURL = pictureURL;
				user.DeviceID = deviceID;
			} else {
				user = users.FirstOrDefault(u => u.SocialNetType == 0 && u.DeviceID.SequenceEqual(deviceID));
				if (user == null) {
					user = NewUser();
					user.DeviceID = deviceID;
				}
			}
			connection.User = user;
			connection.SessionID = (uint)random.Next(1, int.MaxValue);
			ResetBot(connection);
			return Answers.Auth(Protocol.NoError, ProgramVersion, user.UserID, connection.SessionID);
		}

		private byte[] ParamsAnswer(byte error, ServerUser user) {
			uint placeCups, placeMaxTower;
			Places(user, out placeCups, out placeMaxTower);
			return Answers.Params(error, ProgramVersion, user, user.SpinSecondsLeft, placeCups, placeMaxTower);
		}

		private byte[] DoChangeCredits(ServerUser user, byte command, uint value, uint opponentUserID, byte opponentSocialNetType) {
			byte error = Protocol.NoError;
			switch (command) {
				case Protocol.CreditsWheel:
					if (user.SpinSecondsLeft > 0) {
						error = Protocol.ErrWheelNotReady;
					} else if (!WheelPrizes.Contains(value)) {
						error = Protocol.ErrBadValue;
					} else {
						user.Coins += value;
						user.WheelReadyAt = DateTime.UtcNow.AddSeconds(WheelPeriodSeconds);
					}
					break;
				case Protocol.CreditsBet:
					if (user.Coins < value) {
						error = Protocol.ErrNotEnoughCoins;
					} else {
						user.Coins -= value;
						user.LastBet = Bets.FirstOrDefault(b => b.Fee == value);
					}
					break;
				case Protocol.CreditsWin:
					user.Coins += value;
					user.Wins++;
					if (user.LastBet != null) {
						user.Cups += user.LastBet.WinCups;
					}
					user.LastBet = null;
					break;
				case Protocol.CreditsLose:
					user.Fails++;
					if (user.LastBet != null && user.Cups > user.LastBet.LoseCups) {	// as onlineMode counts it
						user.Cups -= user.LastBet.LoseCups;
					}
					user.LastBet = null;
					break;
				case Protocol.CreditsSaveTower:
					if (user.Coins < value) {
						error = Protocol.ErrNotEnoughCoins;
					} else {
						user.Coins -= value;
					}
					break;
				case Protocol.CreditsReview:
					if ((user.Flags & 2) != 0) {
						error = Protocol.ErrBadValue;	// the review bonus is given once
					} else {
						user.Coins += value;
						user.Flags |= 2;
					}
					break;
				default:
					error = Protocol.ErrBadRequest;
					break;
			}
			return Answers.Credits(error, user.Coins, user.SpinSecondsLeft);
		}

		private List<ServerUser> Ordered(byte typeOrder) {
			if (typeOrder == 0) {
				return users.OrderByDescending(u => u.Cups).ThenBy(u => u.UserID).ToList();
			}
			return users.OrderByDescending(u => u.MaxTower).ThenBy(u => u.UserID).ToList();
		}

		private void Places(ServerUser user, out uint placeCups, out uint placeMaxTower) {
			placeCups = (uint)Ordered(0).IndexOf(user) + 1;
			placeMaxTower = (uint)Ordered(1).IndexOf(user) + 1;
		}

		private byte[] DoRatingTable(ServerUser user, byte typeOrder, uint startPlace, byte count) {
			uint userPlaceCups, userPlaceMaxTower;
			Places(user, out userPlaceCups, out userPlaceMaxTower);
			if (typeOrder > 1) {
				return Answers.RatingTable(Protocol.ErrBadValue, userPlaceCups, userPlaceMaxTower, (uint)users.Count, new RatingRow[0]);
			}
			List<ServerUser> byCups = Ordered(0);
			List<ServerUser> byTower = Ordered(1);
			List<ServerUser> ordered = typeOrder == 0 ? byCups : byTower;
			if (startPlace < 1) {
				startPlace = 1;
			}
			List<RatingRow> rows = new List<RatingRow>();
			for (long place = startPlace; place < startPlace + (long)count && place <= ordered.Count; place++) {
				ServerUser u = ordered[(int)place - 1];
				rows.Add(new RatingRow(u, (uint)byCups.IndexOf(u) + 1, (uint)byTower.IndexOf(u) + 1));
			}
			return Answers.RatingTable(Protocol.NoError, userPlaceCups, userPlaceMaxTower, (uint)users.Count, rows);
		}

		private byte[] DoBotOpponent(ServerUser user, uint betSum) {
			Bet bet = Bets.FirstOrDefault(b => b.Fee == betSum && b.Active != 0);
			if (bet == null) {
				return Answers.BotOpponent(Protocol.ErrBadValue, null, 0, 0);
			}
			if (user.Coins < bet.Fee) {
				return Answers.BotOpponent(Protocol.ErrNotEnoughCoins, null, 0, 0);
			}
			ServerUser bot = bots[nextBot++ % bots.Count];
			return Answers.BotOpponent(Protocol.NoError, bot, uint.MaxValue, uint.MaxValue);
		}

		/*
		 * The bot. onlineMode asks GET_BOT_MOVE; on the bot's turn, before it has commands for the move,
		 * the server asks for the stones (GET_BOT_STONES), then for the placed stones (GET_PLACED_STONES),
		 * then for the up edge (GET_UP_EDGE), and answers that with the commands built from what it was told.
		 * It answers a chat message of the player's (in GET_BOT_MOVE) with the same phrase.
		 * */
		private static void ResetBot(Connection connection) {
			connection.BotStones = new byte[0];
			connection.OpponentStones = new byte[0];
			connection.Placed.Clear();
			connection.ChoosedStone = 255;
		}

		private byte[] DoBot(Connection connection, byte type, PayloadReader r) {
			switch (type) {
				case Protocol.GetBotMove: {
					byte botMoveFlg = r.U8();
					r.U8();	// placedStonesNum
					byte stateNum = r.U8();
					byte chat = r.U8();	// the player's last chat message (255 none)
					byte receivedCommands = r.U8();
					if (botMoveFlg != 0 && receivedCommands == 0 && (stateNum == 1 || stateNum == 2)) {
						ResetBot(connection);
						return Answers.BotMove(type, Protocol.NoError, Protocol.GetBotStones, chat, null);
					}
					return Answers.BotMove(type, Protocol.NoError, Protocol.NoMove, chat, null);
				}
				case Protocol.BotStones:
					connection.BotStones = r.Bytes8();
					connection.OpponentStones = r.Bytes8();
					if (connection.BotStones.Length == 0) {
						return Answers.BotMove(type, Protocol.NoError, Protocol.ErrInvalidAllNull, 255, null);
					}
					return Answers.BotMove(type, Protocol.NoError, Protocol.GetPlacedStones, 255, null);
				case Protocol.PlacedStones: {
					int count = r.U8();
					connection.Placed.Clear();
					for (int i = 0; i < count; i++) {
						connection.Placed.Add(new PlacedStone { StoneID = r.U8(), X = r.F32(), Y = r.F32(), Angle = r.F32() });
					}
					return Answers.BotMove(type, Protocol.NoError, Protocol.GetUpEdge, 255, null);
				}
				case Protocol.BotBiggestPlace: {
					r.U8();	// the stone id of the place
					float x = r.F32();
					float y = r.F32();
					r.F32();	// mass
					float angle = r.F32();
					r.F32();	// lengthX
					return BotCommands(connection, x, y, angle);
				}
				case Protocol.BotChoosedStone:
					connection.ChoosedStone = r.U8();
					r.F32(); r.F32(); r.F32();
					return Answers.BotMove(type, Protocol.NoError, Protocol.NoMove, 255, null);
			}
			return null;
		}

		private byte[] BotCommands(Connection connection, float edgeX, float edgeY, float edgeAngle) {
			byte type = Protocol.BotBiggestPlace;
			if (connection.BotStones.Length == 0) {
				return Answers.BotMove(type, Protocol.NoError, Protocol.ErrInvalidAllNull, 255, null);
			}
			if (float.IsNaN(edgeAngle) || float.IsInfinity(edgeAngle)) {
				return Answers.BotMove(type, Protocol.NoError, Protocol.ErrInvalidCalcAngle, 255, null);
			}
			if (float.IsNaN(edgeX) || float.IsInfinity(edgeX)) {
				return Answers.BotMove(type, Protocol.NoError, Protocol.ErrInvalidCalcX, 255, null);
			}
			float top = edgeY;
			foreach (PlacedStone stone in connection.Placed) {
				if (!float.IsNaN(stone.Y) && stone.Y > top) {
					top = stone.Y;
				}
			}
			if (float.IsNaN(top) || float.IsInfinity(top)) {
				return Answers.BotMove(type, Protocol.NoError, Protocol.ErrInvalidCalcY, 255, null);
			}
			byte stoneID = connection.BotStones[connection.Placed.Count % connection.BotStones.Length];
			float angle = edgeAngle % 360.0f;
			if (angle < 0) {
				angle += 360.0f;
			}
			List<BotCommand> commands = new List<BotCommand> {
				BotCommand.MoveChooserTo(stoneID),
				BotCommand.Choose(stoneID),
				BotCommand.Move(edgeX, top + BotDropHeight),
				BotCommand.Rotate(angle),
				BotCommand.Pause(BotPauseMS),
			};
			return Answers.BotMove(type, Protocol.NoError, Protocol.SendCommands, 255, commands);
		}
	}
}
