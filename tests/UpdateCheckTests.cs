/*
 * Tests the update check at start by writing the latest-version file beside the base directory.
 * They then watch the screen for the offer and the updater's log for the install it starts. Both
 * files are deleted in finally blocks, so a newer version never leaks into other tests.
 */
using System;
using System.IO;
using Xunit;

// The update check at start, asking the updater stand-in beside the application (latest-version.txt beside it).
public class UpdateCheckTests
{
	static readonly string Latest = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "latest-version.txt");
	static readonly string UpdaterLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updater.log");

	[Fact]
	public void NewerVersionIsOfferedOnceADayAndOkStartsTheUpdater()
	{
		// 99.0 is above the running version; the log is cleared first so an old one cannot pass
		// the check.
		File.WriteAllText(Latest, "99.0");
		File.Delete(UpdaterLog);
		try
		{
			using (SceneRun run = new SceneRun())
			{
				Assert.Contains("A new version of R+ Manager 2.0 Light is available", run.WaitFor("A new version"));
				run.Do("click ManagerMain/confirmWindow/okButton");
				string installed = string.Empty;
				// Polls up to 100 times at 0.05 s, about 5 s of scene time, until the log ends in
				// a newline, that is, until a full line is written.
				for (int i = 0; i < 100 && !installed.EndsWith("\n"); ++i)
				{
					run.Do("wait 0.05");
					installed = File.Exists(UpdaterLog) ? File.ReadAllText(UpdaterLog) : string.Empty;
				}
				Assert.Contains("installing version 99.0", installed);
			}
			// started again the same day: not asked again
			using (SceneRun run = new SceneRun(keepPrefs: true))
			{
				run.WaitFor("supports the following products");
				Assert.DoesNotContain("A new version", run.Do("wait 1.5").Screen);
			}
		}
		finally
		{
			File.Delete(Latest);
			File.Delete(UpdaterLog);
		}
	}

	[Fact]
	public void NoNewerVersionShowsNothing()
	{
		// 1.0 is not newer, and the 1.5 s wait after start leaves time for an offer that must not
		// appear.
		File.WriteAllText(Latest, "1.0");
		try
		{
			using (SceneRun run = new SceneRun())
			{
				run.WaitFor("supports the following products");
				Assert.DoesNotContain("A new version", run.Do("wait 1.5").Screen);
			}
		}
		finally
		{
			File.Delete(Latest);
		}
	}
}
