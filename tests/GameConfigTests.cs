/*
 * Tests that GameConfig.Load parses an XML file into a window type and a virtual key map, and that
 * it rejects an unknown window type. Each test writes its XML to a temporary file with a unique
 * name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using StarEngine;
using StarEngine.GameConfigs;
using StarEngine.Xml;
using Xunit;

public class GameConfigTests
{
	static string Write(string xml)
	{
		string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
		File.WriteAllText(path, xml);
		return path;
	}

	[Fact]
	public void LoadReadsWindowTypeAndKeyMap()
	{
		// A keyboard number can be a Keys name ('Z') or digits ('38'). A joystick number can be
		// digits or a direction name. A missing deviceNumber reads as 0.
		string path = Write(@"<GameConfig>
  <WindowType>FullScreen</WindowType>
  <VirtualKeyMap>
    <VirtualKey name='Fire'>
      <Key deviceType='Keyboard' number='Z' />
      <Key deviceType='Joystick' deviceNumber='1' number='3' />
    </VirtualKey>
    <VirtualKey name='Up'>
      <Key deviceType='Keyboard' number='38' />
      <Key deviceType='Joystick' number='up' />
    </VirtualKey>
  </VirtualKeyMap>
</GameConfig>");
		IGameConfig config = GameConfig.Load(path);

		Assert.Equal(WindowType.FullScreen, config.WindowType);
		Assert.Equal(new[] { "Fire", "Up" }, config.VirtualKeyMap.Keys);
		List<Key> fire = new List<Key>(config.VirtualKeyMap["Fire"]);
		Assert.Equal(2, fire.Count);
		Assert.Equal(KeyDeviceType.Keyboard, fire[0].DeviceType);
		Assert.Equal((int)System.Windows.Forms.Keys.Z, fire[0].Number);
		Assert.Equal(0, fire[0].DeviceNumber);
		Assert.Equal(KeyDeviceType.Joystick, fire[1].DeviceType);
		Assert.Equal(1, fire[1].DeviceNumber);
		Assert.Equal(3, fire[1].Number);
		List<Key> up = new List<Key>(config.VirtualKeyMap["Up"]);
		Assert.Equal(38, up[0].Number);
		// The direction name 'up' is expected to load as -8.
		Assert.Equal(-8, up[1].Number);
		Assert.Equal(0, up[1].DeviceNumber);

		// An unknown virtual key name gives an empty sequence instead of throwing, and the lookup
		// adds no entry, so the names stay Fire and Up.
		Assert.Empty(config.VirtualKeyMap["Down"]);
		Assert.Equal(new[] { "Fire", "Up" }, config.VirtualKeyMap.Keys);
	}

	[Fact]
	public void LoadRejectsUnknownWindowType()
	{
		string path = Write("<GameConfig><WindowType>Windowed</WindowType></GameConfig>");
		// A WindowType value that is not a WindowType member name makes Load throw
		// ArgumentException.
		Assert.Throws<ArgumentException>(() => GameConfig.Load(path));
	}
}
