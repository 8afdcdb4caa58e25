using System;
using System.Drawing;
using StarEngine.Core;
using sdl = Sdl.SDL;

namespace StarEngine.Sdl
{
	/// <summary>
	/// テクスチャを表します。画像を SDL のサーフェスとして持ちます。
	/// </summary>
	sealed class Texture : ITexture
	{
		internal readonly IntPtr SdlSurface;

		/// <summary>
		/// Makes a blank 32-bit surface of the given size.
		/// </summary>
		public Texture(Size size)
		{
			this.SdlSurface = sdl.SDL_CreateRGBSurface(sdl.SDL_SWSURFACE, size.Width, size.Height, 32,
				0x00ff0000, 0x0000ff00, 0x000000ff, 0xff000000);
			if (this.SdlSurface == IntPtr.Zero)
				throw new StarEngineException(sdl.SDL_GetError());
		}

		/// <summary>
		/// Loads an image file in any format that SDL_image reads.
		/// </summary>
		public Texture(string path)
		{
			this.SdlSurface = sdl.IMG_Load(path);
			if (this.SdlSurface == IntPtr.Zero)
				throw new StarEngineException(sdl.SDL_GetError());
		}
	}
}
