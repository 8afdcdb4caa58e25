namespace StarEngine
{
	/// <summary>
	/// ゲームをウィンドウとフルスクリーンのどちらで実行するかを表します。
	/// </summary>
	public enum WindowType
	{
		Window,
		FullScreen,
	}
}
