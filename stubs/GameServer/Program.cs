// Stand-in of the game's server, written for this project: the console program.
// dotnet run --project stubs/GameServer -- [--host 127.0.0.1] [--tcp-port 8080] [--http-port 8081]
//                                          [--version 1.0] [--start-coins 1000]
using System;
using System.Threading;

namespace GameServer {
	public static class Program {
		public static int Main(string[] args) {
			ServerOptions options = new ServerOptions();
			try {
				for (int i = 0; i < args.Length; i++) {
					string value = i + 1 < args.Length ? args[i + 1] : null;
					switch (args[i]) {
						case "--host": options.Host = Need(value, args[i]); i++; break;
						case "--tcp-port": options.TcpPort = int.Parse(Need(value, args[i])); i++; break;
						case "--http-port": options.HttpPort = int.Parse(Need(value, args[i])); i++; break;
						case "--version": options.Version = Need(value, args[i]); i++; break;
						case "--start-coins": options.StartCoins = uint.Parse(Need(value, args[i])); i++; break;
						default: throw new ArgumentException("unknown option " + args[i]);
					}
				}
			} catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException) {
				Console.Error.WriteLine(e.Message);
				Console.Error.WriteLine("usage: GameServer [--host 127.0.0.1] [--tcp-port 8080] [--http-port 8081] [--version 1.0] [--start-coins 1000]");
				return 2;
			}
			Server server = new Server(options);
			server.Start();
			Console.WriteLine("GameServer " + options.Version + ": protocol on tcp://" + options.Host + ":" + server.TcpPort
				+ ", web on http://" + options.Host + ":" + server.HttpPort + "/ (server list " + server.ServerListURL + ")");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		private static string Need(string value, string option) {
			if (value == null) {
				throw new ArgumentException(option + " needs a value");
			}
			return value;
		}
	}
}
