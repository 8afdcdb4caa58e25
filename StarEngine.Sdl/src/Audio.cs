/*
 * Opens SDL_mixer's audio device in Create, with stereo output at the default rate, and closes it
 * in Dispose. Create throws StarEngineException carrying SDL's error text if the device fails to
 * open.
 */
using System;
using StarEngine.Core;
using sdl = Sdl.SDL;

namespace StarEngine.Sdl
{
	/// <summary>
	/// 音を鳴らす SDL_mixer のオーディオデバイスを表します。
	/// </summary>
	sealed class Audio : IAudio, IDisposable
	{
		private Audio()
		{
		}

		public static Audio Create()
		{
			if (sdl.Mix_OpenAudio(sdl.MIX_DEFAULT_FREQUENCY, sdl.AUDIO_S16SYS, 2, 1024) < 0)
				throw new StarEngineException(sdl.SDL_GetError());

			return new Audio();
		}

		public void Dispose()
		{
			sdl.Mix_CloseAudio();
		}
	}
}
