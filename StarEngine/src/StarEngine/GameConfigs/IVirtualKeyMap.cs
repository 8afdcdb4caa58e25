using System.Collections.Generic;

namespace StarEngine.GameConfigs
{
	/// <summary>
	/// Maps each virtual key name to the keys bound to it.
	/// </summary>
	public interface IVirtualKeyMap
	{
		IEnumerable<Key> this[string name] { get; }

		IEnumerable<string> Keys { get; }
	}
}
