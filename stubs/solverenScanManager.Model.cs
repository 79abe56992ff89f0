// Stand-in for the scanning host program's scan data model, which is not rebuilt here.
namespace solverenScanManager.Model
{
	public class RawModel
	{
	}
}
