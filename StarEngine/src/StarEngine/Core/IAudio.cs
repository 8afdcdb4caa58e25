/*
 * Marker type for an open audio device; it has no members.
 */
namespace StarEngine.Core
{
	public interface IAudio
	{
	}
}
