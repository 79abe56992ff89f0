/*
 * Runs the JALMETRO driver once inside a Windows Forms message loop and prints what it reports to
 * the console. Main chooses the scanner model from the first argument and the render mode from the
 * optional second argument. Both are set before the driver exists, because Connect copies them.
 * Connecting and all queries run in the viewer's Shown handler. A forms timer closes the viewer
 * after 3 s, which ends Application.Run. The scanner state is then printed once more, the driver
 * is disposed, and the open flag is printed.
 */
using System;
using System.Windows.Forms;

using DentalBaseDotNet;

namespace DentalScannerJALMETRO.Example
{
	// Does the scanning host's part: picks the attached scanner, loads the driver with a viewer,
	// connects it and asks it what the scanner can do.
	public static class Program
	{
		#region Host

		/// <summary>
		/// Reads the static jalmetro.Scanner and not a driver, so it shows the device state
		/// whichever driver instance last changed it.
		/// </summary>
		private static void PrintScanner()
		{
			Console.WriteLine("Projector: {0}, axes: {1}, {2}", jalmetro.Scanner.ProjectorStatus, jalmetro.Scanner.AxisA, jalmetro.Scanner.AxisB);
		}

		private static void PrintTextureCoordinates(DentalScannerJALMETRO driver, int camera)
		{
			// ActiveCamera is set before GetTextureCoordinates because the list depends on the
			// camera. The tests expect 8 coordinates for camera 0 and 4 for camera 1 in render
			// mode 1.
			driver.ActiveCamera = camera;
			Console.Write("Texture coordinates, camera {0}:", camera);
			foreach (Vec3 coordinate in driver.GetTextureCoordinates())
			{
				Console.Write(" ({0}, {1}, {2})", coordinate.X, coordinate.Y, coordinate.Z);
			}
			Console.WriteLine();
		}

		[STAThread]
		public static void Main(string[] args)
		{
			// Enum.Parse is case-sensitive here and throws ArgumentException for a name outside
			// Freedom, FreedomHD and Swing. With no argument, Freedom is used.
			jalmetro.Scanner.Model = (jalmetro.ScannerModel)Enum.Parse(typeof(jalmetro.ScannerModel), args.Length > 0 ? args[0] : "Freedom");
			if (args.Length > 1)
			{
				// int.Parse throws FormatException on text that is not a number. The value must be
				// set before Connect, which copies it into m_CamerasRenderMode.
				DentalScannerJALMETRO.ScannerSettings.DentalScanner_JALMETRO_CamerasRenderMode = int.Parse(args[1]);
			}
			// A timeout of 2 s lets the bright projector period end within the 3 s the viewer
			// stays open.
			DentalScannerJALMETRO.ScannerSettings.DentalScanner_JALMETRO_BrightProjectorModeTimeout = 2;

			Form viewer = new Form();
			DentalScannerJALMETRO driver = new DentalScannerJALMETRO();
			driver.ViewerForScannerRendering = viewer;
			// Connecting and querying wait until the viewer is shown, so they run with the
			// rendering window on screen and the message loop running.
			viewer.Shown += (sender, e) =>
			{
				Console.WriteLine("Connected: {0}", driver.Connect());
				Console.WriteLine("{0} ({1})", driver.DisplayName, driver.ScannerDevelopmentState);
				Console.WriteLine("Calibration required: {0}", driver.IsCalibrationRequired);
				PrintTextureCoordinates(driver, 0);
				PrintTextureCoordinates(driver, 1);
				Console.WriteLine("Articulation options: {0}", string.Join(", ", driver.ArticulationOptionsSupported));
				PrintScanner();
				if (driver.ScannerHasSpecialArticulatorJigInsertPosition)
				{
					Console.WriteLine("Moved to jig insert position: {0}", driver.MoveToArticulatorJigInsertPosition());
					PrintScanner();
				}
			};

			// The Windows Forms timer ticks on the UI thread through the message loop, so closing
			// the viewer after 3000 ms ends Application.Run below.
			Timer closeTimer = new Timer();
			closeTimer.Interval = 3000;
			closeTimer.Tick += (sender, e) => viewer.Close();
			closeTimer.Start();
			Application.Run(viewer);

			// By this point the 2 s bright-mode timeout has had time to fire, so the projector
			// status printed here can differ from the one printed while connected.
			PrintScanner();
			// The tests expect IsOpen to be false once a driver is disposed.
			driver.Dispose();
			Console.WriteLine("Scanner open: {0}", jalmetro.Scanner.IsOpen);
		}

		#endregion //Host
	}
}
