using System;

namespace ICScanner
{
	/// <summary>
	/// Only the sensor bits are defined; Sensor_Flags masks the low four bits and Sensor_Unknown is
	/// zero.
	/// </summary>
	[Flags]
	public enum DeviceType : uint
	{
		Sensor_Flags = 0x0F,
		Sensor_Unknown = 0x00,
		Sensor_Mono = 0x01,
		Sensor_Bayer = 0x02,
		Sensor_Color = 0x04,
	}

				public enum ImageType : int
	{
			Undefined = 0,
			RGB32 = 1,
		YUV32 = 2,
	}
	public enum DeviceClass : uint
	{
		FWCAM = 0x00,
		BT878 = 0x01,
		VID21394 = 0x02,
		DFG_USB2 = 0x03,    // Imaging Source USB1.1 / USB2 IEEE1394 to USB
		UVC = 0x4,          // UVC
		UVC_MPIA_CMOS = 0x05, // UVC
		UVC_CCD = 0x06,
		GIGECAM = 0x07,
		USBCONVERTER_CONEXANT = 0x08,
	}


	/// <summary>
	/// Values from 5 onward differ from DeviceClass, so the two enums cannot be cast into each
	/// other.
	/// </summary>
	public enum DriverClass : uint
	{
		FWCAM = 0x00,
		BT878 = 0x01,
		VID21394 = 0x02,
		DFG_USB2 = 0x03,    // Imaging Source USB1.1 / USB2 IEEE1394 to USB
		UVC = 0x4,          // UVC Driver
		GIGECAM = 0x05,
		USBCONVERTER_CONEXANT = 0x06,
	}
}
