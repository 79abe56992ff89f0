// Stand-in for the scanning host program's scan manager, which is not rebuilt here.
using System.Collections.ObjectModel;

namespace solverenScanManager
{
	public enum ArticulationOption
	{
		Preparation_ArticulationScanAllowed,
		Articulation_LowerJawScannedOnTransferPlate,
		Articulation_ScansWithoutArticulationAllowed,
		Articulation_ManualArticulationAllowed
	}

	public class ArticulationOptionCollection : Collection<ArticulationOption>
	{
	}
}
