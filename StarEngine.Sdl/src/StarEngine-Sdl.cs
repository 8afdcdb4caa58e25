/*
 * Runs a game on SDL. GameEnvironment starts the SDL subsystems, creates the Screen, Input and
 * Audio objects, and drives a fixed-rate frame loop in Run. In each frame, Input.Update samples
 * keyboard, joystick and mouse state into per-control hold counts. Queued SDL events are then
 * drained, and a quit event calls Terminate. The loop waits until the next frame is due, then
 * calls game.Update and Screen.Update. The Input queries turn hold counts into pressed or not
 * pressed through IsPressed's duration, delay and interval repeat rule, and Dispose tears the
 * objects down before SDL_Quit.
 */
using System;
using System.Collections.Generic;
using System.Text;
using StarEngine.Core;
using System.Drawing;
using System.Windows.Forms;
using Sdl;
using sdl = Sdl.SDL;
using System.IO;

namespace StarEngine.Sdl
{
	#region Input

	sealed class Input : IInput, IDisposable
	{
		/// <summary>
		/// Maps each tracked WinForms key to its SDL key code. It is filled once by the static
		/// constructor, and its keys decide which keys Input tracks. Update uses the SDL value as a
		/// byte offset into SDL's key state array.
		/// </summary>
		private static Dictionary<Keys, sdl.SDLKey> KeyboardKeyMap;

		static Input()
		{
			Input.KeyboardKeyMap = new Dictionary<Keys, sdl.SDLKey>();

			// These loops rely on each run being contiguous in both enums. For example, i = 2
			// pairs Keys.C with SDLK_c, and the F-key loop pairs F1 through F15.
			for (int i = 0; i < 26; i++)
				Input.KeyboardKeyMap.Add(Keys.A + i, sdl.SDLKey.SDLK_a + i);

			for (int i = 0; i < 10; i++)
				Input.KeyboardKeyMap.Add(Keys.D0 + i, sdl.SDLKey.SDLK_0 + i);

			for (int i = 0; i < 15; i++)
				Input.KeyboardKeyMap.Add(Keys.F1 + i, sdl.SDLKey.SDLK_F1 + i);

			for (int i = 0; i < 10; i++)
				Input.KeyboardKeyMap.Add(Keys.NumPad0 + i, sdl.SDLKey.SDLK_KP0 + i);

			// Keys outside the contiguous runs are mapped one by one. Dictionary.Add throws on a
			// repeated key, so each Keys value can appear only once.
			Input.KeyboardKeyMap.Add(Keys.Add, sdl.SDLKey.SDLK_KP_PLUS);
			Input.KeyboardKeyMap.Add(Keys.Back, sdl.SDLKey.SDLK_BACKSPACE);
			Input.KeyboardKeyMap.Add(Keys.Capital, sdl.SDLKey.SDLK_CAPSLOCK);
			Input.KeyboardKeyMap.Add(Keys.Clear, sdl.SDLKey.SDLK_CLEAR);
			Input.KeyboardKeyMap.Add(Keys.Decimal, sdl.SDLKey.SDLK_KP_PERIOD);
			Input.KeyboardKeyMap.Add(Keys.Delete, sdl.SDLKey.SDLK_DELETE);
			Input.KeyboardKeyMap.Add(Keys.Divide, sdl.SDLKey.SDLK_KP_DIVIDE);
			Input.KeyboardKeyMap.Add(Keys.Down, sdl.SDLKey.SDLK_DOWN);
			Input.KeyboardKeyMap.Add(Keys.End, sdl.SDLKey.SDLK_END);
			Input.KeyboardKeyMap.Add(Keys.Return, sdl.SDLKey.SDLK_RETURN);
			Input.KeyboardKeyMap.Add(Keys.Escape, sdl.SDLKey.SDLK_ESCAPE);
			Input.KeyboardKeyMap.Add(Keys.Help, sdl.SDLKey.SDLK_HELP);
			Input.KeyboardKeyMap.Add(Keys.Home, sdl.SDLKey.SDLK_HOME);
			Input.KeyboardKeyMap.Add(Keys.Insert, sdl.SDLKey.SDLK_INSERT);
			Input.KeyboardKeyMap.Add(Keys.LControlKey, sdl.SDLKey.SDLK_LCTRL);
			Input.KeyboardKeyMap.Add(Keys.Left, sdl.SDLKey.SDLK_LEFT);
			Input.KeyboardKeyMap.Add(Keys.LMenu, sdl.SDLKey.SDLK_LALT);
			Input.KeyboardKeyMap.Add(Keys.LShiftKey, sdl.SDLKey.SDLK_LSHIFT);
			Input.KeyboardKeyMap.Add(Keys.LWin, sdl.SDLKey.SDLK_LSUPER);
			Input.KeyboardKeyMap.Add(Keys.Multiply, sdl.SDLKey.SDLK_KP_MULTIPLY);
			Input.KeyboardKeyMap.Add(Keys.NumLock, sdl.SDLKey.SDLK_NUMLOCK);
			Input.KeyboardKeyMap.Add(Keys.Next, sdl.SDLKey.SDLK_PAGEDOWN);
			Input.KeyboardKeyMap.Add(Keys.Prior, sdl.SDLKey.SDLK_PAGEUP);
			Input.KeyboardKeyMap.Add(Keys.RControlKey, sdl.SDLKey.SDLK_RCTRL);
			Input.KeyboardKeyMap.Add(Keys.Right, sdl.SDLKey.SDLK_RIGHT);
			Input.KeyboardKeyMap.Add(Keys.RMenu, sdl.SDLKey.SDLK_RALT);
			Input.KeyboardKeyMap.Add(Keys.RShiftKey, sdl.SDLKey.SDLK_RSHIFT);
			Input.KeyboardKeyMap.Add(Keys.RWin, sdl.SDLKey.SDLK_RSUPER);
			Input.KeyboardKeyMap.Add(Keys.Scroll, sdl.SDLKey.SDLK_SCROLLOCK);
			Input.KeyboardKeyMap.Add(Keys.Space, sdl.SDLKey.SDLK_SPACE);
			Input.KeyboardKeyMap.Add(Keys.Subtract, sdl.SDLKey.SDLK_KP_MINUS);
			Input.KeyboardKeyMap.Add(Keys.Tab, sdl.SDLKey.SDLK_TAB);
			Input.KeyboardKeyMap.Add(Keys.Up, sdl.SDLKey.SDLK_UP);
		}

		/// <summary>
		/// Only one live Input may exist, and a second call throws until the stored one reports
		/// IsDisposed. The new object replaces the static reference.
		/// </summary>
		public static Input Create()
		{
			if (Input.Instance != null && !Input.Instance.IsDisposed)
				throw new InvalidOperationException("Input オブジェクトは同時に二つ生成できません。");

			return Input.Instance = new Input();
		}

		private static Input Instance;

		/// <summary>
		/// Hold count per mapped key: 0 means released, and n means the key has been down for n
		/// consecutive Update calls.
		/// </summary>
		private Dictionary<Keys, int> KeyboardStatus = new Dictionary<Keys, int>();

		/// <summary>
		/// Keyed by SDL joystick index 0 to n-1, matching the positions in SdlJoysticks.
		/// </summary>
		private Dictionary<int, GamePadStatus> GamePadStatuses = new Dictionary<int, GamePadStatus>();

		private Dictionary<MouseButtons, int> MouseButtonStatus = new Dictionary<MouseButtons, int>();

		/// <summary>
		/// Handles opened in the constructor and closed in Dispose. The array length is the
		/// GamePadCount.
		/// </summary>
		private IntPtr[] SdlJoysticks;

		private Point mouseLocation = Point.Empty;

		private Input()
		{
			// Seeding every mapped key with 0 lets Update read the previous count through the
			// indexer without a missing-key exception.
			foreach (Keys key in Input.KeyboardKeyMap.Keys)
				this.KeyboardStatus[key] = 0;

			// Enables joystick events and then opens each joystick SDL reports at this moment. A
			// zero handle throws, and joysticks attached later are not seen.
			sdl.SDL_JoystickEventState(sdl.SDL_ENABLE);
			this.SdlJoysticks = new IntPtr[sdl.SDL_NumJoysticks()];
			for (int i = 0; i < this.SdlJoysticks.Length; i++)
			{
				this.SdlJoysticks[i] = sdl.SDL_JoystickOpen(i);
				if (this.SdlJoysticks[i] == IntPtr.Zero)
					throw new Exception("Joystick の取得に失敗しました。");

				int buttonCount = sdl.SDL_JoystickNumButtons(this.SdlJoysticks[i]);
				// Each device's status table is sized to that joystick's button count.
				this.GamePadStatuses.Add(i, new GamePadStatus(buttonCount));
			}

			this.MouseButtonStatus.Add(MouseButtons.Left, 0);
			this.MouseButtonStatus.Add(MouseButtons.Middle, 0);
			this.MouseButtonStatus.Add(MouseButtons.Right, 0);
		}

		#region IDisposable メンバ

		/// <summary>
		/// Setting IsDisposed first lets Create build a new Input afterwards. Each joystick handle
		/// opened by the constructor is then closed.
		/// </summary>
		public void Dispose()
		{
			this.IsDisposed = true;

			foreach (IntPtr sdlJoystick in this.SdlJoysticks)
				sdl.SDL_JoystickClose(sdlJoystick);
		}

		private bool isDisposed;

		public bool IsDisposed
		{
			get { return this.isDisposed; }
			private set { this.isDisposed = value; }
		}

		#endregion

		#region IInput メンバ

		/// <summary>
		/// Each tracked key is checked with IsPressed. The result is empty when nothing qualifies,
		/// and the order follows dictionary enumeration.
		/// </summary>
		public Keys[] GetPressedKeyboardKeys(int duration, int delay, int interval)
		{
			List<Keys> keyList = new List<Keys>();
			foreach (KeyValuePair<Keys, int> pair in this.KeyboardStatus)
				if (Input.IsPressed(pair.Value, duration, delay, interval))
					keyList.Add(pair.Key);

			return keyList.ToArray();
		}

		/// <summary>
		/// An unknown device number gives an empty array. Buttons are reported 1-based, so SDL
		/// button 0 comes back as 1.
		/// </summary>
		public int[] GetPressedGamePadButtons(int deviceNumber, int duration, int delay, int interval)
		{
			if (!this.GamePadStatuses.ContainsKey(deviceNumber))
				return new int[0];

			List<int> buttonList = new List<int>();

			GamePadStatus gamePadStatus = this.GamePadStatuses[deviceNumber];
			for (int i = 0; i < gamePadStatus.ButtonCount; i++)
				if (Input.IsPressed(gamePadStatus[i], duration, delay, interval))
					buttonList.Add(i + 1);

			return buttonList.ToArray();
		}

		/// <summary>
		/// Directions are combined as flags. Up and Down come from opposite sides of one axis with
		/// strict thresholds, so they are never both held in the same frame; Left and Right work
		/// the same way.
		/// </summary>
		public GamePadDirections GetPressedGamePadDirections(int deviceNumber, int duration, int delay, int interval)
		{
			if (!this.GamePadStatuses.ContainsKey(deviceNumber))
				return GamePadDirections.None;

			GamePadStatus gamePadStatus = this.GamePadStatuses[deviceNumber];
			GamePadDirections directions = GamePadDirections.None;
			if (Input.IsPressed(gamePadStatus[GamePadDirections.Up], duration, delay, interval))
				directions |= GamePadDirections.Up;

			if (Input.IsPressed(gamePadStatus[GamePadDirections.Down], duration, delay, interval))
				directions |= GamePadDirections.Down;

			if (Input.IsPressed(gamePadStatus[GamePadDirections.Left], duration, delay, interval))
				directions |= GamePadDirections.Left;

			if (Input.IsPressed(gamePadStatus[GamePadDirections.Right], duration, delay, interval))
				directions |= GamePadDirections.Right;

			return directions;
		}

		/// <summary>
		/// The count fixed when the constructor ran.
		/// </summary>
		public int GamePadCount
		{
			get { return this.SdlJoysticks.Length; }
		}

		public MouseButtons GetPressedMouseButtons(int duration, int delay, int interval)
		{
			MouseButtons buttons = MouseButtons.None;

			if (Input.IsPressed(this.MouseButtonStatus[MouseButtons.Left], duration, delay, interval))
				buttons |= MouseButtons.Left;

			if (Input.IsPressed(this.MouseButtonStatus[MouseButtons.Middle], duration, delay, interval))
				buttons |= MouseButtons.Middle;

			if (Input.IsPressed(this.MouseButtonStatus[MouseButtons.Right], duration, delay, interval))
				buttons |= MouseButtons.Right;

			return buttons;
		}

		/// <summary>
		/// Position sampled at the last Update, and Point.Empty before the first one.
		/// </summary>
		public Point MouseLocation
		{
			get { return this.mouseLocation; }
			private set { this.mouseLocation = value; }
		}

		#endregion

		/// <summary>
		/// Called once a frame: the hold count of each mapped key, joystick button and direction
		/// and mouse button goes up by one while it is held and back to 0 when it is released.
		/// </summary>
		internal void Update(Screen screen)
		{
			int numkeys;
			// SDL returns a pointer to a byte per SDL key code, and a byte is nonzero while that
			// key is down.
			IntPtr keyState = sdl.SDL_GetKeyState(out numkeys);
			foreach (KeyValuePair<Keys, sdl.SDLKey> pair in Input.KeyboardKeyMap)
				this.KeyboardStatus[pair.Key] = Input.NextStatus(this.KeyboardStatus[pair.Key],
					System.Runtime.InteropServices.Marshal.ReadByte(keyState, (int)pair.Value) != 0);

			// Joystick indices here match the keys of GamePadStatuses, since both were filled by
			// the same loop in the constructor.
			for (int i = 0; i < this.SdlJoysticks.Length; i++)
			{
				GamePadStatus gamePadStatus = this.GamePadStatuses[i];
				for (int button = 0; button < gamePadStatus.ButtonCount; button++)
					gamePadStatus[button] = Input.NextStatus(gamePadStatus[button],
						sdl.SDL_JoystickGetButton(this.SdlJoysticks[i], button) != 0);

				// A direction counts as held past half of the axis range.
				int x = sdl.SDL_JoystickGetAxis(this.SdlJoysticks[i], 0);
				int y = sdl.SDL_JoystickGetAxis(this.SdlJoysticks[i], 1);
				// Axis 1 is vertical and axis 0 horizontal. For example, y = -20000 makes Up held,
				// while y = -10000 leaves both Up and Down released, so its counts reset to 0.
				gamePadStatus[GamePadDirections.Up] = Input.NextStatus(gamePadStatus[GamePadDirections.Up], y < -16384);
				gamePadStatus[GamePadDirections.Down] = Input.NextStatus(gamePadStatus[GamePadDirections.Down], 16384 < y);
				gamePadStatus[GamePadDirections.Left] = Input.NextStatus(gamePadStatus[GamePadDirections.Left], x < -16384);
				gamePadStatus[GamePadDirections.Right] = Input.NextStatus(gamePadStatus[GamePadDirections.Right], 16384 < x);
			}

			int mouseX, mouseY;
			// The return value is a button bitmask, and the position is written to the out
			// parameters. Each SDL mask picks out one of the three tracked buttons.
			byte mouseButtons = sdl.SDL_GetMouseState(out mouseX, out mouseY);
			this.MouseButtonStatus[MouseButtons.Left] = Input.NextStatus(this.MouseButtonStatus[MouseButtons.Left], (mouseButtons & sdl.SDL_BUTTON_LMASK) != 0);
			this.MouseButtonStatus[MouseButtons.Middle] = Input.NextStatus(this.MouseButtonStatus[MouseButtons.Middle], (mouseButtons & sdl.SDL_BUTTON_MMASK) != 0);
			this.MouseButtonStatus[MouseButtons.Right] = Input.NextStatus(this.MouseButtonStatus[MouseButtons.Right], (mouseButtons & sdl.SDL_BUTTON_RMASK) != 0);
			this.MouseLocation = new Point(mouseX, mouseY);
		}

		/// <summary>
		/// Example: a count of 3 becomes 4 while the control stays down, and drops to 0 on the
		/// first frame it is up.
		/// </summary>
		static int NextStatus(int status, bool held)
		{
			return held ? status + 1 : 0;
		}

		/// <summary>
		/// Turns a hold count into a pressed result. A duration of 0 never fires, and a negative
		/// duration fires on every held frame. Otherwise the first duration frames fire, and a
		/// negative delay stops there. The next delay frames are silent, and a negative interval
		/// stops there. After that it fires every interval+1 frames. Example with duration 1, delay
		/// 20, interval 4: it fires at counts 1, 22, 27, 32 and so on. With delay 0 and interval 0
		/// it fires on every held frame.
		/// </summary>
		internal static bool IsPressed(int status, int duration, int delay, int interval)
		{
			if (status <= 0 || duration == 0)
				return false;

			if (duration < 0)
				return true;

			if (status <= duration)
				return true;

			if (delay < 0)
				return false;

			if (status <= duration + delay)
				return false;

			if (interval < 0)
				return false;

			return (status - (duration + delay + 1)) % (interval + 1) == 0;
		}

		/// <summary>
		/// Hold counts for one joystick: buttons 0 to ButtonCount-1 plus the four directions. The
		/// indexers go through Dictionary, so a button outside that range throws
		/// KeyNotFoundException.
		/// </summary>
		class GamePadStatus
		{
			public GamePadStatus(int buttonCount)
			{
				this.ButtonCount = buttonCount;

				for (int i = 0; i < this.ButtonCount; i++)
					this.ButtonStatus.Add(i, 0);

				this.DirectionStatus.Add(GamePadDirections.Up, 0);
				this.DirectionStatus.Add(GamePadDirections.Down, 0);
				this.DirectionStatus.Add(GamePadDirections.Left, 0);
				this.DirectionStatus.Add(GamePadDirections.Right, 0);
			}

			private int buttonCount;

			public int ButtonCount
			{
				get { return this.buttonCount; }
				private set { this.buttonCount = value; }
			}

			private Dictionary<GamePadDirections, int> DirectionStatus = new Dictionary<GamePadDirections, int>();

			private Dictionary<int, int> ButtonStatus = new Dictionary<int, int>();

			public int this[GamePadDirections direction]
			{
				get { return this.DirectionStatus[direction]; }
				set { this.DirectionStatus[direction] = value; }
			}

			public int this[int button]
			{
				get { return this.ButtonStatus[button]; }
				set { this.ButtonStatus[button] = value; }
			}
		}
	}
	#endregion

	#region TextureFactory

	/// <summary>
	/// Shared factory whose Create and Load build a Texture from either a size or a file path.
	/// </summary>
	sealed class TextureFactory : ITextureFactory
	{
		private TextureFactory()
		{
		}

		internal static TextureFactory Instance
		{
			get { return instance; }
		}

		static TextureFactory instance = new TextureFactory();

		#region ITextureFactory メンバ

		public ITexture Create(Size size)
		{
			return new Texture(size);
		}

		public ITexture Load(string path)
		{
			return new Texture(path);
		}

		#endregion

	}
	#endregion

	/// <summary>
	/// ゲーム実行環境を表します、
	/// </summary>
	public sealed class GameEnvironment : IGameEnvironment, IDisposable
	{
		#region GameEnvironment を生成して初期化する

		/// <summary>
		/// SDL_Init must succeed before the Screen, Input and Audio objects are created, because
		/// they call into SDL; the Input constructor, for example, opens joysticks. A negative
		/// result throws with SDL's error text. The screen starts at 320x240.
		/// </summary>
		private GameEnvironment(WindowType windowType)
		{
			this.WindowType = windowType;

			uint flags = sdl.SDL_INIT_TIMER | sdl.SDL_INIT_VIDEO | sdl.SDL_INIT_AUDIO | sdl.SDL_INIT_JOYSTICK;
			if (sdl.SDL_Init(flags) < 0)
				throw new StarEngineException(sdl.SDL_GetError());

			this.SdlScreen = StarEngine.Sdl.Screen.Create(new Size(320, 240), this.WindowType);
			this.SdlInput = StarEngine.Sdl.Input.Create();
			this.SdlAudio = StarEngine.Sdl.Audio.Create();

			this.SdlEvent = new sdl.SDL_Event();

			// Hides the mouse cursor for the whole run.
			sdl.SDL_ShowCursor(sdl.SDL_DISABLE);
		}

		/// <summary>
		/// 新しい GameEnvironment オブジェクトを生成します。
		/// </summary>
		/// <param name="windowType">ウィンドウかフルスクリーンのどちらで実行するか</param>
		/// <returns>新しい GameEnvironment オブジェクト</returns>
		public static GameEnvironment Create(WindowType windowType)
		{
			// Same single-live-instance rule as Input.Create. A disposed environment may be
			// replaced.
			if (GameEnvironment.Instance != null && !GameEnvironment.Instance.IsDisposed)
				throw new InvalidOperationException("GameEnvionment オブジェクトは同時に二つ生成できません。");

			return Instance = new GameEnvironment(windowType);
		}

		static GameEnvironment Instance;

		#endregion

		#region GameEnviroment を廃棄する

		public void Dispose()
		{
			this.Dispose(true);

			GC.SuppressFinalize(this);
		}

		~GameEnvironment()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// The IsDisposed guard makes repeated calls do nothing. Audio, Input and Screen are
		/// disposed only on the explicit Dispose path and not from the finalizer. SDL_Quit runs on
		/// both paths, after the subsystems are disposed, so joystick handles are closed while SDL
		/// is still up.
		/// </summary>
		void Dispose(bool disposing)
		{
			if (!this.IsDisposed)
			{
				this.IsDisposed = true;

				if (disposing)
				{
					this.SdlAudio.Dispose();
					this.SdlInput.Dispose();
					this.SdlScreen.Dispose();
				}

				sdl.SDL_Quit();
			}
		}

		bool isDisposed;

		/// <summary>
		/// GameEnvironment オブジェクトが解放されている場合は true、されていない場合は false。
		/// </summary>
		public bool IsDisposed
		{
			get { return this.isDisposed; }
			private set { this.isDisposed = value; }
		}

		#endregion

		#region 各種プロパティ


		WindowType windowType;

		/// <summary>
		/// 画面の表示状態。
		/// </summary>
		public WindowType WindowType
		{
			get { return this.windowType; }
			private set { this.windowType = value; }
		}

		Input SdlInput;

		/// <summary>
		/// キーボードやジョイパッドからの入力情報を取得するオブジェクトを取得します。
		/// </summary>
		public IInput Input
		{
			get { return this.SdlInput; }
		}

		Screen SdlScreen;

		/// <summary>
		/// 画面に表示するオブジェクトを取得します。
		/// </summary>
		public IScreen Screen
		{
			get { return this.SdlScreen; }
		}

		Audio SdlAudio;

		/// <summary>
		/// 音を取得するオブジェクトを取得します。
		/// </summary>
		public IAudio Audio
		{
			get { return this.SdlAudio; }
		}

		/// <summary>
		/// テクスチャを作成するオブジェクトを取得します。
		/// </summary>
		public ITextureFactory TextureFactory
		{
			// Every environment returns the same static factory.
			get { return StarEngine.Sdl.TextureFactory.Instance; }
		}

		#endregion

		#region Run と Terminate

		/// <summary>
		/// Reused event buffer that SDL_PollEvent fills on each call.
		/// </summary>
		sdl.SDL_Event SdlEvent;

		bool isRunning;

		/// <summary>
		/// 実行中なら true、実行中でない場合は false。
		/// </summary>
		public bool IsRunning
		{
			get { return this.isRunning; }
			private set { this.isRunning = value; }
		}

		/// <summary>
		/// Set by Terminate and checked only at the end of a frame, so the frame in progress still
		/// finishes.
		/// </summary>
		bool IsTerminated;

		/// <summary>
		/// ゲームを終了します。
		/// </summary>
		public void Terminate()
		{
			// Outside Run the call is ignored. Run also clears the flag when it starts.
			if (this.IsRunning)
				this.IsTerminated = true;
		}

		double realFps;

		/// <summary>
		/// 実際のフレームレート。
		/// </summary>
		public double RealFps
		{
			get { return this.realFps; }
			private set { this.realFps = value; }
		}

		/// <summary>
		/// 指定した IGame オブジェクトをゲームとして実行します。
		/// </summary>
		/// <param name="game">ゲームを実行する IGame オブジェクトを指定します。</param>
		public void Run(IGame game)
		{
			// The caption is applied before the running check, so a nested Run call still changes
			// the title and then returns at once.
			this.Title = game.Title;

			if (this.IsRunning)
				return;

			this.IsRunning = true;
			this.IsTerminated = false;

			// stime marks the last frame start and rstime the start of the one-second measuring
			// window. fdif is the carried remainder, and frames counts frames within the window.
			// Fps is read once, so changes made during the run are not picked up.
			int stime = Environment.TickCount;
			int rstime = stime;
			int fdif = 0;
			int fps = game.Fps;
			int frames = 0;

			do
			{
				frames++;

				this.SdlInput.Update(this.SdlScreen);

				// Every queued SDL event is taken each frame, so a quit is not held up behind others.
				while (sdl.SDL_PollEvent(ref this.SdlEvent) != 0)
					if (this.SdlEvent.type == ((byte)sdl.SDL_EventType.SDL_QUIT))
						this.Terminate();
				
				while (true)
				{
					int ltime = Environment.TickCount;
					// Elapsed milliseconds are scaled by Fps / 10, and a frame is due once the sum
					// reaches 100. Example at 60: 17 ms × 6 = 102, so the frame runs and 2
					// carries over.
					int ftime = (ltime - stime) * fps / 10 + fdif;

					if (ftime < 100)
					{
						// Sleeping 1 ms between checks avoids a busy spin while waiting for the
						// frame to become due.
						System.Threading.Thread.Sleep(1);
						continue;
					}

					stime = ltime;
					// Only the remainder under 100 carries over, so a late frame does not cause
					// catch-up frames. Example at 60 fps after 40 ms: 40 × 6 = 240, and only 40
					// carries.
					fdif = ftime % 100;

					if (ltime - rstime >= 1000)
					{
						// Example: 59 frames in 1003 ms gives 59 / 1003 × 1000, about 58.8.
						this.RealFps = (double)frames / (ltime - rstime) * 1000;
						frames = 0;
						rstime = ltime;
					}
					break;
				}

				// Input was sampled earlier in this frame, so the game sees fresh state. Drawing
				// through Screen.Update follows the game's update.
				game.Update(this);

				this.SdlScreen.Update(game);
			}
			while (!this.IsTerminated);

			this.IsRunning = false;
		}


		#endregion
		
		#region Title
		/// <summary>
		/// Write-only, so the title cannot be read back from here.
		/// </summary>
		public string Title
		{
			set
			{
				// SDL takes the caption as a NUL-terminated UTF-8 string. The icon title is left null.
				sdl.SDL_WM_SetCaption(Encoding.UTF8.GetBytes(value + "\0"), null);
			}
		}
		#endregion
	}
}
