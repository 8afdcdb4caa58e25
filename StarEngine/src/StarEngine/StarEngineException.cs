using System;

namespace StarEngine
{
	/// <summary>
	/// Raised when the engine cannot set up what a game needs, such as SDL itself.
	/// </summary>
	public class StarEngineException : Exception
	{
		public StarEngineException(string message) : base(message)
		{
		}
	}
}
