using Xunit;

// Enter and Escape, the key focus and the lists' keys, the shortcut units.
public class KeyboardTests
{
	/// <summary>
	/// The closing bracket matches only the dialog's own line in the screen, where windows are
	/// listed as "[path]". Lines for its controls do not match.
	/// </summary>
	const string Dialog = "ManagerMain/managingWindow/dialogFrameWindow]";

	// From the start to the Update & Test dialog of XL430-W250, the supported products message closed with Enter.
	static SceneRun OpenDialog()
	{
		SceneRun run = new SceneRun();
		run.WaitFor("supports the following products");
		// The first Return closes the supported products message. The second closes the message
		// that opening the product shows. Row #3 has to be XL430-W250, as the asserts check.
		run.Do("key Return", "click ManagerMain/homeWindow/allProductButton", "wait 0.3", "dblclick ManagerMain/homeWindow/allProductWindow/productList#3", "wait 0.3", "key Return",
			"click ManagerMain/managingWindow/functionButtons/managementButton", "wait 0.3");
		Assert.DoesNotContain("[ManagerMain/messageWindow]", run.Screen);
		Assert.Contains("Connect XL430-W250 to the PC", run.Screen);
		return run;
	}

	[Fact]
	public void EnterAndEscapePressTheFocusedWindowsNextOkAndCancel()
	{
		using (SceneRun run = OpenDialog())
		{
			// Return presses Next, which leads to the port step.
			Assert.Contains("Select the port that XL430-W250 is connected to", run.Do("key Return", "wait 0.3").Screen);
			// Escape presses Cancel, which asks for confirmation before closing.
			Assert.Contains("Are you sure?", run.Do("key Escape", "wait 0.1").Screen);
			// This Return presses the confirm's OK, and that closes the dialog.
			Assert.DoesNotContain(Dialog, run.Do("key Return", "wait 0.5").Screen);
		}
	}

	[Fact]
	public void TabMovesTheKeyFocusBetweenOkAndCancel()
	{
		using (SceneRun run = OpenDialog())
		{
			// Tab: Cancel has the focus, Enter presses it (the dialog stays); Shift+Tab: back to OK (the dialog closes)
			string screen = run.Do("key Escape", "key Tab", "key Return", "wait 0.3").Screen;
			Assert.DoesNotContain("Are you sure?", screen);
			Assert.Contains(Dialog, screen);
			// Escape opens the confirm again; Tab and then Shift+Tab return the focus to OK.
			Assert.DoesNotContain(Dialog, run.Do("key Escape", "key Tab", "key LeftShift+Tab", "key Return", "wait 0.5").Screen);
		}
	}

	[Fact]
	public void ArrowsAndPageKeysMoveThePickAndEnterOpensThePickedRow()
	{
		using (SceneRun run = new SceneRun())
		{
			run.WaitFor("supports the following products");
			run.Do("key Return", "click ManagerMain/homeWindow/allProductButton", "wait 0.3", "click ManagerMain/homeWindow/allProductWindow/productList#1");
			Assert.Contains("productList#2/column0: XL-320 (picked)", run.Do("key DownArrow").Screen);
			// From row #2, PageDown lands on row #5 in this list.
			Assert.Contains("productList#5/column0: AX-12A (picked)", run.Do("key PageDown").Screen);
			Assert.Contains("productList#4/column0: XM430-W350 (picked)", run.Do("key UpArrow").Screen);
			// Enter: the row's double-click, opening the product in the managing window
			string screen = run.Do("key Return", "wait 0.3", "key Return", "wait 0.3").Screen;
			Assert.Contains("[ManagerMain/managingWindow]", screen);
			Assert.DoesNotContain("[ManagerMain/homeWindow]", screen);
		}
	}

	[Fact]
	public void ShortcutKeysWithTheirCombinationRunTheirFunctionOrPressTheirButton()
	{
		using (SceneRun run = new SceneRun())
		{
			run.WaitFor("supports the following products");
			// Return first closes the supported products message; F3 then opens the terminal
			// window.
			Assert.Contains("[ManagerMain/terminalWindow]", run.Do("key Return", "key F3", "wait 0.2").Screen);
			// Ctrl+Q runs ManagerMain's OnClickQuit (the quit confirm), Q alone or with Ctrl+Shift does not
			Assert.DoesNotContain("Do you want to quit", run.Do("key Q", "key LeftControl+LeftShift+Q", "wait 0.1").Screen);
			Assert.Contains("Do you want to quit", run.Do("key LeftControl+Q", "wait 0.1").Screen);
			// Closes the quit confirm that Ctrl+Q opened.
			run.Do("key Escape");
		}
	}
}
