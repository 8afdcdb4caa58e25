/*
 * Reads held keyboard keys, gamepad buttons and directions, mouse buttons and the mouse position.
 * Every press query takes the same duration, delay and interval triple, which the Ruby module
 * passes through unchanged from scripts.
 */
using System.Drawing;
using System.Windows.Forms;

namespace StarEngine.Core
{
	/// <summary>
	/// キーボード、ジョイパッド、マウスの入力状態を表します。
	/// </summary>
	public interface IInput
	{
		Keys[] GetPressedKeyboardKeys(int duration, int delay, int interval);

		int[] GetPressedGamePadButtons(int deviceNumber, int duration, int delay, int interval);

		GamePadDirections GetPressedGamePadDirections(int deviceNumber, int duration, int delay, int interval);

		int GamePadCount { get; }

		MouseButtons GetPressedMouseButtons(int duration, int delay, int interval);

		Point MouseLocation { get; }
	}
}
