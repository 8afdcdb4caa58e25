using System;
using System.Drawing;
using StarEngine.Core;
using sdl = Sdl.SDL;

namespace StarEngine.Sdl
{
	/// <summary>
	/// ゲームの画面を表します。SDL のビデオモードの画面です。
	/// </summary>
	sealed class Screen : IScreen, IDisposable
	{
		private IntPtr SdlSurface;

		private Screen(IntPtr sdlSurface)
		{
			this.SdlSurface = sdlSurface;
		}

		/// <summary>
		/// Opens the video mode: a window, or the full screen for WindowType.FullScreen.
		/// </summary>
		public static Screen Create(Size size, WindowType windowType)
		{
			uint flags = sdl.SDL_SWSURFACE;
			if (windowType == WindowType.FullScreen)
				flags |= sdl.SDL_FULLSCREEN;

			IntPtr sdlSurface = sdl.SDL_SetVideoMode(size.Width, size.Height, 32, flags);
			if (sdlSurface == IntPtr.Zero)
				throw new StarEngineException(sdl.SDL_GetError());

			return new Screen(sdlSurface);
		}

		/// <summary>
		/// Presents the frame that the game has drawn.
		/// </summary>
		public void Update(IGame game)
		{
			sdl.SDL_Flip(this.SdlSurface);
		}

		/// <summary>
		/// The video surface belongs to SDL, which frees it in SDL_Quit.
		/// </summary>
		public void Dispose()
		{
			this.SdlSurface = IntPtr.Zero;
		}
	}
}
