namespace StarEngine.GameConfigs
{
	/// <summary>
	/// One binding of a virtual key: a key or button number on one device.
	/// </summary>
	public class Key
	{
		public Key(KeyDeviceType deviceType, int deviceNumber, int number)
		{
			this.deviceType = deviceType;
			this.deviceNumber = deviceNumber;
			this.number = number;
		}

		private readonly KeyDeviceType deviceType;
		public KeyDeviceType DeviceType { get { return deviceType; } }

		private readonly int deviceNumber;
		public int DeviceNumber { get { return deviceNumber; } }

		private readonly int number;
		public int Number { get { return number; } }
	}
}
