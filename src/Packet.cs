using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

/*
 * Packet: the client's side of the protocol with the game's server (TCP, port 8080), the user state
 * that the answers fill, and the avatar texture cache. Written for this project from what ClientWork
 * and the other scripts require.
 *
 * WIRE FORMAT. The server in stubs/GameServer is written from this text.
 *
 * Numbers are little-endian; u8/u16/u32/i64 unsigned/signed integers of 1/2/4/8 bytes; f32 an IEEE-754
 * single. No padding anywhere. str8 = one length byte n (0..255), then n bytes of UTF-8 (no terminator;
 * longer texts are cut to 255 bytes at a character boundary).
 *
 * Frame:   0x02 (BeginPacket)  escaped body  0x03 (EndPacket)
 *   body    = payload, then the CRC-32 of the payload (u32). CRC-32 is the standard one: reflected,
 *             polynomial 0xEDB88320, start 0xFFFFFFFF, final xor 0xFFFFFFFF ("123456789" gives
 *             0xCBF43926), i.e. calcMemCRC32(payload, n, 0xFFFFFFFF) ^ 0xFFFFFFFF.
 *   escape  = every body byte 0x02, 0x03 or 0x10 is sent as two bytes: 0x10, then the byte xor 0x40
 *             (0x02 -> 10 42, 0x03 -> 10 43, 0x10 -> 10 50). No other byte changes, so an escaped body
 *             never holds 0x02 or 0x03, and an escape never produces a marker or '#'.
 *   A frame is bad, and is dropped, when its body after unescaping is shorter than 5 bytes, an 0x10 is
 *   last or is followed by anything but 0x42/0x43/0x50, a bare 0x02 is inside it, or the CRC differs.
 *   Bytes outside frames are ignored: the client sends a single '#' (0x23) outside any frame every 30 s
 *   as a keep-alive, and it is not answered.
 *   The server answers every good request frame with exactly one answer frame, nothing more (the client
 *   keeps reading after EndPacket into the same buffer). The answer's type byte equals the request's.
 *   An escaped answer body is at most 5119 bytes (the client's receive buffer is 5120).
 *   A request frame is at most 1024 bytes (the client's send buffer); a builder that cannot fit returns -1.
 *
 * Payload byte 0 is the type.
 *
 * Requests (client -> server). Each begins with the 13-byte request header:
 *     type:u8  userID:u32  sessionID:u32  packetNum:u32
 *   userID and sessionID are those of the last good auth answer (0 before it). packetNum counts the
 *   requests this client has built, from 1. A resend repeats a request's bytes exactly, so the server
 *   answers a request whose type and packetNum equal those of the previous request on the same connection
 *   with the answer it gave then, without doing the request again. The server checks userID and
 *   sessionID of every request but auth against the connection's auth (error 1 if they differ).
 *   0  AUTH              header, flag:u8 (1), clientUUID:16 bytes (the device GUID, first three fields
 *                        big-endian), socialNetType:u8 (0 guest, 1 VK, 2 Google+), socialNetURL:str8 (the
 *                        social user id), socialNetName:str8, pictureURL:str8. userID in the header is
 *                        the last known id and is not used: the server finds or creates the user by
 *                        (socialNetType, socialNetURL), or for a guest (0) by clientUUID.
 *   1  GET_PARAMS        header, flag:u8 (1)
 *   2  CHANGE_CREDITS    header, commandType:u8, value:u32, opponentUserID:u32, opponentSocialNetType:u8
 *                        commandType: 0 wheel of fortune win (adds value, starts the wheel timer; value
 *                        must be one of the 16 prizes and the wheel ready), 1 bet on a game (subtracts),
 *                        2 game won (adds, counts a win), 3 game lost (value 0, counts a loss),
 *                        5 buy tower save (subtracts), 6 review bonus (adds once, sets flag bit 1 = 0x2)
 *   3  GET_WHEEL_LIST    header
 *   5  SET_PARAMS        header, maxTower:u16, usedSMS:u8 (0/1, stored as flag bit 0 = 0x1)
 *   6  PURCHASE          header, coins:u32, purchaseTime:i64 (Unix seconds, UTC), purchaseCRC32:u32,
 *                        receiptSHA256:32 bytes. purchaseCRC32 = calcMemCRC32 chained from 0xFFFFFFFF over
 *                        SHA-256(receipt), the purchase id, the decimal userID and the purchase key, all
 *                        UTF-8, with no final xor (ClientWork.SendPurchase).
 *   7  GET_BETS          header
 *   8  RATING_TABLE      header, typeOrder:u8 (0 by cups, 1 by best tower), startPlace:u32, count:u8.
 *                        Places count from 1; the records returned are places startPlace ..
 *                        startPlace+count-1 (startPlace 0 is taken as 1).
 *   9  GET_SERVER_PARAMS header, betID:u16
 *   10 GET_BOT_OPPONENT  header, betSum:u32
 *   11 GET_BOT_MOVE      header, botMoveFlg:u8 (1 = the bot's turn), placedStonesNum:u8, stateNum:u8
 *                        (0 unknown, 1 only placed stones, 2 a stone is chosen, 3 a move is made),
 *                        messageID:u8 (the player's last chat message, 255 none),
 *                        receivedCommands:u8 (bot commands the client has received this move)
 *   12 BOT_STONES        header, botStonesNum:u8, botStones:u8[botStonesNum],
 *                        opponentStonesNum:u8, opponentStones:u8[opponentStonesNum]  (stone ids)
 *   13 PLACED_STONES     header, stonesNum:u8, then stonesNum records of 13 bytes:
 *                        stoneID:u8 (stonesChooserScript.GetStoneID, 255 unknown), x:f32, y:f32 (world
 *                        position), angle:f32 (rotation about z, degrees). The highest stones are kept
 *                        when all do not fit in one frame.
 *   14 BOT_BIGGEST_PLACE header, stoneID:u8, worldCenterOfMassX:f32, worldCenterOfMassY:f32, mass:f32,
 *                        angle:f32, lengthX:f32
 *   15 BOT_CHOOSED_STONE header, stoneID:u8, angle:f32, targetX:f32, targetY:f32
 *
 * Answers (server -> client). Byte 1 is always the server error: 0 NO_ERROR, 1 not authorized (no auth on
 * this connection, or wrong userID/sessionID), 2 not enough coins, 3 wheel not ready, 4 bad value,
 * 5 purchase refused, 6 bad request (payload too short or unknown command). After an error the other
 * fields hold the user's current values (0 for error 1).
 *   0  AuthPacketAnswer (14)          type, ServerError:u8, ProgramVersion:u32, userID:u32, sessionID:u32
 *   1  GetParamsAnswer (38)           type, ServerError:u8, ProgramVersion:u32, CoinsNum:u32, Wins:u32,
 *                                     Fails:u32, Cups:u32, maxTower:u16, GameFlags:u16, TimeToSpinWheel:u32,
 *                                     PlaceCups:u32, PlaceMaxTower:u32
 *   2  RotateWheelOfFortuneAnswer (10) type, ServerError:u8, CoinsNum:u32, TimeToSpinWheel:u32
 *                                     (the answer to every CHANGE_CREDITS)
 *   3  RotateWheelWinsListAnswer (70) type, ServerError:u8, TimeToSpinWheel:u32, WheelWinsBuf:u32[16]
 *   5  SetUserParamsAnswer (2)        type, serverError:u8
 *   6  PurchaseAnswer (6)             type, serverError:u8, CoinsNum:u32
 *   7  GetBetsAnswerHeader (3)        type, serverError:u8, betsNum:u8, then betsNum records
 *      GetBetsAnswerBetDcr (16)       betID:u16, betSum:u32, winSum:u32, winCups:u16, loseCups:u16,
 *                                     active:u8, needCupsForBet:u8
 *   8  RatingTableAnswerHeader (15)   type, serverError:u8, userCupsPlace:u32, userMaxTowerPlace:u32,
 *                                     allPlacesNum:u32, returnPlaces:u8, then returnPlaces records of
 *      RatingTableRecordHeader (34)   userID:u32, wins:u32, fails:u32, cups:u32, coinsNum:u32,
 *                                     maxTower:u16, placeCups:u32, placeMaxTower:u32, socialNetType:u8,
 *                                     showSocialURLToOther:u8 (1 = flag bit 0 set), socialNetURLLength:u8,
 *                                     nameLength:u8, each followed by socialNetURLLength bytes of UTF-8
 *                                     social user id, then nameLength bytes of UTF-8 name
 *   9  GetServerParamsAnswer (6)      type, serverError:u8, usersOnline:u32
 *   10 GetBotOpponentAnswer (32)      type, serverError:u8, opponentUserID:u32, opponentCoinsNum:u32,
 *                                     opponentCups:u32, opponentFails:u32, opponentWins:u32,
 *                                     opponentMaxTower:u16, opponentCupsPlace:u32, opponentTowerPlace:u32
 *   11..15 GetBotMoveAnswerHeader (5) type (that of the request: 11..15), serverError:u8, answerType:u8,
 *                                     messageID:u8 (bot chat message, 255 none), commandsNum:u8, then
 *                                     commandsNum bot commands, each starting with its command type:
 *      0 MoveChooserTo (2)  0, stoneID:u8        1 Choose (2)  1, stoneID:u8
 *      2 Move (9)           2, positionX:f32, positionY:f32 (world coordinates)
 *      3 Rotate (5)         3, angle:f32 (degrees)            4 Pause (5)   4, pauseMS:u32
 *      answerType: 0 NO_MOVE, 1 GET_BOT_STONES (send BOT_STONES), 2 GET_PLACED_STONES (send PLACED_STONES),
 *      3 GET_UP_EDGE (send BOT_BIGGEST_PLACE), 4 ERR_INVALID_ALL_NULL, 5 ERR_INVALID_CALC_ANGLE,
 *      6 ERR_INVALID_CALC_SPEED, 7 ERR_INVALID_CALC_X, 8 ERR_INVALID_CALC_Y, 9 SEND_COMMANDS (commands follow)
 *
 * User state: checkAndPreparePacket copies into `user`, from answers with ServerError 0: auth -> userID,
 * sessionID, ProgramVersion; params -> CoinsNum, Wins, Fails, Cups, maxTower, GameFlags, TimeToSpinWheel,
 * PlaceCups, PlaceMaxTower, ProgramVersion; wheel list -> WheelWinsBuf, TimeToSpinWheel. From change-credits
 * answers (CoinsNum, TimeToSpinWheel) and purchase answers (CoinsNum) with any error but 1, since they
 * carry the server's numbers whether the change was made or refused.
 */
public class Packet {
	public enum eCheckValues : byte {
		BeginPacket = 0x02,
		EndPacket = 0x03
	};
	private const byte EscapeByte = 0x10;
	private const byte EscapeXor = 0x40;

	public enum EChangeCreditsCommandType : byte {
		WHEEL_OF_FORTUNE_CHANGE_CREDITS_TYPE = 0,
		BET_ON_GAME_CHANGE_CREDITS_TYPE = 1,
		WIN_ON_GAME_CHANGE_CREDITS_TYPE = 2,
		LOSE_ON_GAME_CHANGE_CREDITS_TYPE = 3,
		SUB_CREDITS_BUY_SAVE_TOWER = 5,
		ADD_CREDITS_FOR_REVIEW = 6
	};
	public enum eTypeOrder {
		CUPS_RATING_TABLE_TYPE = 0,
		MAX_TOWER_RATING_TABLE_TYPE = 1
	};
	public static class eSocialNet {
		public const byte NO_SOCIAL_NET = 0;
	}
	private enum eRequestType : byte {
		AUTH = 0,
		GET_PARAMS = 1,
		CHANGE_CREDITS = 2,
		GET_WHEEL_LIST = 3,
		SET_PARAMS = 5,
		PURCHASE = 6,
		GET_BETS = 7,
		RATING_TABLE = 8,
		GET_SERVER_PARAMS = 9,
		GET_BOT_OPPONENT = 10,
		GET_BOT_MOVE = 11,
		BOT_STONES = 12,
		PLACED_STONES = 13,
		BOT_BIGGEST_PLACE = 14,
		BOT_CHOOSED_STONE = 15
	};
	private const int requestHeaderSize = 13;
	private const int crcSize = 4;
	private const byte ERR_NOT_AUTHORIZED = 1;

	public static bool programFirstStart = true;
	public UserParams user = new UserParams();
	private uint packetNum_;

	public Packet() {
	}

	/*
	 * Answers
	 * */
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class AuthPacketAnswer {
		public byte type;
		public byte ServerError;
		public uint ProgramVersion;
		public uint userID;
		public uint sessionID;

		public AuthPacketAnswer() {
		}
		public bool fromBytes(byte[] buf, int len) {
			return readLayout(this, buf, 0, len, (int)eRequestType.AUTH);
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class GetParamsAnswer {
		public byte type;
		public byte ServerError;
		public uint ProgramVersion;
		public uint CoinsNum;
		public uint Wins;
		public uint Fails;
		public uint Cups;
		public ushort maxTower;
		public ushort GameFlags;
		public uint TimeToSpinWheel;
		public uint PlaceCups;
		public uint PlaceMaxTower;

		public GetParamsAnswer() {
		}
		public bool fromBytes(byte[] buf, int len) {
			return readLayout(this, buf, 0, len, (int)eRequestType.GET_PARAMS);
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class RotateWheelOfFortuneAnswer {
		public byte type;
		public byte ServerError;
		public uint CoinsNum;
		public uint TimeToSpinWheel;

		public RotateWheelOfFortuneAnswer() {
		}
		public bool fromBytes(byte[] buf, int len) {
			return readLayout(this, buf, 0, len, (int)eRequestType.CHANGE_CREDITS);
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class RotateWheelWinsListAnswer {
		public const int winsNum = 16;
		public byte type;
		public byte ServerError;
		public uint TimeToSpinWheel;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = winsNum)]
		public uint[] WheelWinsBuf = new uint[winsNum];

		public RotateWheelWinsListAnswer() {
		}
		public bool fromBytes(byte[] buf, int len) {
			return readLayout(this, buf, 0, len, (int)eRequestType.GET_WHEEL_LIST);
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class SetUserParamsAnswer {
		public byte type;
		public byte serverError;

		public SetUserParamsAnswer() {
		}
		public bool fromBytes(byte[] buf, int len) {
			return readLayout(this, buf, 0, len, (int)eRequestType.SET_PARAMS);
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class PurchaseAnswer {
		public byte type;
		public byte serverError;
		public uint CoinsNum;

		public PurchaseAnswer() {
		}
		public bool fromBytes(byte[] buf, int len) {
			return readLayout(this, buf, 0, len, (int)eRequestType.PURCHASE);
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class GetBetsAnswerHeader {
		public byte type;
		public byte serverError;
		public byte betsNum;

		public GetBetsAnswerHeader() {
		}
		public bool fromBytes(byte[] buf, int len) {
			return readLayout(this, buf, 0, len, (int)eRequestType.GET_BETS);
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class GetBetsAnswerBetDcr {
		public ushort betID;
		public uint betSum;
		public uint winSum;
		public ushort winCups;
		public ushort loseCups;
		public byte active;
		public byte needCupsForBet;

		public GetBetsAnswerBetDcr() {
		}
		public bool fromBytes(byte[] buf, int offset, int len) {
			return readLayout(this, buf, offset, len, -1);
		}
	}
	public class GetBetsAnswer {
		public GetBetsAnswerHeader header;
		public ArrayList recordsList;

		public GetBetsAnswer() {
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class RatingTableAnswerHeader {
		public byte type;
		public byte serverError;
		public uint userCupsPlace;
		public uint userMaxTowerPlace;
		public uint allPlacesNum;
		public byte returnPlaces;

		public RatingTableAnswerHeader() {
		}
		public bool fromBytes(byte[] buf, int len) {
			return readLayout(this, buf, 0, len, (int)eRequestType.RATING_TABLE);
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class RatingTableRecordHeader {
		public uint userID;
		public uint wins;
		public uint fails;
		public uint cups;
		public uint coinsNum;
		public ushort maxTower;
		public uint placeCups;
		public uint placeMaxTower;
		public byte socialNetType;
		public byte showSocialURLToOther;
		public byte socialNetURLLength;
		public byte nameLength;

		public RatingTableRecordHeader() {
		}
		public bool fromBytes(byte[] buf, int offset, int len) {
			return readLayout(this, buf, offset, len, -1);
		}
	}
	public class RatingTableRecord {
		public RatingTableRecordHeader header;
		public string name;
		public string url;	// the social user id (VK id or Google id), not a web address

		public RatingTableRecord() {
		}
	}
	public class RatingTablePreparedAnswerPacket {
		public RatingTableAnswerHeader header;
		public ArrayList recordsList;

		public RatingTablePreparedAnswerPacket() {
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class GetServerParamsAnswer {
		public byte type;
		public byte serverError;
		public uint usersOnline;

		public GetServerParamsAnswer() {
		}
		public bool fromBytes(byte[] buf, int len) {
			return readLayout(this, buf, 0, len, (int)eRequestType.GET_SERVER_PARAMS);
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class GetBotOpponentAnswer {
		public byte type;
		public byte serverError;
		public uint opponentUserID;
		public uint opponentCoinsNum;
		public uint opponentCups;
		public uint opponentFails;
		public uint opponentWins;
		public ushort opponentMaxTower;
		public uint opponentCupsPlace;
		public uint opponentTowerPlace;

		public GetBotOpponentAnswer() {
		}
		public bool fromBytes(byte[] buf, int len) {
			return readLayout(this, buf, 0, len, (int)eRequestType.GET_BOT_OPPONENT);
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class GetBotMoveAnswerHeader {
		public enum TypeMove : byte {
			NO_MOVE = 0,
			GET_BOT_STONES = 1,
			GET_PLACED_STONES = 2,
			GET_UP_EDGE = 3,
			ERR_INVALID_ALL_NULL = 4,
			ERR_INVALID_CALC_ANGLE = 5,
			ERR_INVALID_CALC_SPEED = 6,
			ERR_INVALID_CALC_X = 7,
			ERR_INVALID_CALC_Y = 8,
			SEND_COMMANDS = 9
		};
		public byte type;
		public byte serverError;
		public byte answerType;		// a TypeMove value
		public byte messageID;
		public byte commandsNum;

		public GetBotMoveAnswerHeader() {
		}
		public bool fromBytes(byte[] buf, int len) {
			return buf[0] >= (byte)eRequestType.GET_BOT_MOVE && buf[0] <= (byte)eRequestType.BOT_CHOOSED_STONE && readLayout(this, buf, 0, len, -1);
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class GetBotMoveAnswerCommandMoveChooserTo {
		public const byte myType_ = 0;
		public byte type;
		public byte stoneID;

		public GetBotMoveAnswerCommandMoveChooserTo() {
		}
		public bool fromBytes(byte[] buf, int offset, int len) {
			return readLayout(this, buf, offset, len, myType_);
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class GetBotMoveAnswerCommandChoose {
		public const byte myType_ = 1;
		public byte type;
		public byte stoneID;

		public GetBotMoveAnswerCommandChoose() {
		}
		public bool fromBytes(byte[] buf, int offset, int len) {
			return readLayout(this, buf, offset, len, myType_);
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class GetBotMoveAnswerCommandMove {
		public const byte myType_ = 2;
		public byte type;
		public float positionX;
		public float positionY;

		public GetBotMoveAnswerCommandMove() {
		}
		public bool fromBytes(byte[] buf, int offset, int len) {
			return readLayout(this, buf, offset, len, myType_);
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class GetBotMoveAnswerCommandRotate {
		public const byte myType_ = 3;
		public byte type;
		public float angle;

		public GetBotMoveAnswerCommandRotate() {
		}
		public bool fromBytes(byte[] buf, int offset, int len) {
			return readLayout(this, buf, offset, len, myType_);
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class GetBotMoveAnswerCommandPause {
		public const byte myType_ = 4;
		public byte type;
		public uint pauseMS;

		public GetBotMoveAnswerCommandPause() {
		}
		public bool fromBytes(byte[] buf, int offset, int len) {
			return readLayout(this, buf, offset, len, myType_);
		}
	}
	public class GetBotMoveAnswer {
		public GetBotMoveAnswerHeader header;
		public ArrayList commandsList;

		public GetBotMoveAnswer() {
		}
	}

	/*
	 * CRC, versions
	 * */
	private static uint[] crcTable_ = null;

	// Standard CRC-32 (polynomial 0xEDB88320), chainable: start with uint.MaxValue and pass each
	// result to the next call. No final xor is applied here.
	public static uint calcMemCRC32(byte[] buf, int len, uint crc) {
		if (crcTable_ == null) {
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; i++) {
				uint c = i;
				for (int k = 0; k < 8; k++) {
					if ((c & 1) != 0) {
						c = 0xEDB88320 ^ (c >> 1);
					} else {
						c = c >> 1;
					}
				}
				table[i] = c;
			}
			crcTable_ = table;
		}
		for (int i = 0; i < len; i++) {
			crc = crcTable_[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
		}
		return crc;
	}
	// "major", "major.minor" or "major.minor.patch" (minor and patch below 1000) give
	// major*1000000 + minor*1000 + patch; anything else gives 0.
	public static int GetProgramVersionFromString(string version) {
		if (version == null) {
			return 0;
		}
		string[] parts = version.Trim().Split('.');
		if (parts.Length < 1 || parts.Length > 3) {
			return 0;
		}
		int[] numbers = new int[3];
		for (int i = 0; i < parts.Length; i++) {
			string part = parts[i];
			if (part.Length < 1 || part.Length > 4) {
				return 0;
			}
			foreach (char ch in part) {
				if (ch < '0' || ch > '9') {
					return 0;
				}
			}
			numbers[i] = int.Parse(part);
		}
		if (numbers[0] > 2146 || numbers[1] > 999 || numbers[2] > 999) {
			return 0;
		}
		return numbers[0] * 1000000 + numbers[1] * 1000 + numbers[2];
	}

	/*
	 * Avatar textures, by social user id
	 * */
	private static Dictionary<string, Texture> textures_ = new Dictionary<string, Texture>();
	private static Dictionary<string, string> texturesURL_ = new Dictionary<string, string>();

	public static Texture GetTextureByUserID(string socialNetUserID) {
		if (socialNetUserID == null) {
			return null;
		}
		lock (textures_) {
			Texture texture;
			if (textures_.TryGetValue(socialNetUserID, out texture)) {
				return texture;
			}
		}
		return null;
	}
	public static Texture GetTextureByUserIDAndURL(string socialNetUserID, string pictureURL) {
		if (socialNetUserID == null || pictureURL == null) {
			return null;
		}
		lock (textures_) {
			string url;
			if (texturesURL_.TryGetValue(socialNetUserID, out url) && url == pictureURL) {
				return textures_[socialNetUserID];
			}
		}
		return null;
	}
	public static void AddTextureAndURLForUserID(string socialNetUserID, string pictureURL, Texture texture) {
		if (socialNetUserID == null || texture == null) {
			return;
		}
		lock (textures_) {
			textures_[socialNetUserID] = texture;
			texturesURL_[socialNetUserID] = pictureURL;
		}
	}

	/*
	 * Receiving
	 * */
	// buf holds the bytes between BeginPacket and EndPacket. Unescapes them in place and checks the
	// CRC; returns the payload length (payload at buf[0]) or 0 for a bad frame.
	public int checkAndPreparePacket(byte[] buf, int len) {
		if (buf == null || len < 1 || len > buf.Length) {
			return 0;
		}
		int outLen = 0;
		for (int i = 0; i < len; i++) {
			byte b = buf[i];
			if (b == (byte)eCheckValues.BeginPacket || b == (byte)eCheckValues.EndPacket) {
				return 0;
			}
			if (b == EscapeByte) {
				i++;
				if (i >= len) {
					return 0;
				}
				b = (byte)(buf[i] ^ EscapeXor);
				if (b != (byte)eCheckValues.BeginPacket && b != (byte)eCheckValues.EndPacket && b != EscapeByte) {
					return 0;
				}
			}
			buf[outLen++] = b;
		}
		if (outLen < 1 + crcSize) {
			return 0;
		}
		int payloadLen = outLen - crcSize;
		uint crc = calcMemCRC32(buf, payloadLen, uint.MaxValue) ^ uint.MaxValue;
		int pos = payloadLen;
		if (readUInt(buf, ref pos) != crc) {
			return 0;
		}
		updateUserFromAnswer(buf, payloadLen);
		return payloadLen;
	}
	private void updateUserFromAnswer(byte[] buf, int len) {
		if (len < 2) {
			return;
		}
		user.ServerError = buf[1];
		switch ((eRequestType)buf[0]) {
			case eRequestType.AUTH:
				AuthPacketAnswer auth = new AuthPacketAnswer();
				if (auth.fromBytes(buf, len) && auth.ServerError == 0) {
					user.userID = auth.userID;
					user.sessionID = auth.sessionID;
					user.ProgramVersion = auth.ProgramVersion;
				}
				break;
			case eRequestType.GET_PARAMS:
				GetParamsAnswer param = new GetParamsAnswer();
				if (param.fromBytes(buf, len) && param.ServerError == 0) {
					user.ProgramVersion = param.ProgramVersion;
					user.CoinsNum = param.CoinsNum;
					user.Wins = param.Wins;
					user.Fails = param.Fails;
					user.Cups = param.Cups;
					user.maxTower = param.maxTower;
					user.GameFlags = param.GameFlags;
					user.TimeToSpinWheel = param.TimeToSpinWheel;
					user.PlaceCups = param.PlaceCups;
					user.PlaceMaxTower = param.PlaceMaxTower;
				}
				break;
			case eRequestType.GET_WHEEL_LIST:
				RotateWheelWinsListAnswer wins = new RotateWheelWinsListAnswer();
				if (wins.fromBytes(buf, len) && wins.ServerError == 0) {
					user.TimeToSpinWheel = wins.TimeToSpinWheel;
					for (int i = 0; i < RotateWheelWinsListAnswer.winsNum && i < user.WheelWinsBuf.Length; i++) {
						user.WheelWinsBuf[i] = wins.WheelWinsBuf[i];
					}
				}
				break;
			case eRequestType.CHANGE_CREDITS:
				RotateWheelOfFortuneAnswer credits = new RotateWheelOfFortuneAnswer();
				if (credits.fromBytes(buf, len) && credits.ServerError != ERR_NOT_AUTHORIZED) {
					user.CoinsNum = credits.CoinsNum;
					user.TimeToSpinWheel = credits.TimeToSpinWheel;
				}
				break;
			case eRequestType.PURCHASE:
				PurchaseAnswer purchase = new PurchaseAnswer();
				if (purchase.fromBytes(buf, len) && purchase.serverError != ERR_NOT_AUTHORIZED) {
					user.CoinsNum = purchase.CoinsNum;
				}
				break;
		}
	}

	/*
	 * Requests
	 * */
	public int CreateAuthPacketToSend(bool flg, byte[] prepareBuffer, byte[] sendBuffer) {
		int pos = putRequestHeader(prepareBuffer, eRequestType.AUTH);
		writeByte(prepareBuffer, ref pos, (byte)(flg ? 1 : 0));
		for (int i = 0; i < 16; i++) {
			byte b = 0;
			if (user.clientUUID != null && i < user.clientUUID.Length) {
				b = user.clientUUID[i];
			}
			writeByte(prepareBuffer, ref pos, b);
		}
		writeByte(prepareBuffer, ref pos, user.socialNetType);
		writeString(prepareBuffer, ref pos, user.socialNetURL);
		writeString(prepareBuffer, ref pos, user.socialNetName);
		writeString(prepareBuffer, ref pos, user.socialNetPictureURL);
		return finishPacket(prepareBuffer, pos, sendBuffer);
	}
	public int CreateGetParamsPacketToSend(bool flg, byte[] prepareBuffer, byte[] sendBuffer) {
		int pos = putRequestHeader(prepareBuffer, eRequestType.GET_PARAMS);
		writeByte(prepareBuffer, ref pos, (byte)(flg ? 1 : 0));
		return finishPacket(prepareBuffer, pos, sendBuffer);
	}
	public int CreateRotateWheelWinsListToSend(byte[] prepareBuffer, byte[] sendBuffer) {
		int pos = putRequestHeader(prepareBuffer, eRequestType.GET_WHEEL_LIST);
		return finishPacket(prepareBuffer, pos, sendBuffer);
	}
	public int CreateRotateWheelOfFortuneCommand(uint value, EChangeCreditsCommandType type, uint opponentUserID, byte opponentSocialNetType, byte[] prepareBuffer, byte[] sendBuffer) {
		int pos = putRequestHeader(prepareBuffer, eRequestType.CHANGE_CREDITS);
		writeByte(prepareBuffer, ref pos, (byte)type);
		writeUInt(prepareBuffer, ref pos, value);
		writeUInt(prepareBuffer, ref pos, opponentUserID);
		writeByte(prepareBuffer, ref pos, opponentSocialNetType);
		return finishPacket(prepareBuffer, pos, sendBuffer);
	}
	public int CreateGetBetsCommandToSend(byte[] prepareBuffer, byte[] sendBuffer) {
		int pos = putRequestHeader(prepareBuffer, eRequestType.GET_BETS);
		return finishPacket(prepareBuffer, pos, sendBuffer);
	}
	public int CreateGetBotOpponentToSend(uint betSum, byte[] prepareBuffer, byte[] sendBuffer) {
		int pos = putRequestHeader(prepareBuffer, eRequestType.GET_BOT_OPPONENT);
		writeUInt(prepareBuffer, ref pos, betSum);
		return finishPacket(prepareBuffer, pos, sendBuffer);
	}
	public int CreateGetBotMove(bool botMoveFlg, byte placedStonesNum, byte stateNum, byte messageID, byte receivedCommands, byte[] prepareBuffer, byte[] sendBuffer) {
		int pos = putRequestHeader(prepareBuffer, eRequestType.GET_BOT_MOVE);
		writeByte(prepareBuffer, ref pos, (byte)(botMoveFlg ? 1 : 0));
		writeByte(prepareBuffer, ref pos, placedStonesNum);
		writeByte(prepareBuffer, ref pos, stateNum);
		writeByte(prepareBuffer, ref pos, messageID);
		writeByte(prepareBuffer, ref pos, receivedCommands);
		return finishPacket(prepareBuffer, pos, sendBuffer);
	}
	public int CreateGetBotAndOpponentStones(byte[] botStones, byte[] opponentStones, byte[] prepareBuffer, byte[] sendBuffer) {
		int pos = putRequestHeader(prepareBuffer, eRequestType.BOT_STONES);
		if (!writeBytes8(prepareBuffer, ref pos, botStones) || !writeBytes8(prepareBuffer, ref pos, opponentStones)) {
			return -1;
		}
		return finishPacket(prepareBuffer, pos, sendBuffer);
	}
	public int CreateGetPlacedStones(GameObject[] placedStones, byte[] prepareBuffer, byte[] sendBuffer) {
		List<GameObject> stones = new List<GameObject>();
		if (placedStones != null) {
			foreach (GameObject go in placedStones) {
				if (go != null) {
					stones.Add(go);
				}
			}
		}
		// highest first, so that the lowest are the ones left out when all do not fit
		stones.Sort((a, b) => b.transform.position.y.CompareTo(a.transform.position.y));
		int headerLen = putRequestHeader(prepareBuffer, eRequestType.PLACED_STONES);
		for (int count = Math.Min(stones.Count, 255); count >= 0; count--) {
			int pos = headerLen;
			if (pos + 1 + count * 13 + crcSize > prepareBuffer.Length) {
				continue;
			}
			writeByte(prepareBuffer, ref pos, (byte)count);
			for (int i = 0; i < count; i++) {
				GameObject go = stones[i];
				Vector3 position = go.transform.position;
				writeByte(prepareBuffer, ref pos, stonesChooserScript.GetStoneID(go));
				writeFloat(prepareBuffer, ref pos, position.x);
				writeFloat(prepareBuffer, ref pos, position.y);
				writeFloat(prepareBuffer, ref pos, go.transform.rotation.eulerAngles.z);
			}
			int size = finishPacket(prepareBuffer, pos, sendBuffer);
			if (size > 0) {
				return size;
			}
		}
		return -1;
	}
	public int CreateGetBotBiggestPlace(byte stoneID, float worldCenterOfMassX, float worldCenterOfMassY, float mass, float angle, float lengthX, byte[] prepareBuffer, byte[] sendBuffer) {
		int pos = putRequestHeader(prepareBuffer, eRequestType.BOT_BIGGEST_PLACE);
		writeByte(prepareBuffer, ref pos, stoneID);
		writeFloat(prepareBuffer, ref pos, worldCenterOfMassX);
		writeFloat(prepareBuffer, ref pos, worldCenterOfMassY);
		writeFloat(prepareBuffer, ref pos, mass);
		writeFloat(prepareBuffer, ref pos, angle);
		writeFloat(prepareBuffer, ref pos, lengthX);
		return finishPacket(prepareBuffer, pos, sendBuffer);
	}
	public int CreateBotChoosedStone(byte stoneID, float angle, float targetX, float targetY, byte[] prepareBuffer, byte[] sendBuffer) {
		int pos = putRequestHeader(prepareBuffer, eRequestType.BOT_CHOOSED_STONE);
		writeByte(prepareBuffer, ref pos, stoneID);
		writeFloat(prepareBuffer, ref pos, angle);
		writeFloat(prepareBuffer, ref pos, targetX);
		writeFloat(prepareBuffer, ref pos, targetY);
		return finishPacket(prepareBuffer, pos, sendBuffer);
	}
	public int CreateSetParamsPacketToSend(ushort maxTower, bool usedSMS, byte[] prepareBuffer, byte[] sendBuffer) {
		int pos = putRequestHeader(prepareBuffer, eRequestType.SET_PARAMS);
		writeUShort(prepareBuffer, ref pos, maxTower);
		writeByte(prepareBuffer, ref pos, (byte)(usedSMS ? 1 : 0));
		return finishPacket(prepareBuffer, pos, sendBuffer);
	}
	public int CreatePurchasingCommandToSend(uint coins, long purchaseTime, uint purchaseCRC32, byte[] receiptSHA256Bytes, byte[] prepareBuffer, byte[] sendBuffer) {
		int pos = putRequestHeader(prepareBuffer, eRequestType.PURCHASE);
		writeUInt(prepareBuffer, ref pos, coins);
		writeUInt(prepareBuffer, ref pos, (uint)purchaseTime);
		writeUInt(prepareBuffer, ref pos, (uint)(purchaseTime >> 32));
		writeUInt(prepareBuffer, ref pos, purchaseCRC32);
		for (int i = 0; i < 32; i++) {
			byte b = 0;
			if (receiptSHA256Bytes != null && i < receiptSHA256Bytes.Length) {
				b = receiptSHA256Bytes[i];
			}
			writeByte(prepareBuffer, ref pos, b);
		}
		return finishPacket(prepareBuffer, pos, sendBuffer);
	}
	public int CreateRatingTableCommandToSend(eTypeOrder typeOrder, uint startPlaceNum, byte countRecords, byte[] prepareBuffer, byte[] sendBuffer) {
		int pos = putRequestHeader(prepareBuffer, eRequestType.RATING_TABLE);
		writeByte(prepareBuffer, ref pos, (byte)typeOrder);
		writeUInt(prepareBuffer, ref pos, startPlaceNum);
		writeByte(prepareBuffer, ref pos, countRecords);
		return finishPacket(prepareBuffer, pos, sendBuffer);
	}
	public int CreateGetServerParams(ushort betID, byte[] prepareBuffer, byte[] sendBuffer) {
		int pos = putRequestHeader(prepareBuffer, eRequestType.GET_SERVER_PARAMS);
		writeUShort(prepareBuffer, ref pos, betID);
		return finishPacket(prepareBuffer, pos, sendBuffer);
	}

	/*
	 * Framing and little-endian helpers
	 * */
	private int putRequestHeader(byte[] buf, eRequestType type) {
		int pos = 0;
		packetNum_++;
		writeByte(buf, ref pos, (byte)type);
		writeUInt(buf, ref pos, user.userID);
		writeUInt(buf, ref pos, user.sessionID);
		writeUInt(buf, ref pos, packetNum_);
		return pos;
	}
	// Appends the CRC to the payload in prepareBuffer and writes the whole frame to sendBuffer.
	// Returns the frame length, or -1 if it does not fit.
	private static int finishPacket(byte[] prepareBuffer, int payloadLen, byte[] sendBuffer) {
		if (payloadLen < 1 || payloadLen + crcSize > prepareBuffer.Length) {
			return -1;
		}
		uint crc = calcMemCRC32(prepareBuffer, payloadLen, uint.MaxValue) ^ uint.MaxValue;
		int bodyLen = payloadLen;
		writeUInt(prepareBuffer, ref bodyLen, crc);
		int outPos = 0;
		if (sendBuffer.Length < 2) {
			return -1;
		}
		sendBuffer[outPos++] = (byte)eCheckValues.BeginPacket;
		for (int i = 0; i < bodyLen; i++) {
			byte b = prepareBuffer[i];
			if (b == (byte)eCheckValues.BeginPacket || b == (byte)eCheckValues.EndPacket || b == EscapeByte) {
				if (outPos + 2 > sendBuffer.Length - 1) {
					return -1;
				}
				sendBuffer[outPos++] = EscapeByte;
				sendBuffer[outPos++] = (byte)(b ^ EscapeXor);
			} else {
				if (outPos + 1 > sendBuffer.Length - 1) {
					return -1;
				}
				sendBuffer[outPos++] = b;
			}
		}
		sendBuffer[outPos++] = (byte)eCheckValues.EndPacket;
		return outPos;
	}
	private static void writeByte(byte[] buf, ref int pos, byte value) {
		if (pos < buf.Length) {
			buf[pos] = value;
		}
		pos++;
	}
	private static void writeUShort(byte[] buf, ref int pos, ushort value) {
		writeByte(buf, ref pos, (byte)value);
		writeByte(buf, ref pos, (byte)(value >> 8));
	}
	private static void writeUInt(byte[] buf, ref int pos, uint value) {
		writeByte(buf, ref pos, (byte)value);
		writeByte(buf, ref pos, (byte)(value >> 8));
		writeByte(buf, ref pos, (byte)(value >> 16));
		writeByte(buf, ref pos, (byte)(value >> 24));
	}
	private static void writeFloat(byte[] buf, ref int pos, float value) {
		writeUInt(buf, ref pos, (uint)BitConverter.SingleToInt32Bits(value));
	}
	// str8: a length byte, then the UTF-8 bytes, cut to 255 bytes at a character boundary
	private static void writeString(byte[] buf, ref int pos, string value) {
		if (value == null) {
			value = string.Empty;
		}
		byte[] bytes = Encoding.UTF8.GetBytes(value);
		while (bytes.Length > 255) {
			value = value.Substring(0, value.Length - 1);
			bytes = Encoding.UTF8.GetBytes(value);
		}
		writeBytes8(buf, ref pos, bytes);
	}
	private static bool writeBytes8(byte[] buf, ref int pos, byte[] bytes) {
		if (bytes == null) {
			bytes = new byte[0];
		}
		if (bytes.Length > 255) {
			return false;
		}
		writeByte(buf, ref pos, (byte)bytes.Length);
		for (int i = 0; i < bytes.Length; i++) {
			writeByte(buf, ref pos, bytes[i]);
		}
		return true;
	}
	// Reads an answer class (sequential, Pack = 1, little-endian like the wire) from buf at offset;
	// false when the bytes are too few or the type byte at offset is not the expected one (-1: any).
	private static bool readLayout(object answer, byte[] buf, int offset, int len, int expectedType) {
		int size = Marshal.SizeOf(answer);
		if (len < size || offset < 0 || offset + size > buf.Length || (expectedType >= 0 && buf[offset] != expectedType)) {
			return false;
		}
		GCHandle handle = GCHandle.Alloc(buf, GCHandleType.Pinned);
		try {
			Marshal.PtrToStructure(handle.AddrOfPinnedObject() + offset, answer);
		} finally {
			handle.Free();
		}
		return true;
	}
	private static byte readByte(byte[] buf, ref int pos) {
		return buf[pos++];
	}
	private static ushort readUShort(byte[] buf, ref int pos) {
		ushort value = (ushort)(buf[pos] | (buf[pos + 1] << 8));
		pos += 2;
		return value;
	}
	private static uint readUInt(byte[] buf, ref int pos) {
		uint value = (uint)(buf[pos] | (buf[pos + 1] << 8) | (buf[pos + 2] << 16) | (buf[pos + 3] << 24));
		pos += 4;
		return value;
	}
	private static float readFloat(byte[] buf, ref int pos) {
		return BitConverter.Int32BitsToSingle((int)readUInt(buf, ref pos));
	}
}
