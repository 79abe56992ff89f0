/*
 * Holds the driver's configuration as plain auto-properties with defaults and no checks. The
 * driver reads it through DentalScannerJALMETRO.ScannerSettings, and the tests change it in place,
 * so one instance holds for the whole process.
 */
namespace DentalScannerJALMETRO
{
	public class DentalScannerSettingsProviderJALMETRO
	{
		#region Supported functions

		public bool DentalScanner_JALMETRO_SupportImpressionScan { get; set; } = true;

		public bool DentalScanner_JALMETRO_SupportTextureScan { get; set; } = true;

		/// <summary>
		/// 0: both images after registration, 1: separate images
		/// </summary>
		public int DentalScanner_JALMETRO_CamerasRenderMode { get; set; } = 0;

		#endregion //Supported functions

		#region Articulation

		/// <summary>
		/// With this and the transfer plate on, the tests expect a Swing to offer all four
		/// articulation options.
		/// </summary>
		public bool DentalScanner_JALMETRO_ArticulatorScanning { get; set; } = true;

		public bool DentalScanner_JALMETRO_ArticulatorUseTransferPlate { get; set; } = false;

		/// <summary>
		/// In the Articulation test, moving a Swing to the jig insert position gives AxisA 120 from
		/// this value and AxisB 30 from the next.
		/// </summary>
		public int DentalScanner_JALMETRO_ArticulatorScanning_SwingInsertPos_Swing { get; set; } = 120;

		public int DentalScanner_JALMETRO_ArticulatorScanning_AxisInsertPos_Swing { get; set; } = 30;

		#endregion //Articulation

		#region Calibration and projector

		/// <summary>
		/// Counted in days: the tests expect 7 days 23 hours to be not due and 8 days to be due.
		/// </summary>
		public int DentalScanner_JALMETRO_CalibrationTimeOutDays { get; set; } = 7;

		/// <summary>
		/// Seconds without activity before the projector leaves the bright mode
		/// </summary>
		public int DentalScanner_JALMETRO_BrightProjectorModeTimeout { get; set; } = 30;

		/// <summary>
		/// When false, the tests expect the projector to return to Normal after the timeout; when
		/// true, to Idle.
		/// </summary>
		public bool DentalScanner_JALMETRO_SwitchProjectorOffAfterTimeout { get; set; } = false;

		/// <summary>
		/// The tests expect AxisA to move to 60, 75 or 90 at connect for Freedom, FreedomHD and
		/// Swing, with AxisB at 0.
		/// </summary>
		public int DentalScanner_JALMETRO_BrightnessAdjustAxisA_Freedom { get; set; } = 60;

		public int DentalScanner_JALMETRO_BrightnessAdjustAxisA_FreedomHD { get; set; } = 75;

		public int DentalScanner_JALMETRO_BrightnessAdjustAxisA_Swing { get; set; } = 90;

		#endregion //Calibration and projector
	}
}
