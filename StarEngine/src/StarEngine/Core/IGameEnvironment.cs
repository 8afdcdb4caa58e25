/*
 * Bundles input, screen, audio and texture creation with the game loop. Run drives a game until
 * Terminate is called, and IsRunning tells whether the loop is active.
 */
namespace StarEngine.Core
{
	/// <summary>
	/// ゲーム実行環境を表します。
	/// </summary>
	public interface IGameEnvironment
	{
		IInput Input { get; }

		IScreen Screen { get; }

		IAudio Audio { get; }

		ITextureFactory TextureFactory { get; }

		WindowType WindowType { get; }

		bool IsRunning { get; }

		double RealFps { get; }

		void Run(IGame game);

		void Terminate();
	}
}
