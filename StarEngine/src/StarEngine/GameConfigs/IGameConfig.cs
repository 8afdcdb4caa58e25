/*
 * A game's settings: its virtual key bindings and its window type.
 */
namespace StarEngine.GameConfigs
{
	public interface IGameConfig
	{
		IVirtualKeyMap VirtualKeyMap { get; }

		WindowType WindowType { get; }
	}
}
