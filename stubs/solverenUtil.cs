// Stand-in for the scanning host program's utilities, which are not rebuilt here.
using System;

namespace solverenUtil
{
	public static class ExceptionHelper
	{
		public static string GetExceptionMessageIncludingInnerExceptions(Exception ex)
		{
			string message = ex.Message;
			for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
			{
				message += Environment.NewLine + inner.Message;
			}
			return message;
		}
	}
}
