/*
 * Starts the launcher and exits at once if another process with the same name is running or
 * Config.xml is missing. Otherwise it creates the game environment and Ruby interpreter and runs
 * the game's main script. Any exception that escapes is shown in CrashReportDialog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using StarEngine.Ruby;
using StarEngine.Sdl;
using StarEngine.Xml;

namespace StarEngine.Launcher {
	public class Program {
		public static void Main() {
			try {
				// The count includes this process, so a count above one means another instance is
				// running.
				if( 1 < Process.GetProcessesByName( Process.GetCurrentProcess().ProcessName ).Length ) {
					MessageBox.Show( "多重起動は出来ません。" );
					return;
				}

				StarEngine.GameConfigs.IGameConfig gameConfig;
				try {
					gameConfig = StarEngine.Xml.GameConfig.Load( "Config.xml" );
				} catch( FileNotFoundException ) {
					MessageBox.Show( "Config.xml が見つかりません。" );
					return;
				}

				using( GameEnvironment enviro = GameEnvironment.Create( gameConfig.WindowType ) ) {
					using( RubyInterpreter interpreter = RubyInterpreter.Create( enviro ) ) {
						// This Ruby snippet opens the console, prints the current error ($!) with
						// its backtrace, and then activates the console.
						string onError = "StarEngine::show_console\nputs $!.message\nputs $!.backtrace\nStarEngine::activate_console";
						try {
							interpreter.AddLoadPath( @"./Game/Scripts" );
							// Wrapping require in begin/rescue shows Ruby-side errors in the
							// console instead of letting them reach the crash dialog.
							interpreter.Evaluate( "begin\n  require 'main'\nrescue\n  " + onError + "\nend" );
						} catch( RubyInterpreterException ) {
							interpreter.Evaluate( onError );
						}
					}
				}
			} catch( Exception e ) {
				using( CrashReportDialog dialog = new CrashReportDialog( e ) ) {
					dialog.ShowDialog();
				}
			}
		}
	}
}
