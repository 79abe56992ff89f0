/*
 * Drives DentalScannerJALMETRO against the static jalmetro.Scanner with xUnit. Each test sets the
 * shared settings and scanner fields, then gets a connected driver from Connected. It asserts on
 * the driver and on the scanner's axes and projector status, and then puts back the settings it
 * changed. Projector timeouts are checked by polling through WaitFor, so those tests take seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Threading;

using Xunit;

using DentalConfig;
using DentalScanner;
using jalmetro;
using solverenScanManager;
using solverenScanManager.Model;

namespace DentalScannerJALMETRO.Tests
{
	// One class, so the tests run in sequence: the scanner and the settings are one per process.
	public class DentalScannerJALMETROTests
	{
		#region Helpers

		/// <summary>
		/// Returns DentalScannerJALMETRO.ScannerSettings, so a change made here reaches every
		/// driver that connects afterwards.
		/// </summary>
		private static DentalScannerSettingsProviderJALMETRO Settings
		{
			get
			{
				return DentalScannerJALMETRO.ScannerSettings;
			}
		}

		/// <summary>
		/// The model and jig flag go on the static scanner before Connect, which copies them. A raw
		/// model is added before Connect so the driver already holds a scan when it connects. A
		/// failed Connect fails the test at once.
		/// </summary>
		private static DentalScannerJALMETRO Connected(ScannerModel model, bool jigInstalled = false, bool rawModel = false)
		{
			Scanner.Model = model;
			Scanner.ArticulatorJigInstalled = jigInstalled;
			DentalScannerJALMETRO driver = new DentalScannerJALMETRO();
			if (rawModel)
			{
				driver.CurrentRawModels.Add(new RawModel());
			}
			Assert.True(driver.Connect());
			return driver;
		}

		/// <summary>
		/// Polls every 50 ms until the condition holds or the time runs out, about 100 polls for
		/// 5000 ms. The final check is returned, so a change at the last moment still counts.
		/// Asserting False on it checks that something did not happen within the time.
		/// </summary>
		private static bool WaitFor(Func<bool> condition, int milliseconds)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (condition() == false && watch.ElapsedMilliseconds < milliseconds)
			{
				Thread.Sleep(50);
			}
			return condition();
		}

		#endregion //Helpers

		[Fact]
		public void Identity()
		{
			Settings.DentalScanner_JALMETRO_SupportImpressionScan = false;
			Settings.DentalScanner_JALMETRO_SupportTextureScan = true;
			using (DentalScannerJALMETRO driver = Connected(ScannerModel.FreedomHD))
			{
				Assert.Equal("JALMETRO FreedomHD", driver.DisplayName);
				Assert.False(driver.IsImpressionScanSupported);
				Assert.True(driver.IsTextureScanningSupported);
			}
			// Puts impression scanning back to its default of true; texture scanning was set to
			// its default already.
			Settings.DentalScanner_JALMETRO_SupportImpressionScan = true;
		}

		[Fact]
		public void TextureCoordinates()
		{
			Settings.DentalScanner_JALMETRO_CamerasRenderMode = 1;
			using (DentalScannerJALMETRO driver = Connected(ScannerModel.Freedom))
			{
				driver.ActiveCamera = 0;
				var coordinates = driver.GetTextureCoordinates();
				// In render mode 1 (separate images), camera 0 gives 8 coordinates, the first (1,
				// 1, 0) and the fifth (0.5, 1, 0), while camera 1 gives 4.
				Assert.Equal(8, coordinates.Count);
				Assert.Equal(new DentalBaseDotNet.Vec3(1.0f, 1.0f, 0), coordinates[0]);
				Assert.Equal(new DentalBaseDotNet.Vec3(0.5f, 1.0f, 0), coordinates[4]);
				driver.ActiveCamera = 1;
				Assert.Equal(4, driver.GetTextureCoordinates().Count);
			}
			// Mode 2 is neither of the two modes the settings document, and the test expects an
			// empty list.
			Settings.DentalScanner_JALMETRO_CamerasRenderMode = 2;
			using (DentalScannerJALMETRO driver = Connected(ScannerModel.Freedom))
			{
				Assert.Empty(driver.GetTextureCoordinates());
			}
			Settings.DentalScanner_JALMETRO_CamerasRenderMode = 0;
		}

		[Fact]
		public void Articulation()
		{
			Settings.DentalScanner_JALMETRO_ArticulatorScanning = true;
			Settings.DentalScanner_JALMETRO_ArticulatorUseTransferPlate = true;
			using (DentalScannerJALMETRO driver = Connected(ScannerModel.Swing))
			{
				Assert.Equal(new ArticulationOptionCollection { ArticulationOption.Preparation_ArticulationScanAllowed, ArticulationOption.Articulation_LowerJawScannedOnTransferPlate,
					ArticulationOption.Articulation_ScansWithoutArticulationAllowed, ArticulationOption.Articulation_ManualArticulationAllowed }, driver.ArticulationOptionsSupported);
				// The same driver is asked again after the host-wide switch is turned off, so the
				// test expects the options to be computed on each call.
				ConfigBase.ApplicationSettings.ScanManagerAllowArticulatorScanning = false;
				Assert.DoesNotContain(ArticulationOption.Preparation_ArticulationScanAllowed, driver.ArticulationOptionsSupported);
				ConfigBase.ApplicationSettings.ScanManagerAllowArticulatorScanning = true;

				Assert.True(driver.ScannerHasSpecialArticulatorJigInsertPosition);
				Assert.True(driver.MoveToArticulatorJigInsertPosition());
				// 120 and 30 are the default Swing and axis insert positions in the settings.
				Assert.Equal(120, Scanner.AxisA);
				Assert.Equal(30, Scanner.AxisB);
			}
			Settings.DentalScanner_JALMETRO_ArticulatorUseTransferPlate = false;
			// With the transfer plate off, a Freedom is expected to have no special jig insert
			// position.
			using (DentalScannerJALMETRO driver = Connected(ScannerModel.Freedom))
			{
				Assert.False(driver.ScannerHasSpecialArticulatorJigInsertPosition);
			}
		}

		[Fact]
		public void CalibrationDue()
		{
			// The same path the driver uses for its calibration file.
			string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JALMETRO_CalibrationInfo.txt");
			Settings.DentalScanner_JALMETRO_CalibrationTimeOutDays = 7;
			using (DentalScannerJALMETRO driver = new DentalScannerJALMETRO())
			{
				Func<TimeSpan, bool> dueAfter = age =>
				{
					// Writes now minus the given age as an invariant-culture time stamp, the
					// format the driver itself writes.
					File.WriteAllText(file, (DateTime.Now - age).ToString(CultureInfo.InvariantCulture));
					return driver.IsCalibrationRequired;
				};
				Assert.False(dueAfter(TimeSpan.FromDays(3)));
				// With a 7-day timeout, the due point lies between 7 days 23 hours and 8 days.
				Assert.False(dueAfter(TimeSpan.FromDays(7) + TimeSpan.FromHours(23)));
				Assert.True(dueAfter(TimeSpan.FromDays(8)));

				// For a missing file, calibration is due and the driver leaves an empty file
				// behind.
				File.Delete(file);
				Assert.True(driver.IsCalibrationRequired);
				Assert.Equal("", File.ReadAllText(file));

				// Text that is not a date counts as due, and the message printed must name the
				// file. Console output is put back in finally so a failed assert does not leave it
				// redirected.
				File.WriteAllText(file, "not a date");
				TextWriter console = Console.Out;
				StringWriter output = new StringWriter();
				Console.SetOut(output);
				try
				{
					Assert.True(driver.IsCalibrationRequired);
				}
				finally
				{
					Console.SetOut(console);
				}
				Assert.Contains(file, output.ToString());
			}
		}

		[Fact]
		public void ProjectorIdleHandling()
		{
			// A 1 s timeout against 5 s of polling leaves room for a slow timer thread.
			Settings.DentalScanner_JALMETRO_BrightProjectorModeTimeout = 1;
			Settings.DentalScanner_JALMETRO_SwitchProjectorOffAfterTimeout = false;
			foreach (ScannerModel model in new[] { ScannerModel.Freedom, ScannerModel.FreedomHD, ScannerModel.Swing })
			{
				using (Connected(model))
				{
					Assert.Equal(ProjectorStatus.HighBrightness, Scanner.ProjectorStatus);
					// Indexes by the enum value: Freedom 0, FreedomHD 1 and Swing 2 give 60, 75
					// and 90.
					Assert.Equal(new[] { 60, 75, 90 }[(int)model], Scanner.AxisA);
					Assert.Equal(0, Scanner.AxisB);
					Assert.True(WaitFor(() => Scanner.ProjectorStatus == ProjectorStatus.Normal, 5000));
				}
			}

			// Opening the scanner directly and moving it to (1, 2) marks the axes. The test then
			// expects that a Swing connect with the jig installed, or with a scan already held,
			// leaves them there.
			Scanner.Open();
			Scanner.MoveTo(1, 2);
			using (Connected(ScannerModel.Swing, jigInstalled: true))
			using (Connected(ScannerModel.Swing, rawModel: true))
			{
				Assert.Equal(1, Scanner.AxisA);
				Assert.Equal(2, Scanner.AxisB);
			}

			// With switch-off on, the timeout is expected to end in Idle instead of Normal.
			Settings.DentalScanner_JALMETRO_SwitchProjectorOffAfterTimeout = true;
			using (Connected(ScannerModel.Freedom))
			{
				Assert.True(WaitFor(() => Scanner.ProjectorStatus == ProjectorStatus.Idle, 5000));
			}
			Settings.DentalScanner_JALMETRO_SwitchProjectorOffAfterTimeout = false;

			using (DentalScannerJALMETRO driver = Connected(ScannerModel.Freedom))
			{
				// While Acquiring, the projector is expected to stay HighBrightness for 2 s, twice
				// the timeout.
				driver.State = ScannerState.Acquiring;
				Assert.False(WaitFor(() => Scanner.ProjectorStatus != ProjectorStatus.HighBrightness, 2000));
			}
		}

		[Fact]
		public void ScanStateAndRelease()
		{
			Settings.DentalScanner_JALMETRO_BrightProjectorModeTimeout = 1;
			using (DentalScannerJALMETRO driver = Connected(ScannerModel.Freedom))
			{
				Assert.False(driver.HasScanOrScanBackup);
				driver.CurrentRawModels.Add(new RawModel());
				Assert.True(driver.HasScanOrScanBackup);

				// AbortScan sets State to Stopping and the base class's stop flag.
				Assert.False(driver.IsScanAborted);
				driver.AbortScan();
				Assert.True(driver.IsScanAborted);
			}

			// AbortScan leaves the driver Stopping, which holds the projector too: release a fresh one.
			Connected(ScannerModel.Freedom).Dispose();
			// Disposing the fresh driver is expected to close the shared scanner.
			Assert.False(Scanner.IsOpen);
			// After the release, the projector is expected to stay HighBrightness for 2 s, past
			// the 1 s timeout.
			Assert.False(WaitFor(() => Scanner.ProjectorStatus != ProjectorStatus.HighBrightness, 2000));
		}
	}
}
