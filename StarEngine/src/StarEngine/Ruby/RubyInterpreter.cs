/*
 * Hosts an embedded Ruby interpreter and exposes the game environment to scripts as functions of a
 * Ruby module named StarEngine. Create starts Ruby and defines the module only once per process,
 * then stores the given environment in a static field. Every module callback reads that field, so
 * only one environment is usable at a time, and Dispose clears it. Each callback runs its body
 * through Protect, so a managed exception becomes a Ruby error instead of crossing into native
 * code. Results go back as Ruby values: nil, true, false, numbers, or arrays of symbols or
 * integers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Ruby;
using StarEngine.Core;

namespace StarEngine.Ruby
{
	/// <summary>
	/// ゲームのスクリプトを実行する Ruby インタプリタを表します。スクリプトには StarEngine モジュールの関数として
	/// ゲーム実行環境を渡します。
	/// </summary>
	public sealed class RubyInterpreter : IDisposable
	{
		/// <summary>
		/// The environment that the module functions call. Ruby starts once a process, and the
		/// module is defined then; later interpreters only hand in their environment.
		/// </summary>
		private static IGameEnvironment environment;

		/// <summary>
		/// Makes ruby_init and the module definition run at most once per process; it is never
		/// reset, not even by Dispose.
		/// </summary>
		private static bool isStarted;

		private RubyInterpreter()
		{
		}

		/// <summary>
		/// 新しい RubyInterpreter オブジェクトを生成します。
		/// </summary>
		/// <param name="environment">スクリプトに渡すゲーム実行環境</param>
		public static RubyInterpreter Create(IGameEnvironment environment)
		{
			if (!isStarted)
			{
				RUBY.ruby_init();
				RubyInterpreter.DefineStarEngineModule();
				isStarted = true;
			}
			// Replaced on every call, so a second Create redirects the module functions of earlier
			// interpreters to the new environment as well.
			RubyInterpreter.environment = environment;
			return new RubyInterpreter();
		}

		/// <summary>
		/// require がスクリプトを探すパスを追加します。
		/// </summary>
		public void AddLoadPath(string path)
		{
			// $: is Ruby's load path array, so pushing onto it makes later require calls also
			// search path.
			RUBY.rb_ary_push(RUBY.rb_eval_string("$:"), RUBY.rb_str_new2(path));
		}

		/// <summary>
		/// スクリプトを実行します。スクリプトで例外が発生した場合は RubyInterpreterException を投げます。
		/// </summary>
		public void Evaluate(string script)
		{
			int state = 0;
			// The script is encoded with RUBY.Encoding and given a trailing NUL because the native
			// call reads a C string; state stays 0 unless the script raised.
			RUBY.rb_eval_string_protect(RUBY.Encoding.GetBytes(script + '\0'), ref state);
			// A nonzero state leaves the error pending, and a RubyException built now picks it up,
			// so its Message becomes the text of the thrown exception.
			if (state != 0)
				throw new RubyInterpreterException(new RubyException().Message);
		}

		public void Dispose()
		{
			// Only the static environment is cleared; Ruby stays initialized, so a later Create
			// reuses it without calling ruby_init again.
			RubyInterpreter.environment = null;
		}

		#region StarEngine module

		private static void DefineStarEngineModule()
		{
			int module = RUBY.rb_define_module("StarEngine");
			RUBY.rb_define_module_function(module, "show_console", ShowConsole);
			RUBY.rb_define_module_function(module, "activate_console", ActivateConsole);
			RUBY.rb_define_module_function(module, "run", Run);
			RUBY.rb_define_module_function(module, "terminate", Terminate);
			RUBY.rb_define_module_function(module, "running?", IsRunning);
			RUBY.rb_define_module_function(module, "real_fps", RealFps);
			RUBY.rb_define_module_function(module, "pressed_keyboard_keys", PressedKeyboardKeys);
			// These two are singleton methods rather than module functions, so they can only be
			// called on the module itself, as StarEngine::pressed_gamepad_buttons, and not from
			// classes that include it.
			RUBY.rb_define_singleton_method(module, "pressed_gamepad_buttons", PressedGamePadButtons);
			RUBY.rb_define_singleton_method(module, "pressed_gamepad_directions", PressedGamePadDirections);
			RUBY.rb_define_module_function(module, "gamepad_count", GamePadCount);
			RUBY.rb_define_module_function(module, "pressed_mouse_buttons", PressedMouseButtons);
			RUBY.rb_define_module_function(module, "mouse_location", MouseLocation);
		}

		/// <summary>
		/// No managed exception may leave a callback. A RubyException means that a Ruby call has
		/// raised: the replacement raises that error into the script once the callback returns.
		/// Any other exception is raised into the script as a RuntimeError.
		/// </summary>
		private static int Protect(Func<int> body)
		{
			try
			{
				// Each callback builds its whole Ruby result inside body, so a failure while
				// reading the environment or converting values is caught here too.
				return body();
			}
			catch (RubyException)
			{
				return RUBY.Qnil;
			}
			catch (Exception e)
			{
				RUBY.rb_raise(RUBY.rb_eval_string("RuntimeError"), e.Message);
				return RUBY.Qnil;
			}
		}

		/// <summary>
		/// On Windows the launcher has no console: it is allocated here. Elsewhere the terminal
		/// that the program runs in is the console.
		/// </summary>
		private static int ShowConsole(int self)
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				AllocConsole();
			return RUBY.Qnil;
		}

		/// <summary>
		/// Brings the console window to the front on Windows; on other platforms it does nothing
		/// and returns nil.
		/// </summary>
		private static int ActivateConsole(int self)
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				SetForegroundWindow(GetConsoleWindow());
			return RUBY.Qnil;
		}

		[DllImport("kernel32")]
		private static extern bool AllocConsole();

		[DllImport("kernel32")]
		private static extern IntPtr GetConsoleWindow();

		[DllImport("user32")]
		private static extern bool SetForegroundWindow(IntPtr window);

		private static int Run(int self, int game)
		{
			// Blocks until the environment's loop ends. The Ruby object is wrapped in RubyGame, so
			// its title, fps and update are called from the loop, and an error in update comes
			// back through Protect to be raised in the calling script, where rescue can catch it.
			return Protect(delegate { environment.Run(new RubyGame(game)); return RUBY.Qnil; });
		}

		private static int Terminate(int self)
		{
			return Protect(delegate { environment.Terminate(); return RUBY.Qnil; });
		}

		private static int IsRunning(int self)
		{
			return Protect(delegate { return environment.IsRunning ? RUBY.Qtrue : RUBY.Qfalse; });
		}

		private static int RealFps(int self)
		{
			return Protect(delegate { return RUBY.rb_float_new(environment.RealFps); });
		}

		private static int PressedKeyboardKeys(int self, int duration, int delay, int interval)
		{
			return Protect(delegate
			{
				Keys[] keys = environment.Input.GetPressedKeyboardKeys(RUBY.NUM2INT(duration), RUBY.NUM2INT(delay), RUBY.NUM2INT(interval));
				List<string> names = new List<string>();
				// Each key becomes a symbol named after its Keys value; for example, Keys.Z gives
				// :Z.
				foreach (Keys key in keys)
					names.Add(key.ToString());
				return ToSymbolArray(names);
			});
		}

		private static int PressedGamePadButtons(int self, int deviceNumber, int duration, int delay, int interval)
		{
			return Protect(delegate
			{
				int[] buttons = environment.Input.GetPressedGamePadButtons(RUBY.NUM2INT(deviceNumber), RUBY.NUM2INT(duration), RUBY.NUM2INT(delay), RUBY.NUM2INT(interval));
				int array = RUBY.rb_ary_new();
				foreach (int button in buttons)
					RUBY.rb_ary_push(array, RUBY.INT2NUM(button));
				return array;
			});
		}

		private static int PressedGamePadDirections(int self, int deviceNumber, int duration, int delay, int interval)
		{
			return Protect(delegate
			{
				GamePadDirections directions = environment.Input.GetPressedGamePadDirections(RUBY.NUM2INT(deviceNumber), RUBY.NUM2INT(duration), RUBY.NUM2INT(delay), RUBY.NUM2INT(interval));
				List<string> names = new List<string>();
				// Only these four single flags are tested, in this fixed order, so Up with Left
				// yields [:Up, :Left], and None yields [].
				foreach (GamePadDirections direction in new GamePadDirections[] { GamePadDirections.Up, GamePadDirections.Down, GamePadDirections.Left, GamePadDirections.Right })
					if ((directions & direction) != 0)
						names.Add(direction.ToString());
				return ToSymbolArray(names);
			});
		}

		private static int GamePadCount(int self)
		{
			return Protect(delegate { return RUBY.INT2NUM(environment.Input.GamePadCount); });
		}

		private static int PressedMouseButtons(int self, int duration, int delay, int interval)
		{
			return Protect(delegate
			{
				MouseButtons buttons = environment.Input.GetPressedMouseButtons(RUBY.NUM2INT(duration), RUBY.NUM2INT(delay), RUBY.NUM2INT(interval));
				List<string> names = new List<string>();
				// Only these three buttons are reported, always in the order left, middle, right;
				// any other MouseButtons bits are dropped.
				foreach (MouseButtons button in new MouseButtons[] { MouseButtons.Left, MouseButtons.Middle, MouseButtons.Right })
					if ((buttons & button) != 0)
						names.Add(button.ToString());
				return ToSymbolArray(names);
			});
		}

		private static int MouseLocation(int self)
		{
			return Protect(delegate
			{
				// Returned as a two-element Ruby array [x, y].
				Point location = environment.Input.MouseLocation;
				int array = RUBY.rb_ary_new();
				RUBY.rb_ary_push(array, RUBY.INT2NUM(location.X));
				RUBY.rb_ary_push(array, RUBY.INT2NUM(location.Y));
				return array;
			});
		}

		/// <summary>
		/// Interns each name as a symbol and keeps the list order; an empty list gives [].
		/// </summary>
		private static int ToSymbolArray(List<string> names)
		{
			int array = RUBY.rb_ary_new();
			foreach (string name in names)
				RUBY.rb_ary_push(array, RUBY.Intern(name));
			return array;
		}

		#endregion
	}
}
