// Stand-in for the scanning host program's message box, which is not rebuilt here.
using System;

namespace DentalConfig.Utils
{
	public static class MultiMessageBox
	{
		public static int Show(string text, string[] buttonTexts)
		{
			// A modal box would block runs and tests: the text goes to the console and the first
			// button is the answer.
			Console.WriteLine(text);
			return 0;
		}
	}
}
