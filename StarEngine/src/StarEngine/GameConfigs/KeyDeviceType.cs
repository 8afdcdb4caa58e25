/*
 * The kind of device a key binding reads: keyboard or joystick.
 */
namespace StarEngine.GameConfigs
{
	public enum KeyDeviceType
	{
		Keyboard,
		Joystick,
	}
}
