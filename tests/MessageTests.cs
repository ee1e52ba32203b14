using Xunit;

// GUIMainBase.Log, a toast in ManagerMain's scene (it has no logger): 2 seconds for a notice or error, 4 for a long one.
public class MessageTests
{
	[Fact]
	public void LogShowsAToastShortOrLong()
	{
		using (SceneRun run = new SceneRun())
		{
			run.WaitFor("supports the following products");
			run.Do("key Return");
			GUIMainBase.Log(GUIMainBase.LogType.Notice, "msg_FoundBootloader");
			string screen = run.Do("wait 0.1").Screen;
			Assert.Contains("[ManagerMain/toastWindow]\n  label: The boot loader was found.\n  titleText: Notice".Replace("\n", System.Environment.NewLine), screen);
			// This is 2.1 s after the notice, which is past its 2 seconds.
			Assert.DoesNotContain("toastWindow", run.Do("wait 2.1").Screen);
			GUIMainBase.Log(GUIMainBase.LogType.ErrorLong, "msg_FailedInstall");
			// At 2.5 s a long error still shows, past a short toast's 2 seconds. The 1.6 s below
			// brings the total to 4.1 s, past its 4.
			screen = run.Do("wait 2.5").Screen;
			Assert.Contains("label: The firmware could not be installed.", screen);
			Assert.Contains("titleText: Error", screen);
			Assert.DoesNotContain("toastWindow", run.Do("wait 1.6").Screen);
		}
	}
}
