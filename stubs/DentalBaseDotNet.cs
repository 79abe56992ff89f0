// Stand-in for the scanning host program's geometry types, which are not rebuilt here.
namespace DentalBaseDotNet
{
	public struct Vec3
	{
		public float X;
		public float Y;
		public float Z;

		public Vec3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}
	}

	public struct Matrix4
	{
	}
}
