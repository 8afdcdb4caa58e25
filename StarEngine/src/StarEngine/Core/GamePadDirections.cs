/*
 * Gamepad directions as combinable bit flags; for example, Up with Left gives 5.
 */
using System;

namespace StarEngine.Core
{
	[Flags]
	public enum GamePadDirections
	{
		None = 0,
		Up = 1,
		Down = 2,
		Left = 4,
		Right = 8,
	}
}
