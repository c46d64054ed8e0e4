/// <summary>
/// Rescales a texture on the GPU. The private helper draws the source stretched over a new render
/// texture of the target size and leaves it active, a public method reads those pixels back, and
/// the release step frees the render target, so every call must run draw, read, then release in
/// that order. scaled returns a new RGB24 texture without mipmaps, while scale resizes the given
/// texture in place and rebuilds its mipmaps.
/// </summary>
public class TextureScaler {
	public static UnityEngine.Texture2D scaled(UnityEngine.Texture2D src, int width, int height, UnityEngine.FilterMode mode = UnityEngine.FilterMode.Trilinear) {
		UnityEngine.Rect texRect = new UnityEngine.Rect(0, 0, width, height);
		_gpu_scale(src, width, height, mode);
		UnityEngine.Texture2D result = new UnityEngine.Texture2D(width, height, UnityEngine.TextureFormat.RGB24, false);
		result.Resize(width, height);
		result.ReadPixels(texRect, 0, 0, false);
		result.Apply(false);
		_release_target();
		return result;
	}
	public static void scale(UnityEngine.Texture2D tex, int width, int height, UnityEngine.FilterMode mode = UnityEngine.FilterMode.Trilinear) {
		UnityEngine.Rect texRect = new UnityEngine.Rect(0, 0, width, height);
		_gpu_scale(tex, width, height, mode);
		tex.Resize(width, height);
		tex.ReadPixels(texRect, 0, 0, true);
		tex.Apply(true);
		_release_target();
	}
	private static void _gpu_scale(UnityEngine.Texture2D src, int width, int height, UnityEngine.FilterMode fmode) {
		// The source texture keeps this filter mode after the call returns.
		src.filterMode = fmode;
		src.Apply(true);
		// A new render texture is created on every call; the callers release it after their read.
		UnityEngine.RenderTexture renderTexture = new UnityEngine.RenderTexture(width, height, 32);
		UnityEngine.Graphics.SetRenderTarget(renderTexture);
		// This maps the target to a unit square, so the rect (0, 0, 1, 1) drawn below covers the
		// whole render texture whatever its pixel size.
		UnityEngine.GL.LoadPixelMatrix(0, 1, 1, 0);
		UnityEngine.GL.Clear(true, true, new UnityEngine.Color(0, 0, 0, 0));
		UnityEngine.Graphics.DrawTexture(new UnityEngine.Rect(0, 0, 1, 1), src);
	}
	private static void _release_target() {
		UnityEngine.RenderTexture renderTexture = UnityEngine.RenderTexture.active;
		UnityEngine.RenderTexture.active = null;
		renderTexture.Release();
	}
}
