// Stand-in of the game's server, written for this project: one player as the server keeps it.
using System;

namespace GameServer {
	public class ServerUser {
		public uint UserID;
		/// <summary>0 guest, 1 VK, 2 Google+.</summary>
		public byte SocialNetType;
		/// <summary>The social user id (VK id or Google id); empty for a guest.</summary>
		public string SocialID = string.Empty;
		public string Name = string.Empty;
		public string PictureURL = string.Empty;
		/// <summary>The device id a guest signed in with (16 bytes).</summary>
		public byte[] DeviceID = new byte[16];
		public uint Coins;
		public uint Wins;
		public uint Fails;
		public uint Cups;
		public ushort MaxTower;
		/// <summary>Bit 0: social profile shown to others / paid by SMS; bit 1: gave a review.</summary>
		public ushort Flags = 1;
		/// <summary>When the wheel of fortune can be spun again (UTC); MinValue = ready.</summary>
		public DateTime WheelReadyAt = DateTime.MinValue;
		/// <summary>The stake of the game the user last bet on, until it is won or lost.</summary>
		public Bet LastBet;

		/// <summary>Seconds until the wheel can be spun, 0 when it can.</summary>
		public uint SpinSecondsLeft {
			get {
				double left = (WheelReadyAt - DateTime.UtcNow).TotalSeconds;
				return left <= 0 ? 0 : (uint)Math.Ceiling(left);
			}
		}
	}
}
