/*
 * Connects the JALMETRO driver to the one process-wide jalmetro.Scanner and keeps thin wrappers
 * for device calls. Connect opens the scanner and caches its model and articulator-jig flag. It
 * builds the type name from the model and copies the cameras render mode from the settings. Only
 * then does it start projector handling. Because the scanner is static, every driver instance
 * opens, moves and closes the same device. Calibration state lives in a text file in the
 * application directory, holding a time stamp or nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;

using DentalScanner;

namespace DentalScannerJALMETRO
{
	public partial class DentalScannerJALMETRO
	{
		#region Fields

		/// <summary>
		/// Connect replaces this with "JALMETRO " plus the model, e.g. "JALMETRO FreedomHD", which
		/// the Identity test expects as DisplayName.
		/// </summary>
		private string m_strScannerType = "JALMETRO";

		private int m_CamerasRenderMode;

		private unsafe void* m_pScanDataBackup = null;

		private bool m_calledFromGetNearestScannableView;

		/// <summary>
		/// Lists only None and Image, and the ReadOnlyCollection keeps callers from adding modes.
		/// </summary>
		private readonly ReadOnlyCollection<TextureMode> m_supportedTextureModes = new ReadOnlyCollection<TextureMode>(new[] { TextureMode.None, TextureMode.Image });

		private bool m_UseTextureScan;

		/// <summary>
		/// The CalibrationDue test writes and reads this same path.
		/// </summary>
		private readonly string m_CalibrationInfoFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JALMETRO_CalibrationInfo.txt");

		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread, not on the UI thread.
		/// </summary>
		private System.Timers.Timer m_pProjectorTimer;

		private jalmetro.ScannerModel m_ScannerModel;

		private bool m_ArticulatorJigInstalled;

		#endregion //Fields

		#region Connection

		public override bool Connect()
		{
			if (jalmetro.Scanner.Open() == false)
			{
				// Returns before any field is set, so a failed open leaves the cached model and
				// type name unchanged.
				return false;
			}

			// Cached at connect, so later changes to jalmetro.Scanner.Model do not reach this
			// driver.
			m_ScannerModel = jalmetro.Scanner.Model;
			m_ArticulatorJigInstalled = jalmetro.Scanner.ArticulatorJigInstalled;
			m_strScannerType = "JALMETRO " + m_ScannerModel;
			// Read once here, so a render mode change takes effect only at the next Connect.
			m_CamerasRenderMode = ScannerSettings.DentalScanner_JALMETRO_CamerasRenderMode;

			// The tests expect HighBrightness right after Connect and a switch away from it once
			// the timeout passes.
			CreateProjectorTimer();
			SetBrightProjectorMode();
			ResetProjectorTimer();
			return true;
		}

		public override bool IsCalibrationRequired
		{
			get
			{
				return NeedCalibrationAfterOneWeek();
			}
		}

		private void ResetCalibrationFileInfo(bool calibrated)
		{
			// An empty file counts as due.
			File.WriteAllText(m_CalibrationInfoFileName, calibrated ? DateTime.Now.ToString(CultureInfo.InvariantCulture) : "");
		}

		#endregion //Connection

		#region Device access

		private void SetProjectorStatus(jalmetro.ProjectorStatus status)
		{
			jalmetro.Scanner.ProjectorStatus = status;
		}

		private bool MoveTo(int axisA, int axisB)
		{
			return jalmetro.Scanner.MoveTo(axisA, axisB);
		}

		private void DestroyUnmanagedJALMETROObjects()
		{
			// Closes the shared scanner, so it is closed for every driver instance, not only this
			// one.
			jalmetro.Scanner.Close();
		}

		#endregion //Device access
	}
}
