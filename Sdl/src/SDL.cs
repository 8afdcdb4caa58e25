/*
 * Declares P/Invoke bindings to the native SDL 1.2, SDL_image and SDL_mixer libraries, along with
 * the flag and key values the engine passes to them. Most functions are plain extern declarations
 * forwarded unchanged. Only SDL_GetError is wrapped, to turn SDL's C string into a managed string.
 * Handles and surfaces come back as raw IntPtr values that SDL allocates, and IntPtr.Zero marks a
 * failure whose reason SDL_GetError then reports.
 */
using System;
using System.Runtime.InteropServices;

namespace Sdl
{
	/// <summary>
	/// SDL 1.2, SDL_image and SDL_mixer: the constants, types and functions that the engine calls.
	/// Values as in SDL 1.2's headers.
	/// </summary>
	public static class SDL
	{
		const string SdlDll = "SDL.dll";
		const string SdlImageDll = "SDL_image.dll";
		const string SdlMixerDll = "SDL_mixer.dll";

		#region Constants

		/// <summary>
		/// Init flags are single bits, so subsystems are combined with |, as in SDL_INIT_VIDEO |
		/// SDL_INIT_AUDIO.
		/// </summary>
		public const uint SDL_INIT_TIMER = 0x00000001;
		public const uint SDL_INIT_AUDIO = 0x00000010;
		public const uint SDL_INIT_VIDEO = 0x00000020;
		public const uint SDL_INIT_JOYSTICK = 0x00000200;

		public const int SDL_DISABLE = 0;
		public const int SDL_ENABLE = 1;

		/// <summary>
		/// Screen ORs SDL_FULLSCREEN into SDL_SWSURFACE when full screen is wanted.
		/// </summary>
		public const uint SDL_SWSURFACE = 0x00000000;
		public const uint SDL_FULLSCREEN = 0x80000000;

		/// <summary>
		/// Masks for testing the byte returned by SDL_GetMouseState; left and right held together
		/// give 1 | 4 = 5.
		/// </summary>
		public const byte SDL_BUTTON_LMASK = 1 << 0;
		public const byte SDL_BUTTON_MMASK = 1 << 1;
		public const byte SDL_BUTTON_RMASK = 1 << 2;

		public const ushort AUDIO_S16SYS = 0x8010;
		public const int MIX_DEFAULT_FREQUENCY = 22050;

		#endregion

		#region Enums and structs

		/// <summary>
		/// Only the first key of some runs is listed (SDLK_0, SDLK_a, SDLK_KP0, SDLK_F1); in SDL
		/// 1.2 the rest of each run follows at consecutive values.
		/// </summary>
		public enum SDLKey
		{
			SDLK_BACKSPACE = 8,
			SDLK_TAB = 9,
			SDLK_CLEAR = 12,
			SDLK_RETURN = 13,
			SDLK_ESCAPE = 27,
			SDLK_SPACE = 32,
			SDLK_0 = 48,
			SDLK_a = 97,
			SDLK_DELETE = 127,
			SDLK_KP0 = 256,
			SDLK_KP_PERIOD = 266,
			SDLK_KP_DIVIDE = 267,
			SDLK_KP_MULTIPLY = 268,
			SDLK_KP_MINUS = 269,
			SDLK_KP_PLUS = 270,
			SDLK_UP = 273,
			SDLK_DOWN = 274,
			SDLK_RIGHT = 275,
			SDLK_LEFT = 276,
			SDLK_INSERT = 277,
			SDLK_HOME = 278,
			SDLK_END = 279,
			SDLK_PAGEUP = 280,
			SDLK_PAGEDOWN = 281,
			SDLK_F1 = 282,
			SDLK_NUMLOCK = 300,
			SDLK_CAPSLOCK = 301,
			SDLK_SCROLLOCK = 302,
			SDLK_RSHIFT = 303,
			SDLK_LSHIFT = 304,
			SDLK_RCTRL = 305,
			SDLK_LCTRL = 306,
			SDLK_RALT = 307,
			SDLK_LALT = 308,
			SDLK_LSUPER = 311,
			SDLK_RSUPER = 312,
			SDLK_HELP = 315,
		}

		public enum SDL_EventType : byte
		{
			SDL_QUIT = 12,
		}

		/// <summary>
		/// The SDL_Event union: the event type is its first byte, and 24 bytes hold the largest
		/// member on 64-bit systems.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Size = 24)]
		public struct SDL_Event
		{
			/// <summary>
			/// SDL_PollEvent writes the whole union into this struct, so the declared Size must
			/// stay at least as large as SDL's union.
			/// </summary>
			public byte type;
		}

		#endregion

		#region SDL

		[DllImport(SdlDll)]
		public static extern int SDL_Init(uint flags);

		[DllImport(SdlDll)]
		public static extern void SDL_Quit();

		[DllImport(SdlDll, EntryPoint = "SDL_GetError")]
		static extern IntPtr SDL_GetError_();

		/// <summary>
		/// SDL keeps the text in its own buffer, so it is copied rather than freed.
		/// </summary>
		public static string SDL_GetError()
		{
			return Marshal.PtrToStringAnsi(SDL_GetError_());
		}

		/// <summary>
		/// Returns the video surface, or IntPtr.Zero if the mode cannot be set.
		/// </summary>
		[DllImport(SdlDll)]
		public static extern IntPtr SDL_SetVideoMode(int width, int height, int bpp, uint flags);

		[DllImport(SdlDll)]
		public static extern int SDL_Flip(IntPtr screen);

		[DllImport(SdlDll)]
		public static extern IntPtr SDL_CreateRGBSurface(uint flags, int width, int height, int depth,
			uint rmask, uint gmask, uint bmask, uint amask);

		/// <summary>
		/// Each byte array is passed as a raw C string pointer, so the caller must end it with a
		/// zero byte.
		/// </summary>
		[DllImport(SdlDll)]
		public static extern void SDL_WM_SetCaption(byte[] title, byte[] icon);

		/// <summary>
		/// Takes SDL_ENABLE or SDL_DISABLE to show or hide the mouse cursor.
		/// </summary>
		[DllImport(SdlDll)]
		public static extern int SDL_ShowCursor(int toggle);

		/// <summary>
		/// Returns 1 when an event was taken off the queue into sdlEvent, and 0 when the queue is
		/// empty.
		/// </summary>
		[DllImport(SdlDll)]
		public static extern int SDL_PollEvent(ref SDL_Event sdlEvent);

		/// <summary>
		/// Returns SDL's array of key states, indexed by SDLKey; a non-zero byte means held.
		/// </summary>
		[DllImport(SdlDll)]
		public static extern IntPtr SDL_GetKeyState(out int numkeys);

		/// <summary>
		/// x and y receive the pointer position, and the return value is the button bitmask.
		/// </summary>
		[DllImport(SdlDll)]
		public static extern byte SDL_GetMouseState(out int x, out int y);

		[DllImport(SdlDll)]
		public static extern int SDL_JoystickEventState(int state);

		[DllImport(SdlDll)]
		public static extern int SDL_NumJoysticks();

		/// <summary>
		/// Returns IntPtr.Zero on failure; a handle that opens successfully is released with
		/// SDL_JoystickClose.
		/// </summary>
		[DllImport(SdlDll)]
		public static extern IntPtr SDL_JoystickOpen(int deviceIndex);

		[DllImport(SdlDll)]
		public static extern void SDL_JoystickClose(IntPtr joystick);

		[DllImport(SdlDll)]
		public static extern int SDL_JoystickNumButtons(IntPtr joystick);

		[DllImport(SdlDll)]
		public static extern byte SDL_JoystickGetButton(IntPtr joystick, int button);

		/// <summary>
		/// The axis value ranges from -32768 to 32767.
		/// </summary>
		[DllImport(SdlDll)]
		public static extern short SDL_JoystickGetAxis(IntPtr joystick, int axis);

		#endregion

		#region SDL_image and SDL_mixer

		/// <summary>
		/// Returns a new surface, or IntPtr.Zero with the reason left for SDL_GetError.
		/// </summary>
		[DllImport(SdlImageDll)]
		public static extern IntPtr IMG_Load(string file);

		/// <summary>
		/// Returns a negative value when the device cannot be opened.
		/// </summary>
		[DllImport(SdlMixerDll)]
		public static extern int Mix_OpenAudio(int frequency, ushort format, int channels, int chunksize);

		[DllImport(SdlMixerDll)]
		public static extern void Mix_CloseAudio();

		#endregion
	}
}
