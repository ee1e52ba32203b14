using Xunit;

// Issue 3: the start and the jobs that run from it.
public class StartTests
{
	[Fact]
	public void StartShowsLoadingThenTheSupportedProducts()
	{
		using (SceneRun run = new SceneRun())
		{
			Assert.Contains("Loading UI...", run.Do("wait 0.5").Screen);
			string screen = run.WaitFor("R+ Manager 2.0 Light supports");
			Assert.Contains("titleText: R+ Manager 2.0 Light", screen);
			Assert.Contains("- DYNAMIXEL Series (2.0)", screen);
		}
	}
}
