/*
 * Checks that CrashReportDialog's description text starts with the assembly version, followed by
 * the exception's type, message and stack trace in that order.
 */
using System;
using StarEngine.Launcher;
using Xunit;

public class CrashReportDialogTests
{
	[Fact]
	public void ShowsVersionTypeMessageAndStackTraceInOrder()
	{
		Exception caught = null;
		// The exception is really thrown so it gets a stack trace; an exception that was never
		// thrown has a null StackTrace, and IndexOf(null) would throw.
		try
		{
			throw new InvalidOperationException("ゲームが壊れました");
		}
		catch (Exception e)
		{
			caught = e;
		}

		using (CrashReportDialog dialog = new CrashReportDialog(caught))
		{
			string text = dialog.Controls.Find("ExceptionDescriptionTextBox", false)[0].Text;
			string version = "Version: " + typeof(CrashReportDialog).Assembly.GetName().Version;

			Assert.StartsWith(version, text);
			int type = text.IndexOf("InvalidOperationException");
			int message = text.IndexOf("ゲームが壊れました");
			int stackTrace = text.IndexOf(caught.StackTrace);
			// InRange requires version.Length <= type <= message, so a part missing from the text
			// (IndexOf gives -1) fails the assertion.
			Assert.InRange(type, version.Length, message);
			Assert.InRange(message, type, stackTrace);
		}
	}
}
