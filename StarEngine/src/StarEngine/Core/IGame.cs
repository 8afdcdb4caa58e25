/*
 * The title, target frame rate and per-frame step that a game supplies.
 */
namespace StarEngine.Core
{
	/// <summary>
	/// IGameEnvironment.Run が毎フレーム更新するゲームを表します。
	/// </summary>
	public interface IGame
	{
		string Title { get; }

		int Fps { get; }

		void Update(IGameEnvironment environment);
	}
}
