// Stand-in for the dental scanning host program (a CAD scanning application), which is not rebuilt
// here: the scanner base classes and enums that the JALMETRO driver plug-in derives from and uses.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;

using solverenScanManager;
using solverenScanManager.Model;
using DentalBaseDotNet;

namespace DentalScanner
{
	public enum DevelopmentState
	{
		BetaVersion
	}

	public enum ScannerState
	{
		Idle,
		Acquiring,
		Stopping
	}

	public enum TextureMode
	{
		None,
		Image
	}

	public enum AdditionalScanRegistrationType
	{
		CameraPositionPostPreppage
	}

	public abstract class DentalScannerBase : IDisposable
	{
		#region Host state

		private static readonly Dictionary<Type, object> s_settings = new Dictionary<Type, object>();

		private TextureMode m_textureMode = TextureMode.None;

		protected bool _StopAsyncProcess;

		public static T GetSettings<T>() where T : new()
		{
			lock (s_settings)
			{
				object settings;
				if (s_settings.TryGetValue(typeof(T), out settings) == false)
				{
					settings = new T();
					s_settings[typeof(T)] = settings;
				}
				return (T)settings;
			}
		}

		public ScannerState State { get; set; }

		public int ActiveCamera { get; set; }

		public Control ViewerForScannerRendering { get; set; }

		public List<RawModel> CurrentRawModels { get; } = new List<RawModel>();

		public TextureMode TextureMode
		{
			get
			{
				return m_textureMode;
			}

			set
			{
				m_textureMode = value;
				OnTextureModeSet(value);
			}
		}

		public void AbortScan()
		{
			State = ScannerState.Stopping;
			_StopAsyncProcess = true;
		}

		#endregion //Host state

		#region Members the host asks the driver

		public abstract bool Connect();
		public abstract bool IsCalibrationRequired { get; }
		public abstract string DisplayName { get; }
		public abstract DevelopmentState ScannerDevelopmentState { get; }
		public abstract int ScannerManagerVersion1Derived { get; }
		public abstract bool HasZAxisOrientation { get; }
		public abstract bool IsScanDataTriangulationRequired { get; }
		public abstract bool NaturalTeethScanning { get; set; }
		public abstract bool IsProgressEventSupported { get; }
		public abstract bool IsCalibrationProgressSupported { get; }
		public abstract bool IsMeshingProgressSupported { get; }
		public abstract bool IsImpressionScanSupported { get; }
		public abstract bool IsRegionOfInterestSupported { get; }
		public abstract bool IsPolygonalRegionOfInterestSupported { get; }
		public abstract bool IsScannerNetworkPossible { get; }
		public abstract bool ScannerSupportsModelAdjustmentOverCamera { get; }
		public abstract bool SupportsSingleScanFromCurrentView { get; }
		public abstract bool HasBrightness { get; }
		public abstract bool IsCameraPreviewAvailable { get; }
		public abstract bool IsContactPointScanningSupported { get; }
		public abstract bool IsAutoConnectSupported { get; }
		public abstract AdditionalScanRegistrationType AdditionalScansAreUnregistered { get; }
		public abstract bool PreparationScansAreExtraJawScans { get; }
		public abstract bool ScannerAllowScanAgainAutomatically { get; }
		public abstract ArticulationOptionCollection ArticulationOptionsSupported { get; }
		public abstract bool ScannerAllowArticulatorScanning { get; }
		public abstract bool ScannerHasSpecialArticulatorJigInsertPosition { get; }
		public abstract bool MoveToArticulatorJigInsertPosition();
		public abstract bool ScannerRequiresInfoOnUseTransferPlateWithLowerJawScans { get; }
		public abstract bool IsTextureScanningSupported { get; }
		public abstract ReadOnlyCollection<TextureMode> SupportedTextureModes { get; }
		public abstract bool ScannerAllowUsingScanManagerInfo { get; }

		protected abstract void DoAnyPostScanAction();
		protected abstract void SetLiveImage(bool onOrOff);
		protected abstract bool HasRegionOfInterest();
		protected abstract void DestroyRegionOfInterest();
		protected abstract void OnTextureModeSet(TextureMode textureMode);

		public virtual List<Vec3> GetTextureCoordinates()
		{
			// The host's coordinates of the registered images are not rebuilt.
			return new List<Vec3>();
		}

		public virtual unsafe bool HasScanOrScanBackup
		{
			get
			{
				return CurrentRawModels.Count > 0;
			}
		}

		public virtual Matrix4 GetNearestScannableView(Matrix4 mat)
		{
			return mat;
		}

		#endregion //Members the host asks the driver

		#region IDisposable implementation

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		~DentalScannerBase()
		{
			Dispose(false);
		}

		#endregion //IDisposable implementation
	}

	public abstract class DentalScannerDesktopDefault : DentalScannerBase
	{
	}
}
