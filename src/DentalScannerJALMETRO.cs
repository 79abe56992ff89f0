/*
 * Adapts the shared desktop dental scanner base to one scanner family. Most capability flags are
 * fixed, and a few read per-device settings through ScannerSettings. The class also builds texture
 * coordinates for the camera render modes, assembles the articulation options, and decides from a
 * calibration info file whether recalibration is due. A one-shot timer drops the projector from
 * bright mode back to normal or idle mode when it elapses. Helpers create, restart and destroy
 * that timer, and disposal tears it down before the unmanaged objects and then the base class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.ConstrainedExecution;
using System.Timers;
using System.Collections.ObjectModel;

using solverenScanManager;
using solverenScanManager.Model;
using DentalConfig;
using DentalConfig.Utils;
using solverenUtil;

using DentalBaseDotNet;
using DentalScanner;

namespace DentalScannerJALMETRO
{
	public partial class DentalScannerJALMETRO : DentalScannerDesktopDefault
	{
		#region Version information and Device-Identification
		
		public override string DisplayName
		{
			get
			{
				return m_strScannerType;
			}
		}
		
		public override DevelopmentState ScannerDevelopmentState
		{
			get
			{
				return DevelopmentState.BetaVersion;
			}
		}

		public override int ScannerManagerVersion1Derived
		{
			get
			{
				return 3;
			}
		}
		
		#endregion //Version information and Device-Identification

		#region Default scanner settings and supported functions

		public static DentalScannerSettingsProviderJALMETRO ScannerSettings
		{
			get
			{
				// Fetches the typed settings object through the base class on every access; the
				// setting-driven flags and the calibration and projector code below all read their
				// values through this property.
				return DentalScannerBase.GetSettings<DentalScannerSettingsProviderJALMETRO>();
			}
		}

		public override bool HasZAxisOrientation
		{
			get
			{
				return true;
			}
		}
		
		public override bool IsScanDataTriangulationRequired
		{
			get
			{
				return true;
			}
		}		

		public override bool NaturalTeethScanning
		{
			get
			{
				return false;
			}

			// Assignments are ignored, so the getter keeps reporting false whatever a caller sets.
			set
			{
			}
		}

		public override bool IsProgressEventSupported
		{
			get
			{
				return true;
			}
		}

		public override bool IsCalibrationProgressSupported
		{
			get
			{
				return true;
			}
		}

		public override bool IsMeshingProgressSupported
		{
			get
			{
				return true;
			}
		}
		
		public override bool IsImpressionScanSupported
		{
			get
			{
				// Impression scanning is switched per installation by a setting rather than fixed
				// like the neighbouring flags.
				return ScannerSettings.DentalScanner_JALMETRO_SupportImpressionScan;
			}
		}
		
		public override bool IsRegionOfInterestSupported
		{
			get
			{
				return false;
			}
		}

		public override bool IsPolygonalRegionOfInterestSupported
		{
			get
			{
				return false;
			}
		}		
		
		public override bool IsScannerNetworkPossible
		{
			get
			{
				return false;
			}
		}

		public override bool ScannerSupportsModelAdjustmentOverCamera
		{
			get
			{
				return false;
			}
		}

		public override bool SupportsSingleScanFromCurrentView
		{
			get
			{
				return true;
			}
		}
		
		public override bool HasBrightness
		{
			get
			{
				return true;
			}
		}

		public override bool IsCameraPreviewAvailable
		{
			get
			{
				return true;
			}
		}

		public override bool IsContactPointScanningSupported
		{
			get
			{
				return false;
			}
		}

		public override bool IsAutoConnectSupported
		{
			get
			{
				return true;
			}
		}

		public override AdditionalScanRegistrationType AdditionalScansAreUnregistered
		{
			get
			{
				return AdditionalScanRegistrationType.CameraPositionPostPreppage;
			}
		}

		public override bool PreparationScansAreExtraJawScans
		{
			get
			{
				return true;
			}
		}

		public override bool ScannerAllowScanAgainAutomatically
		{
			get
			{
				return true;
			}
		}

		#endregion //Default scanner settings and supported functions

		#region Texture scanning

		public override List<Vec3> GetTextureCoordinates()
		{
			List<Vec3> coordinates = new List<Vec3>();
			// Mode 0 defers to the base coordinates and mode 1 builds two side-by-side quads; any
			// other value returns the empty list created above.
			switch (m_CamerasRenderMode)
			{
			case 0: // JALMETRO_CamerasRender_Configuration_BothImages - after registration
				coordinates = base.GetTextureCoordinates();
				break;
			case 1:	// JALMETRO_CamerasRender_Configuration_SeparateImages
				// Upper Image, Upper Camera
				coordinates.Add(new Vec3(1.0f, 1.0f, 0));
				coordinates.Add(new Vec3(1.0f, 0, 0));
				coordinates.Add(new Vec3(0.5f, 0, 0));
				coordinates.Add(new Vec3(0.5f, 1.0f, 0));
			
				// The lower camera's left-half quad (u 0.5 to 0.0) is added only when ActiveCamera
				// is 0, so this mode yields eight coordinates then and four otherwise.
				if (ActiveCamera == 0)
				{
					// Lower Image, Lower Camera
					coordinates.Add(new Vec3(0.5f, 1.0f, 0));
					coordinates.Add(new Vec3(0.5f, 0, 0));
					coordinates.Add(new Vec3(0.0f, 0, 0));
					coordinates.Add(new Vec3(0.0f, 1.0f, 0));
				}
				break;
			}

			return coordinates;
		}

		public override unsafe bool HasScanOrScanBackup
		{
			get 
			{
				// A non-null backup pointer counts as having a scan even when the base class
				// reports none.
				if (m_pScanDataBackup != null)
				{
					return true;
				}

				return base.HasScanOrScanBackup;
			}
		}
		#endregion //Texture scanning

		#region Scan complete function

		public unsafe void ScanCompleteMat(double* mat4x4)
		{
		}

		public bool IsScanAborted 
		{
			get 
			{
				// Reports the same flag that stops asynchronous processing, so it stays true until
				// that flag is cleared.
				return _StopAsyncProcess;
			}
		}

		#endregion //Scan complete function

		#region Articulation

		public override ArticulationOptionCollection ArticulationOptionsSupported 
		{
			get
			{
				// The collection is rebuilt on every access. For example, with articulator
				// scanning allowed and no transfer plate it holds three options: preparation
				// articulation, scans without articulation, and manual articulation.
				ArticulationOptionCollection options = new ArticulationOptionCollection();

				// Note that even if articulation is ON, the user can still skip articulation for a given scan.        

				if (this.ScannerAllowArticulatorScanning)
				{
					options.Add(ArticulationOption.Preparation_ArticulationScanAllowed);
				}

				// If transfer plate is installed it is possible to scan lower jaws on the plate
				if (ScannerSettings.DentalScanner_JALMETRO_ArticulatorUseTransferPlate)
				{
					options.Add(ArticulationOption.Articulation_LowerJawScannedOnTransferPlate);
				}

				options.Add(ArticulationOption.Articulation_ScansWithoutArticulationAllowed);
				options.Add(ArticulationOption.Articulation_ManualArticulationAllowed);

				return options;
			}
		}
		
		public override bool ScannerAllowArticulatorScanning
		{
			get
			{
				// Both the scanner-specific setting and the application-wide setting must be true;
				// either one alone disables articulator scanning.
				return (ScannerSettings.DentalScanner_JALMETRO_ArticulatorScanning && ConfigBase.ApplicationSettings.ScanManagerAllowArticulatorScanning);
			}
		}
		
		public override bool ScannerHasSpecialArticulatorJigInsertPosition
		{
			get
			{
				// Only the Swing model has a special jig insert position.
				return m_ScannerModel == jalmetro.ScannerModel.Swing;
			}
		}

		/// <summary>
		/// Uses the Swing-specific swing and axis positions, matching
		/// ScannerHasSpecialArticulatorJigInsertPosition, which is true only for that model; the
		/// result is whatever MoveTo reports.
		/// </summary>
		public override bool MoveToArticulatorJigInsertPosition()
		{
			// move to position to insert articulator jig
			return MoveTo(ScannerSettings.DentalScanner_JALMETRO_ArticulatorScanning_SwingInsertPos_Swing,
				ScannerSettings.DentalScanner_JALMETRO_ArticulatorScanning_AxisInsertPos_Swing);
		}

		public override bool ScannerRequiresInfoOnUseTransferPlateWithLowerJawScans
		{
			get
			{
				return true;
			}
		}

		public override Matrix4 GetNearestScannableView(Matrix4 mat)
		{
			// The flag is raised only while the base computation runs, so code reached from it can
			// tell it is inside this call. It is cleared again before the result is returned.
			m_calledFromGetNearestScannableView = true;
			Matrix4 ret = base.GetNearestScannableView(mat);
			m_calledFromGetNearestScannableView = false;
			return ret;
		}

		#endregion //Articulation

		#region TextureImage

		public override bool IsTextureScanningSupported 
		{
			get
			{
				return ScannerSettings.DentalScanner_JALMETRO_SupportTextureScan;
			}
		}
		
		public override ReadOnlyCollection<DentalScanner.TextureMode> SupportedTextureModes
		{
			get
			{
				return m_supportedTextureModes;
			}
		}

		#endregion //TextureImage

		#region scan with initial marker


		/// <summary>
		/// if this flag is set, it is possibe to search for additional scans using information
		/// about the scans stored in the scan manager data structures
		/// </summary>
		public override bool ScannerAllowUsingScanManagerInfo
		{
			get
			{
				return true;
			}
		}

		#endregion

		#region Abstract methods to be overridden
		
		protected override void DoAnyPostScanAction()
		{
		}

		protected override void SetLiveImage(bool onOrOff)
		{
		}

		protected override bool HasRegionOfInterest()
		{
			return false;
		}
  
		protected override void DestroyRegionOfInterest()
		{
			// Not supported, so nothing to do	
		}

		/// <summary>
		/// Only Image mode turns texture scanning on; every other mode turns it off.
		/// </summary>
		protected override void OnTextureModeSet(TextureMode textureMode)
		{
			// Notification that texture mode has changed - we can adjust our parameter
			if (textureMode == TextureMode.Image)
			{
				m_UseTextureScan = true;
			}
			else
			{
				m_UseTextureScan = false;
			}
		}

		#endregion

		#region Scanner Functions

		/// <summary>
		/// Despite the name, the period comes from the CalibrationTimeOutDays setting. The method
		/// returns true when the file is missing (after resetting the calibration info), when the
		/// date is too old, or when reading or parsing fails. Example: with a timeout of 7, a date
		/// 8 days ago gives 8 &gt; 7, so true; a date 7 days and 23 hours ago gives span.Days = 7,
		/// so false.
		/// </summary>
		private bool NeedCalibrationAfterOneWeek()
		{
			string calibrationFilePath = m_CalibrationInfoFileName;

			FileStream stream = null;
			StreamReader reader = null;

			bool calibrationRequired = true;

			if (File.Exists(calibrationFilePath) == false)
			{
				ResetCalibrationFileInfo(false);
				return calibrationRequired;
			}

			try
			{
				// Opening with FileShare.ReadWrite lets the file be read while another handle has
				// it open for writing.
				stream = File.Open(calibrationFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				reader = new StreamReader(stream);

				int calibrationTimeOutDays = ScannerSettings.DentalScanner_JALMETRO_CalibrationTimeOutDays;

				// Read the first line
				string lastCalibration = reader.ReadLine();
				if (lastCalibration != null)
				{
					// The first line must parse as a date under the invariant culture; a malformed
					// line throws FormatException, which the catch below turns into a forced
					// recalibration.
					DateTime calibrationDateTime = Convert.ToDateTime(lastCalibration, CultureInfo.InvariantCulture);

					TimeSpan span = DateTime.Now - calibrationDateTime;
					int days = span.Days;				

					// An empty file leaves calibrationRequired as true, so a missing date line
					// also forces recalibration.
					calibrationRequired = days > calibrationTimeOutDays;
				}
			}
			catch (Exception ex)
			{
				// A read or parse failure is shown to the user, the calibration info is reset, and
				// true is returned so that calibration is required.
				MultiMessageBox.Show(ConfigBase.Translation.StringFormat("jalmetroCheckCalibrationError", calibrationFilePath) + Environment.NewLine + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex), new[] { "Ok" } );

				ResetCalibrationFileInfo(false);

				return true;
			}
			finally
			{
				// Both objects are closed in the finally so the file handle is released on every
				// path, including the early return from the catch.
				if (reader != null)
				{
					reader.Close();
				}
				if (stream != null)
				{
					stream.Close();
				}
			}

			return calibrationRequired;
		}

		private string GetUserSettingsDir()
		{
			return null;
		}

		private string GetCalibrationPlateFile()
		{
			return null;
		}

		private void CreateProjectorTimer()
		{
			// Destroying any previous timer first keeps a single timer alive and unhooks the old
			// Elapsed handler.
			DestroyProjectorTimer();

			// The setting is in seconds, so 60 becomes 60000 ms. System.Timers.Timer rejects an
			// interval of zero or less with an ArgumentException.
			int timeMs = ScannerSettings.DentalScanner_JALMETRO_BrightProjectorModeTimeout * 1000;
			m_pProjectorTimer = new System.Timers.Timer(timeMs);
			// With a synchronizing object set, Elapsed is marshalled onto the viewer's thread
			// instead of a thread-pool thread.
			m_pProjectorTimer.SynchronizingObject = ViewerForScannerRendering;
			// AutoReset false makes the timer fire once per Start. It is created stopped, and
			// ResetProjectorTimer is what starts it.
			m_pProjectorTimer.AutoReset = false;
			m_pProjectorTimer.Elapsed += OnProjectorTimer;
		}

		private void DestroyProjectorTimer()
		{
	
			// Stopping, unhooking, disposing and nulling the timer makes later Stop, Reset and
			// Destroy calls no-ops.
			if (m_pProjectorTimer != null)
			{
				m_pProjectorTimer.Stop();
				m_pProjectorTimer.Elapsed -= OnProjectorTimer;
				m_pProjectorTimer.Dispose();
				m_pProjectorTimer = null;
			}
		}

		private void StopProjectorTimer()
		{
			if (m_pProjectorTimer != null)
			{
				m_pProjectorTimer.Stop();
			}
		}

		private void ResetProjectorTimer()
		{
			if (m_pProjectorTimer != null)
			{
				// Stopping before starting restarts the full interval, so each call postpones the
				// timeout; nothing happens when no timer exists.
				m_pProjectorTimer.Stop();
				m_pProjectorTimer.Start();
			}
		}

		private void OnProjectorTimer(Object source, System.Timers.ElapsedEventArgs e)
		{
			// check whether we are scanning at the moment; if yes, do not switch
			if (State != ScannerState.Acquiring && State != ScannerState.Stopping)
			{
				// switch to maximum for optimum ambient light compensation
				if (this.ViewerForScannerRendering != null && ViewerForScannerRendering.InvokeRequired)
				{
					// When a cross-thread call is needed, the mode change is posted asynchronously
					// to the viewer's thread; otherwise it runs directly. In both paths the
					// setting chooses idle (projector off) over normal.
					if (ScannerSettings.DentalScanner_JALMETRO_SwitchProjectorOffAfterTimeout)
					{
						ViewerForScannerRendering.BeginInvoke(new MethodInvoker(SetIdleProjectorMode));
					}
					else 
						ViewerForScannerRendering.BeginInvoke(new MethodInvoker(SetNormalProjectorMode));
				}
				else
				{
					if (ScannerSettings.DentalScanner_JALMETRO_SwitchProjectorOffAfterTimeout)
					{
						SetIdleProjectorMode();
					}
					else
						SetNormalProjectorMode();
				}
			}
		}

		private void SetBrightProjectorMode()
		{
			// Uses the same state guard as the timer handler, so bright mode is never applied
			// during acquisition or stopping.
			if (State != ScannerState.Acquiring && State != ScannerState.Stopping)
			{
				// set brightest value for increased contrast
				SetProjectorStatus( jalmetro.ProjectorStatus.HighBrightness );

				// move to position where there is a maximum of ambient light
				MoveToBrightnessAdjustPosition();
			}
		}
				
		private void SetNormalProjectorMode()
		{
			// set the mode to the normal status automatically (projector may or may not be on)
			SetProjectorStatus( jalmetro.ProjectorStatus.Normal );
		}

		private void SetIdleProjectorMode()
		{
			// set the mode to the idle status automatically where the projector will be off
			SetProjectorStatus( jalmetro.ProjectorStatus.Idle);
		}

		private void MoveToBrightnessAdjustPosition()
		{
			// move to position where there is a maximum of ambient light
			if (CurrentRawModels.Count == 0 && m_ArticulatorJigInstalled == false)
			{
				int moveAxis = 0;

				switch (m_ScannerModel)
				{
				case jalmetro.ScannerModel.Freedom:
					moveAxis = ScannerSettings.DentalScanner_JALMETRO_BrightnessAdjustAxisA_Freedom;
					break;
				case jalmetro.ScannerModel.FreedomHD:
					moveAxis = ScannerSettings.DentalScanner_JALMETRO_BrightnessAdjustAxisA_FreedomHD;
					break;
				case jalmetro.ScannerModel.Swing:
					moveAxis = ScannerSettings.DentalScanner_JALMETRO_BrightnessAdjustAxisA_Swing;
					break;
				default:
					return;
				}
				MoveTo(moveAxis, 0);
			}
		}

		#endregion //Scanner Functions

		#region IDisposable implementation

		private void DestroyJALMETROObjects()
		{
			// The managed timer goes first, then the unmanaged objects.
			DestroyProjectorTimer();
			DestroyUnmanagedJALMETROObjects();
		}

		[HandleProcessCorruptedStateExceptions()]
		protected override void Dispose(bool disposing)
		{
			// Only the dispose path also tears down the managed timer; the finalizer path releases
			// only the unmanaged objects. In both paths the finally block disposes the base even
			// if teardown throws.
			if (disposing)
			{
				// Dispose managed resources
				try
				{
					this.DestroyJALMETROObjects();
				}
				finally
				{
					// Dispose base object
					base.Dispose(disposing);
				}
			}
			else
			{
				try
				{
					this.DestroyUnmanagedJALMETROObjects();
				}
				finally
				{
					// Dispose base object
					base.Dispose(disposing);
				}
			}
		}

		#endregion //IDisposable implementation
	}
}
