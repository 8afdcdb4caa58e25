/*
 * Marker type for the game's screen; it has no members.
 */
namespace StarEngine.Core
{
	public interface IScreen
	{
	}
}
