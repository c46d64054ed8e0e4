// Stand-in of the game's server, written for this project: the web pages the scripts fetch (the server
// list, the connectivity check, the Google profile look-up, placeholder avatars), on a small HTTP/1.1
// server over TcpListener.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer {
	public partial class Server {
		private static readonly byte[] avatarPng = MakeBlankPng(8, 8);

		private async Task ServeHttp(TcpClient client, CancellationToken token) {
			NetworkStream stream = client.GetStream();
			// the request head, up to the empty line
			MemoryStream head = new MemoryStream();
			byte[] buffer = new byte[1024];
			while (!EndsWithEmptyLine(head)) {
				int read = await stream.ReadAsync(buffer, 0, buffer.Length, token);
				if (read <= 0 || head.Length > 16 * 1024) {
					return;
				}
				head.Write(buffer, 0, read);
			}
			string requestLine = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n")[0];
			string[] parts = requestLine.Split(' ');
			string target = parts.Length > 1 ? parts[1] : "/";
			int q = target.IndexOf('?');
			string path = q < 0 ? target : target.Substring(0, q);
			string query = q < 0 ? string.Empty : target.Substring(q + 1);

			string contentType = "text/plain; charset=utf-8";
			byte[] body;
			if (path.EndsWith("getParamsString.php", StringComparison.OrdinalIgnoreCase)) {
				body = Encoding.UTF8.GetBytes(Options.Version + "," + Options.Host);
			} else if (path.EndsWith("getGooglePlusUserURL.php", StringComparison.OrdinalIgnoreCase)) {
				string id = QueryValue(query, "id");
				string url = "http://" + Options.Host + ":" + HttpPort + "/avatar/" + Uri.EscapeDataString(id) + ".png?sz=50";
				contentType = "application/json";
				body = Encoding.UTF8.GetBytes("{\"image\":{\"url\":\"" + url + "\"}}");
			} else if (path.StartsWith("/avatar/", StringComparison.OrdinalIgnoreCase)) {
				contentType = "image/png";
				body = avatarPng;
			} else {
				body = Encoding.UTF8.GetBytes("ok");
			}
			string response = "HTTP/1.1 200 OK\r\nContent-Type: " + contentType + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
			byte[] responseHead = Encoding.ASCII.GetBytes(response);
			await stream.WriteAsync(responseHead, 0, responseHead.Length, token);
			await stream.WriteAsync(body, 0, body.Length, token);
			await stream.FlushAsync(token);
		}

		private static bool EndsWithEmptyLine(MemoryStream head) {
			byte[] data = head.GetBuffer();
			int n = (int)head.Length;
			for (int i = 3; i < n; i++) {
				if (data[i - 3] == '\r' && data[i - 2] == '\n' && data[i - 1] == '\r' && data[i] == '\n') {
					return true;
				}
			}
			return false;
		}

		private static string QueryValue(string query, string name) {
			foreach (string pair in query.Split('&')) {
				int eq = pair.IndexOf('=');
				if (eq > 0 && pair.Substring(0, eq) == name) {
					return WebUtility.UrlDecode(pair.Substring(eq + 1));
				}
			}
			return string.Empty;
		}

		// A white RGB PNG of the given size.
		private static byte[] MakeBlankPng(int width, int height) {
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A });
			byte[] ihdr = new PayloadWriter().Bytes(BigEndian((uint)width)).Bytes(BigEndian((uint)height))
				.U8(8).U8(2).U8(0).U8(0).U8(0).ToArray();	// 8 bits, RGB, deflate, no filter method, no interlace
			WriteChunk(png, "IHDR", ihdr);
			MemoryStream raw = new MemoryStream();
			for (int y = 0; y < height; y++) {
				raw.WriteByte(0);	// filter: none
				for (int x = 0; x < width * 3; x++) {
					raw.WriteByte(0xFF);
				}
			}
			MemoryStream compressed = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true)) {
				raw.Position = 0;
				raw.CopyTo(zlib);
			}
			WriteChunk(png, "IDAT", compressed.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void WriteChunk(MemoryStream png, string type, byte[] data) {
			byte[] typeAndData = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type, 0, 4, typeAndData, 0);
			Buffer.BlockCopy(data, 0, typeAndData, 4, data.Length);
			png.Write(BigEndian((uint)data.Length));
			png.Write(typeAndData);
			png.Write(BigEndian(Protocol.Crc32(typeAndData, 0, typeAndData.Length)));
		}

		private static byte[] BigEndian(uint value) {
			return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
		}
	}
}
