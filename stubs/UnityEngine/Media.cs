// Stand-in for the Unity engine: textures, sprites, Graphics/GL, and WWW (a real HTTP GET).
// Written for this project. Pixels are not kept: a texture knows its size, read from the image header.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2,
	}

	public enum TextureFormat
	{
		RGB24 = 3,
	}

	public class Texture : Object
	{
		internal Texture()
		{
		}

		public int width { get; internal set; }

		public int height { get; internal set; }

		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public sealed class Texture2D : Texture
	{
		internal TextureFormat format = TextureFormat.RGB24;
		internal bool mipmap = true;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			this.format = format;
			this.mipmap = mipmap;
		}

		// Takes the size from a PNG or JPEG header. Anything else leaves Unity's 8x8 "?" image and false.
		public bool LoadImage(byte[] data)
		{
			if (ImageSize.TryRead(data, out int w, out int h))
			{
				width = w;
				height = h;
				return true;
			}
			width = 8;
			height = 8;
			return false;
		}

		public bool Resize(int width, int height)
		{
			this.width = width;
			this.height = height;
			return true;
		}

		public void Apply(bool updateMipmaps)
		{
		}

		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
		}
	}

	public sealed class RenderTexture : Texture
	{
		internal int depth;

		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
		}

		public static RenderTexture active {
			get { return Graphics.renderTarget; }
			set { Graphics.renderTarget = value; }
		}

		public void Release()
		{
		}
	}

	static class ImageSize
	{
		internal static bool TryRead(byte[] d, out int width, out int height)
		{
			width = height = 0;
			if (d == null)
				return false;
			// PNG: signature, then the IHDR chunk with the width and height (big-endian)
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G'
				&& d[12] == 'I' && d[13] == 'H' && d[14] == 'D' && d[15] == 'R')
			{
				width = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				height = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return width > 0 && height > 0;
			}
			// JPEG: walk the segments up to a baseline or progressive start-of-frame
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 3 < d.Length)
				{
					if (d[i] != 0xFF)
						return false;
					byte marker = d[i + 1];
					if (marker == 0xFF)
					{
						i++;
						continue;
					}
					if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
					{
						i += 2;
						continue;
					}
					if (marker == 0xD9 || marker == 0xDA)
						return false;
					int length = (d[i + 2] << 8) | d[i + 3];
					if (marker == 0xC0 || marker == 0xC2)
					{
						if (i + 8 >= d.Length)
							return false;
						height = (d[i + 5] << 8) | d[i + 6];
						width = (d[i + 7] << 8) | d[i + 8];
						return width > 0 && height > 0;
					}
					i += 2 + length;
				}
			}
			return false;
		}
	}

	public sealed class Sprite : Object
	{
		const float PixelsPerUnit = 100f;

		Texture2D textureValue;
		Rect rectValue;
		Vector2 normalizedPivot;

		Sprite()
		{
		}

		// pivot is given relative to the rectangle (0..1), as in Unity.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { textureValue = texture, rectValue = rect, normalizedPivot = pivot };
		}

		public Texture2D texture => textureValue;

		public Rect rect => rectValue;

		// In pixels from the rectangle's corner, as Unity reports it.
		public Vector2 pivot => new Vector2(normalizedPivot.x * rectValue.width, normalizedPivot.y * rectValue.height);

		public Bounds bounds
		{
			get
			{
				float w = rectValue.width / PixelsPerUnit, h = rectValue.height / PixelsPerUnit;
				var center = new Vector3((0.5f - normalizedPivot.x) * w, (0.5f - normalizedPivot.y) * h, 0f);
				return new Bounds(center, new Vector3(w, h, 0f));
			}
		}
	}

	public static class Graphics
	{
		internal static RenderTexture renderTarget;

		public static void DrawTexture(Rect screenRect, Texture texture)
		{
		}

		public static void SetRenderTarget(RenderTexture rt)
		{
			renderTarget = rt;
		}
	}

	public static class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
		}

		public static void LoadPixelMatrix(float left, float right, float bottom, float top)
		{
		}
	}

	// Starts a GET at once on a background thread; a coroutine that yields it resumes when it is done.
	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

		readonly string url;
		volatile bool done;
		byte[] data = new byte[0];
		string errorText;

		public WWW(string url)
		{
			this.url = url;
			Task.Run(Download);
		}

		async Task Download()
		{
			try
			{
				var uri = new Uri(url);
				if (uri.IsFile)
				{
					data = await File.ReadAllBytesAsync(uri.LocalPath);
				}
				else
				{
					using HttpResponseMessage response = await client.GetAsync(uri);
					data = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode)
						errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				errorText = e.Message;
				data = new byte[0];
			}
			finally
			{
				done = true;
			}
		}

		internal bool isDone => done;

		public string error => done ? errorText : null;

		public byte[] bytes => done ? data : new byte[0];

		public string text
		{
			get
			{
				if (!done)
					return "";
				byte[] d = data;
				int skip = d.Length >= 3 && d[0] == 0xEF && d[1] == 0xBB && d[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(d, skip, d.Length - skip);
			}
		}

		// A new texture each time, as in Unity; a failed download gives the 8x8 placeholder.
		public Texture2D texture
		{
			get
			{
				var t = new Texture2D(2, 2);
				t.LoadImage(bytes);
				return t;
			}
		}
	}
}
