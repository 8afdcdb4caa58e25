/*
 * Marker type for a created or loaded image; it has no members.
 */
namespace StarEngine.Core
{
	public interface ITexture
	{
	}
}
