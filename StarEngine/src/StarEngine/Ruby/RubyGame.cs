using System;
using Ruby;
using StarEngine.Core;

namespace StarEngine.Ruby
{
	/// <summary>
	/// A game written in Ruby: an object with title, fps and update, run by IGameEnvironment.Run.
	/// </summary>
	class RubyGame : IGame
	{
		private readonly int game;

		public RubyGame(int game)
		{
			this.game = game;
		}

		public string Title
		{
			get { return RUBY.StringValuePtr(this.Call("title")); }
		}

		public int Fps
		{
			get { return RUBY.NUM2INT(this.Call("fps")); }
		}

		public void Update(IGameEnvironment environment)
		{
			this.Call("update");
		}

		/// <summary>
		/// A method that raised returns Qundef with the error in $!; the RubyException thrown then
		/// ends the game loop.
		/// </summary>
		private int Call(string methodName)
		{
			int result = RUBY.Send(this.game, methodName);
			if (result == RUBY.Qundef)
				throw new RubyException();
			return result;
		}
	}
}
