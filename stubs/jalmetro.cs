// Stand-in for the JALMETRO scanner hardware and its driver library, which cannot be had here: the
// one attached scanner, whose model and articulator jig a run or test sets.
namespace jalmetro
{
	public enum ScannerModel
	{
		Freedom,
		FreedomHD,
		Swing
	}

	public enum ProjectorStatus
	{
		Normal,
		HighBrightness,
		Idle
	}

	public static class Scanner
	{
		public static ScannerModel Model { get; set; }

		public static bool ArticulatorJigInstalled { get; set; }

		public static bool IsOpen { get; private set; }

		public static ProjectorStatus ProjectorStatus { get; set; }

		public static int AxisA { get; private set; }

		public static int AxisB { get; private set; }

		public static bool Open()
		{
			IsOpen = true;
			return true;
		}

		public static void Close()
		{
			IsOpen = false;
		}

		public static bool MoveTo(int axisA, int axisB)
		{
			if (IsOpen == false)
			{
				return false;
			}
			AxisA = axisA;
			AxisB = axisB;
			return true;
		}
	}
}
