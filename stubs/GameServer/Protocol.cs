// Stand-in of the game's server, written for this project: the wire protocol's framing, CRC-32 and
// little-endian reading and writing, from the wire format comment at the top of src/Packet.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GameServer {
	/// <summary>Type bytes, error codes and the frame encoder/decoder.</summary>
	public static class Protocol {
		public const byte BeginPacket = 0x02;
		public const byte EndPacket = 0x03;
		public const byte Escape = 0x10;
		public const byte EscapeXor = 0x40;
		/// <summary>Largest escaped answer body the client can receive (its buffer is 5120 bytes).</summary>
		public const int MaxAnswerBody = 5119;
		public const int RequestHeaderSize = 13;

		// request and answer types
		public const byte Auth = 0;
		public const byte GetParams = 1;
		public const byte ChangeCredits = 2;
		public const byte GetWheelList = 3;
		public const byte SetParams = 5;
		public const byte Purchase = 6;
		public const byte GetBets = 7;
		public const byte RatingTable = 8;
		public const byte GetServerParams = 9;
		public const byte GetBotOpponent = 10;
		public const byte GetBotMove = 11;
		public const byte BotStones = 12;
		public const byte PlacedStones = 13;
		public const byte BotBiggestPlace = 14;
		public const byte BotChoosedStone = 15;

		// server errors
		public const byte NoError = 0;
		public const byte ErrNotAuthorized = 1;
		public const byte ErrNotEnoughCoins = 2;
		public const byte ErrWheelNotReady = 3;
		public const byte ErrBadValue = 4;
		public const byte ErrPurchaseRefused = 5;
		public const byte ErrBadRequest = 6;

		// change-credits command types
		public const byte CreditsWheel = 0;
		public const byte CreditsBet = 1;
		public const byte CreditsWin = 2;
		public const byte CreditsLose = 3;
		public const byte CreditsSaveTower = 5;
		public const byte CreditsReview = 6;

		// bot answer types (GetBotMoveAnswerHeader.TypeMove)
		public const byte NoMove = 0;
		public const byte GetBotStones = 1;
		public const byte GetPlacedStones = 2;
		public const byte GetUpEdge = 3;
		public const byte ErrInvalidAllNull = 4;
		public const byte ErrInvalidCalcAngle = 5;
		public const byte ErrInvalidCalcSpeed = 6;
		public const byte ErrInvalidCalcX = 7;
		public const byte ErrInvalidCalcY = 8;
		public const byte SendCommands = 9;

		private static readonly uint[] crcTable = MakeCrcTable();

		private static uint[] MakeCrcTable() {
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; i++) {
				uint c = i;
				for (int k = 0; k < 8; k++) {
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				}
				table[i] = c;
			}
			return table;
		}

		/// <summary>The standard CRC-32 (start 0xFFFFFFFF, final xor 0xFFFFFFFF).</summary>
		public static uint Crc32(byte[] data, int offset, int count) {
			uint crc = 0xFFFFFFFF;
			for (int i = offset; i < offset + count; i++) {
				crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			}
			return crc ^ 0xFFFFFFFF;
		}

		/// <summary>The escaped body of a frame (payload and its CRC), without the markers.</summary>
		public static byte[] EncodeBody(byte[] payload, bool corruptCrc = false) {
			uint crc = Crc32(payload, 0, payload.Length);
			if (corruptCrc) {
				crc ^= 0x00000100;
			}
			byte[] body = new byte[payload.Length + 4];
			Buffer.BlockCopy(payload, 0, body, 0, payload.Length);
			body[payload.Length] = (byte)crc;
			body[payload.Length + 1] = (byte)(crc >> 8);
			body[payload.Length + 2] = (byte)(crc >> 16);
			body[payload.Length + 3] = (byte)(crc >> 24);
			MemoryStream output = new MemoryStream(body.Length + 8);
			foreach (byte b in body) {
				if (b == BeginPacket || b == EndPacket || b == Escape) {
					output.WriteByte(Escape);
					output.WriteByte((byte)(b ^ EscapeXor));
				} else {
					output.WriteByte(b);
				}
			}
			return output.ToArray();
		}

		/// <summary>A whole frame: BeginPacket, the escaped body, EndPacket.</summary>
		public static byte[] Frame(byte[] payload, bool corruptCrc = false) {
			byte[] body = EncodeBody(payload, corruptCrc);
			byte[] frame = new byte[body.Length + 2];
			frame[0] = BeginPacket;
			Buffer.BlockCopy(body, 0, frame, 1, body.Length);
			frame[frame.Length - 1] = EndPacket;
			return frame;
		}

		/// <summary>Unescapes the bytes between the markers and checks the CRC; null for a bad frame.</summary>
		public static byte[] DecodeBody(byte[] body, int count) {
			MemoryStream output = new MemoryStream(count);
			for (int i = 0; i < count; i++) {
				byte b = body[i];
				if (b == BeginPacket || b == EndPacket) {
					return null;
				}
				if (b == Escape) {
					i++;
					if (i >= count) {
						return null;
					}
					b = (byte)(body[i] ^ EscapeXor);
					if (b != BeginPacket && b != EndPacket && b != Escape) {
						return null;
					}
				}
				output.WriteByte(b);
			}
			byte[] raw = output.ToArray();
			if (raw.Length < 5) {
				return null;
			}
			int n = raw.Length - 4;
			uint crc = (uint)(raw[n] | raw[n + 1] << 8 | raw[n + 2] << 16 | raw[n + 3] << 24);
			if (crc != Crc32(raw, 0, n)) {
				return null;
			}
			byte[] payload = new byte[n];
			Buffer.BlockCopy(raw, 0, payload, 0, n);
			return payload;
		}

		/// <summary>"major[.minor[.patch]]" as major*1000000 + minor*1000 + patch; 0 for anything else.</summary>
		public static uint VersionNumber(string version) {
			if (version == null) {
				return 0;
			}
			string[] parts = version.Trim().Split('.');
			if (parts.Length > 3) {
				return 0;
			}
			uint[] numbers = new uint[3];
			for (int i = 0; i < parts.Length; i++) {
				if (parts[i].Length < 1 || parts[i].Length > 4) {
					return 0;
				}
				foreach (char ch in parts[i]) {
					if (ch < '0' || ch > '9') {
						return 0;
					}
				}
				numbers[i] = uint.Parse(parts[i]);
			}
			if (numbers[0] > 2146 || numbers[1] > 999 || numbers[2] > 999) {
				return 0;
			}
			return numbers[0] * 1000000 + numbers[1] * 1000 + numbers[2];
		}
	}

	/// <summary>Little-endian payload writer.</summary>
	public class PayloadWriter {
		private readonly MemoryStream stream = new MemoryStream();

		public int Length { get { return (int)stream.Length; } }
		public PayloadWriter U8(byte value) { stream.WriteByte(value); return this; }
		public PayloadWriter U16(ushort value) { U8((byte)value); return U8((byte)(value >> 8)); }
		public PayloadWriter U32(uint value) {
			U8((byte)value); U8((byte)(value >> 8)); U8((byte)(value >> 16)); return U8((byte)(value >> 24));
		}
		public PayloadWriter I64(long value) { U32((uint)value); return U32((uint)(value >> 32)); }
		public PayloadWriter F32(float value) { return U32((uint)BitConverter.SingleToInt32Bits(value)); }
		public PayloadWriter Bytes(byte[] value) { stream.Write(value, 0, value.Length); return this; }
		/// <summary>A length byte and the UTF-8 bytes, cut to 255 bytes at a character boundary.</summary>
		public PayloadWriter Str8(string value) {
			byte[] bytes = Utf8Cut(value, 255);
			U8((byte)bytes.Length);
			return Bytes(bytes);
		}
		public byte[] ToArray() { return stream.ToArray(); }

		public static byte[] Utf8Cut(string value, int maxBytes) {
			value = value ?? string.Empty;
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			while (bytes.Length > maxBytes) {
				value = value.Substring(0, value.Length - 1);
				bytes = Encoding.UTF8.GetBytes(value);
			}
			return bytes;
		}
	}

	/// <summary>Little-endian payload reader; reading past the end throws EndOfStreamException.</summary>
	public class PayloadReader {
		private readonly byte[] data;
		private int pos;

		public PayloadReader(byte[] data, int start = 0) { this.data = data; pos = start; }
		public int Remaining { get { return data.Length - pos; } }
		public byte U8() {
			if (pos >= data.Length) {
				throw new EndOfStreamException();
			}
			return data[pos++];
		}
		public ushort U16() { return (ushort)(U8() | U8() << 8); }
		public uint U32() { return (uint)(U8() | U8() << 8 | U8() << 16 | U8() << 24); }
		public long I64() { uint low = U32(); return (long)((ulong)U32() << 32 | low); }
		public float F32() { return BitConverter.Int32BitsToSingle((int)U32()); }
		public byte[] Bytes(int count) {
			if (count > Remaining) {
				throw new EndOfStreamException();
			}
			byte[] result = new byte[count];
			Buffer.BlockCopy(data, pos, result, 0, count);
			pos += count;
			return result;
		}
		public byte[] Bytes8() { return Bytes(U8()); }
		public string Str8() { return Encoding.UTF8.GetString(Bytes8()); }
	}
}
