// Stand-in of the game's server, written for this project: keeps its users in memory and answers the
// TCP protocol of src/Packet.cs (written from the wire format comment at its top) and the web pages
// the scripts fetch (HttpSide.cs). Tests start it in-process; Program.cs runs it from the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer {
	public class ServerOptions {
		public string Host = "127.0.0.1";
		/// <summary>0 = any free port (read Server.TcpPort after Start).</summary>
		public int TcpPort = 8080;
		/// <summary>0 = any free port (read Server.HttpPort after Start).</summary>
		public int HttpPort = 8081;
		public string Version = "1.0";
		public uint StartCoins = 1000;
	}

	/// <summary>A purchase request as the server read it.</summary>
	public class Purchase {
		public uint UserID;
		public uint Coins;
		public long PurchaseTime;
		public uint CRC32;
		public byte[] ReceiptSHA256;
	}

	public partial class Server : IDisposable {
		/// <summary>Time between two spins of the wheel of fortune.</summary>
		public const int WheelPeriodSeconds = 24 * 60 * 60;
		/// <summary>Pause closing each bot move, in milliseconds.</summary>
		public const uint BotPauseMS = 500;
		/// <summary>How far above the top of the tower the bot drops its stone.</summary>
		public const float BotDropHeight = 2.0f;

		public static readonly IList<uint> WheelPrizes = new uint[] {
			100, 20, 250, 50, 500, 30, 150, 1000, 40, 300, 80, 200, 60, 750, 120, 400
		}.AsReadOnly();
		public static readonly IList<Bet> Bets = new Bet[] {
			new Bet(1, 50, 90, 1, 0, 1, 0),
			new Bet(2, 100, 180, 2, 1, 1, 1),
			new Bet(3, 500, 900, 5, 2, 1, 1),
			new Bet(4, 1000, 1800, 10, 5, 1, 1),
			new Bet(5, 5000, 9000, 25, 10, 0, 1),
		}.AsReadOnly();

		private readonly object sync = new object();
		private readonly List<ServerUser> users = new List<ServerUser>();
		private readonly List<ServerUser> bots = new List<ServerUser>();
		private readonly List<Connection> connections = new List<Connection>();
		private readonly List<Purchase> purchases = new List<Purchase>();
		private readonly Random random = new Random();
		private uint nextUserID = 1;
		private int nextBot;
		private int corruptPending;
		private TcpListener tcpListener;
		private TcpListener httpListener;
		private CancellationTokenSource cancel;
		private readonly List<Task> tasks = new List<Task>();

		public ServerOptions Options { get; private set; }
		/// <summary>The bound TCP port (after Start).</summary>
		public int TcpPort { get; private set; }
		/// <summary>The bound HTTP port (after Start).</summary>
		public int HttpPort { get; private set; }
		public uint ProgramVersion { get; private set; }
		/// <summary>ClientWork's server list address on this server.</summary>
		public string ServerListURL { get { return "http://" + Options.Host + ":" + HttpPort + "/work/stonetower/getParamsString.php"; } }
		/// <summary>userProfileScript's Google profile look-up on this server (the id is appended).</summary>
		public string GooglePlusUserURL { get { return "http://" + Options.Host + ":" + HttpPort + "/work/stonetower/getGooglePlusUserURL.php?id="; } }

		public Server() : this(new ServerOptions()) {
		}

		public Server(ServerOptions options) {
			Options = options;
			ProgramVersion = Protocol.VersionNumber(options.Version);
			bots.Add(new ServerUser { UserID = 900001, Name = "Bot", Coins = 2400, Wins = 31, Fails = 17, Cups = 42, MaxTower = 23 });
			bots.Add(new ServerUser { UserID = 900002, Name = "Bot", Coins = 870, Wins = 12, Fails = 15, Cups = 9, MaxTower = 14 });
			bots.Add(new ServerUser { UserID = 900003, Name = "Bot", Coins = 5300, Wins = 58, Fails = 40, Cups = 77, MaxTower = 31 });
		}

		public void Start() {
			if (cancel != null) {
				return;
			}
			cancel = new CancellationTokenSource();
			IPAddress address = IPAddress.Parse(Options.Host);
			tcpListener = new TcpListener(address, Options.TcpPort);
			httpListener = new TcpListener(address, Options.HttpPort);
			tcpListener.Start();
			httpListener.Start();
			TcpPort = ((IPEndPoint)tcpListener.LocalEndpoint).Port;
			HttpPort = ((IPEndPoint)httpListener.LocalEndpoint).Port;
			CancellationToken token = cancel.Token;
			tasks.Add(Task.Run(() => AcceptLoop(tcpListener, ServeProtocol, token)));
			tasks.Add(Task.Run(() => AcceptLoop(httpListener, ServeHttp, token)));
		}

		public void Stop() {
			if (cancel == null) {
				return;
			}
			cancel.Cancel();
			tcpListener.Stop();
			httpListener.Stop();
			lock (sync) {
				foreach (Connection connection in connections) {
					connection.Client.Close();
				}
				connections.Clear();
			}
			try {
				Task.WaitAll(tasks.ToArray(), 2000);
			} catch (AggregateException) {
			}
			tasks.Clear();
			cancel.Dispose();
			cancel = null;
		}

		public void Dispose() {
			Stop();
		}

		/*
		 * Access for tests
		 * */
		public IList<ServerUser> Users {
			get { lock (sync) { return users.ToList(); } }
		}

		public ServerUser FindUser(uint userID) {
			lock (sync) {
				return users.FirstOrDefault(u => u.UserID == userID);
			}
		}

		public ServerUser FindUserBySocialID(byte socialNetType, string socialID) {
			lock (sync) {
				return FindSocial(socialNetType, socialID);
			}
		}

		/// <summary>Adds a player (for the rating table), with the start coins.</summary>
		public ServerUser AddPlayer(string name, byte socialNetType, string socialID, uint cups, ushort maxTower, uint wins = 0, uint fails = 0) {
			lock (sync) {
				ServerUser user = NewUser();
				user.Name = name ?? string.Empty;
				user.SocialNetType = socialNetType;
				user.SocialID = socialID ?? string.Empty;
				user.Cups = cups;
				user.MaxTower = maxTower;
				user.Wins = wins;
				user.Fails = fails;
				return user;
			}
		}

		/// <summary>The next count answer frames are sent with a wrong CRC.</summary>
		public void CorruptNextAnswers(int count = 1) {
			Interlocked.Add(ref corruptPending, count);
		}

		/// <summary>Protocol connections accepted, and request frames received, since the start.</summary>
		public int ConnectionsAccepted { get; private set; }
		public int FramesReceived { get; private set; }

		/// <summary>The purchase requests received (all refused), oldest first; a resend is not counted.</summary>
		public IList<Purchase> Purchases {
			get { lock (sync) { return purchases.ToList(); } }
		}

		/// <summary>Players signed in on an open connection.</summary>
		public int PlayersOnline {
			get { lock (sync) { return CountOnline(); } }
		}

		/*
		 * Connections
		 * */
		private class PlacedStone {
			public byte StoneID;
			public float X, Y, Angle;
		}

		private class Connection {
			public TcpClient Client;
			public ServerUser User;
			public uint SessionID;
			public byte LastType;
			public uint LastPacketNum;
			public byte[] LastAnswer;
			// what the bot was told during the current move
			public byte[] BotStones = new byte[0];
			public byte[] OpponentStones = new byte[0];
			public List<PlacedStone> Placed = new List<PlacedStone>();
			public byte ChoosedStone = 255;
		}

		private async Task AcceptLoop(TcpListener listener, Func<TcpClient, CancellationToken, Task> serve, CancellationToken token) {
			while (!token.IsCancellationRequested) {
				TcpClient client;
				try {
					client = await listener.AcceptTcpClientAsync(token);
				} catch (Exception) {
					return;
				}
				_ = Task.Run(async () => {
					try {
						await serve(client, token);
					} catch (Exception) {
					} finally {
						client.Close();
					}
				});
			}
		}

		private async Task ServeProtocol(TcpClient client, CancellationToken token) {
			Connection connection = new Connection { Client = client };
			lock (sync) {
				connections.Add(connection);
				ConnectionsAccepted++;
			}
			try {
				NetworkStream stream = client.GetStream();
				byte[] buffer = new byte[4096];
				MemoryStream frame = new MemoryStream();
				bool inFrame = false;
				int read;
				while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0) {
					for (int i = 0; i < read; i++) {
						byte b = buffer[i];
						if (b == Protocol.BeginPacket) {	// a frame starts (a frame left open is dropped)
							inFrame = true;
							frame.SetLength(0);
						} else if (!inFrame) {				// outside frames: the '#' keep-alive and noise
						} else if (b == Protocol.EndPacket) {
							inFrame = false;
							byte[] answer = Answer(connection, Protocol.DecodeBody(frame.GetBuffer(), (int)frame.Length));
							if (answer != null) {
								bool corrupt = Interlocked.Decrement(ref corruptPending) >= 0;
								if (!corrupt) {
									Interlocked.Increment(ref corruptPending);
								}
								byte[] bytes = Protocol.Frame(answer, corrupt);
								await stream.WriteAsync(bytes, 0, bytes.Length, token);
							}
						} else {
							frame.WriteByte(b);
						}
					}
				}
			} finally {
				lock (sync) {
					connections.Remove(connection);
				}
			}
		}

		// The answer payload to a request payload (null: a bad frame or an unknown type, not answered).
		private byte[] Answer(Connection connection, byte[] request) {
			if (request == null) {
				return null;
			}
			lock (sync) {
				FramesReceived++;
				if (request.Length >= Protocol.RequestHeaderSize && connection.LastAnswer != null) {
					uint packetNum = new PayloadReader(request, 9).U32();
					if (request[0] == connection.LastType && packetNum == connection.LastPacketNum) {
						return connection.LastAnswer;	// a resend: the same answer, the request is not done again
					}
				}
				byte[] answer = Handle(connection, request);
				if (answer != null && request.Length >= Protocol.RequestHeaderSize) {
					connection.LastType = request[0];
					connection.LastPacketNum = new PayloadReader(request, 9).U32();
					connection.LastAnswer = answer;
				}
				return answer;
			}
		}

		private int CountOnline() {
			return connections.Where(c => c.User != null).Select(c => c.User.UserID).Distinct().Count();
		}

		private ServerUser FindSocial(byte socialNetType, string socialID) {
			return users.FirstOrDefault(u => u.SocialNetType == socialNetType && u.SocialID == socialID);
		}

		private ServerUser NewUser() {
			ServerUser user = new ServerUser { UserID = nextUserID++, Coins = Options.StartCoins };
			users.Add(user);
			return user;
		}
	}
}
