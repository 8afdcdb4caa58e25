/*
 * Runs scripts through RubyInterpreter on the single Ruby thread, each inside a fresh environment
 * and interpreter, and reads the results back from Ruby globals. The cases cover require through
 * the load path, a game loop ended by terminate, an update error caught by the script's rescue, an
 * error thrown out of Evaluate, and an empty key list.
 */
using System;
using System.IO;
using Ruby;
using StarEngine;
using StarEngine.Ruby;
using StarEngine.Sdl;
using Xunit;

public class RubyInterpreterTests
{
	static void WithInterpreter(Action<RubyInterpreter> test)
	{
		RubyThread.Run(() =>
		{
			// The interpreter is disposed first, clearing its static environment before the
			// environment itself is disposed.
			using (GameEnvironment environment = GameEnvironment.Create(WindowType.Window))
			using (RubyInterpreter interpreter = RubyInterpreter.Create(environment))
				test(interpreter);
		});
	}

	static string Global(string name)
	{
		// to_s turns any global into a string, so nil reads as "" and false reads as "false".
		return RUBY.StringValuePtr(RUBY.rb_eval_string(name + ".to_s"));
	}

	[Fact]
	public void RequiredScriptRunsAGameUntilItTerminates()
	{
		string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "counting_game.rb"), @"
class CountingGame
  attr_reader :frames
  def initialize; @frames = 0; end
  def title; 'ゲーム'; end
  def fps; 60; end
  def update
    @frames += 1
    StarEngine::terminate if @frames == 4
  end
end
game = CountingGame.new
StarEngine::run(game)
$frames = game.frames
$running = StarEngine::running?
");
		WithInterpreter(interpreter =>
		{
			interpreter.AddLoadPath(folder);
			interpreter.Evaluate("require 'counting_game'");
			// Four updates run before terminate takes effect, and running? is false once run has
			// returned.
			Assert.Equal("4", Global("$frames"));
			Assert.Equal("false", Global("$running"));
		});
	}

	[Fact]
	public void AnErrorInUpdateReachesTheScriptsRescue()
	{
		WithInterpreter(interpreter =>
		{
			interpreter.Evaluate(@"
class BrokenGame
  def title; 'broken'; end
  def fps; 60; end
  def update; no_such_method_here; end
end
begin
  StarEngine::run(BrokenGame.new)
  $rescued = 'not raised'
rescue NameError => e
  $rescued = e.message
end");
			Assert.Contains("undefined local variable or method `no_such_method_here'", Global("$rescued"));
		});
	}

	[Fact]
	public void EvaluateThrowsWhenTheScriptRaises()
	{
		WithInterpreter(interpreter =>
		{
			// Requiring a missing file raises in Ruby, so Evaluate sees a nonzero state and throws
			// with a message that names the file.
			RubyInterpreterException e = Assert.Throws<RubyInterpreterException>(() => interpreter.Evaluate("require 'nosuch'"));
			Assert.Contains("nosuch", e.Message);
		});
	}

	[Fact]
	public void PressedKeyboardKeysIsEmptyWithNoKeyHeld()
	{
		WithInterpreter(interpreter =>
		{
			// Passes a duration of 1 and -1 for both delay and interval.
			interpreter.Evaluate("$keys = StarEngine::pressed_keyboard_keys(1, -1, -1).inspect");
			Assert.Equal("[]", Global("$keys"));
		});
	}
}
