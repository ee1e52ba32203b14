/*
 * Drives the Controls demo scene through a SceneRun's text commands (click, type, key, hold, drag,
 * scroll, call, wait) and checks the results in three places: the rendered screen text, component
 * state found by path, and the log window's cached text. Most tests build a new run with Run,
 * which opens one tab, and dispose it through using. The file-window test builds its own run after
 * writing a preference the window reads. UndoBufferDropsTheRedoTailAfterTheIndex uses no scene and
 * checks the buffer directly.
 */
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

// The Controls scene's controls, a window each through the console, then the rules they rest on.
public class ControlsTests
{
	/// <summary>
	/// Window path prefixes shared by commands and lookups; a list row is addressed by appending
	/// "#index" to the list's path.
	/// </summary>
	const string L = "Controls/listsWindow/", D = "Controls/dialogsWindow/", V = "Controls/valuesWindow/", B = "Controls/buttonsWindow/";

	/// <summary>
	/// Builds the scene, waits for it, then presses the button named after the tab, so Run("lists")
	/// clicks Controls/tabs/listsTab.
	/// </summary>
	static SceneRun Run(string tab)
	{
		return new SceneRun(ControlsScene.Build).Do("wait 0.5", "click Controls/tabs/" + tab + "Tab", "wait 0.2");
	}

	/// <summary>
	/// Assertions on logged events read this cached text, so an event counts only once it has
	/// reached the second logger.
	/// </summary>
	static string Log(SceneRun run) { return run.Find("Controls/logWindow/logger2").GetComponent<UILogger2>().cacheText; }

	static string Text(SceneRun run, string path) { return run.Find(path).GetComponent<UILabel>().text; }

	[Fact]
	public void ListsPickDragSortAndFollow()
	{
		using (SceneRun run = Run("lists"))
		{
			// the slave's pick goes to its master
			UIList3 master = run.Find(L + "list").GetComponent<UIList3>();
			// Picking in the slave list must leave exactly that index picked in the master.
			run.Do("click " + L + "slaveList#3");
			Assert.Equal(new[] { 3 }, master.PickedIndexes.ToArray());
			// After a right-click on row 2 and a Down arrow, row 3 is expected to show the label
			// "picked 2".
			run.Do("rclick " + L + "list#2", "key DownArrow");
			Assert.Contains("list#3/column0: 3 (picked 2)", run.Screen);
			// Ctrl+A picks every row, and 50 is the master's row count in this scene.
			run.Do("key LeftControl+A");
			Assert.Equal(50, master.PickedItems.Count);

			// drag a row below two others; sort by the first column; the slave's scroll goes to its master
			run.Do("drag " + L + "insertList#0 0 -7S", "scroll " + L + "slaveList#3 -O.2"); // mistyped numbers: the run goes on
			// A 75-unit downward drag of row 0; the row holding 0 ending at index 2 shows it
			// dropped below two others.
			run.Do("drag " + L + "insertList#0 0 -75", "wait 0.2");
			Assert.Equal(0, run.Find(L + "insertList").GetComponent<UIList3>().items[2].GetData<int>(0));
			// a drag from the row whose Ctrl-press unpicked it drags nothing, and the list lets go
			run.Do("click " + L + "insertList#3", "hold LeftControl", "drag " + L + "insertList#3 0 -75", "release LeftControl", "wait 0.2");
			// IsGrabbing false shows the list released its grab instead of staying stuck in a
			// drag.
			Assert.False(run.Find(L + "insertList").GetComponent<UIList3>().IsGrabbing);
			run.Do("click " + L + "sortButton", "wait 0.2");
			// After the sort, row 0 shows 49, the largest value, first.
			Assert.Contains("list#0/column0: 49", run.Screen);
			run.Do("scroll " + L + "slaveList#3 -0.2", "wait 0.5");
			Assert.Equal(run.Find(L + "slaveList").GetComponent<UIList3>().FocusedIndex, master.FocusedIndex);
			// A positive focused index proves the slave's scroll moved the master off the top, not
			// just that both stayed at 0.
			Assert.True(master.FocusedIndex > 0);
		}
	}

	[Fact]
	public void TreeLoadsFoldsAndPicksANodeWithItsChildren()
	{
		using (SceneRun run = Run("tree"))
		{
			const string T = "Controls/treeWindow/";
			run.Do("click " + T + "loadButton", "click " + T + "tree#1");
			// Clicking node row 1 picks its child Elbow too; the "\n" after Leg, with "\r"
			// removed, proves row 4 has no "(picked)" suffix.
			Assert.Contains("tree#3/column0: Elbow (picked)", run.Screen);
			Assert.Contains("tree#4/column0: Leg\n", run.Screen.Replace("\r", ""));
			// The first double-click folds node 1, so Leg moves up to row 2 and Shoulder is
			// hidden; the second unfolds it again.
			run.Do("dblclick " + T + "tree#1", "wait 0.1");
			Assert.Contains("tree#2/column0: Leg", run.Screen);
			Assert.DoesNotContain("Shoulder", run.Screen);
			run.Do("dblclick " + T + "tree#1", "wait 0.1");
			Assert.Contains("tree#2/column0: Shoulder", run.Screen);
		}
	}

	[Fact]
	public void EditorsTakeTypingAndTheViewerWrapsAndScrolls()
	{
		using (SceneRun run = Run("text"))
		{
			const string X = "Controls/textWindow/";
			run.Do("type " + X + "multiLineEditor Hello", "key Return", "type " + X + "multiLineEditor World");
			// Return in the multi-line editor inserts a line break instead of submitting, so the
			// two words join with "\n".
			Assert.Equal("Hello\nWorld", run.Find(X + "multiLineEditor").GetComponent<UITextEditor>().Text);
			UITextViewer viewer = run.Find(X + "textViewer").GetComponent<UITextViewer>();
			// A bar under half its track is read as wrapped text taller than the view, so there is
			// something to scroll.
			Assert.True(viewer.scrollbar.barSize < 0.5f);
			float top = viewer.label.transform.localPosition.y;
			run.Do("scroll " + X + "textViewer/background -0.5", "wait 0.5");
			// Scrolling down moves the label up, so its local y grows past the starting top.
			Assert.True(viewer.label.transform.localPosition.y > top);

			// the prompt's single-line editor: Return is the OK button
			run.Do("click Controls/tabs/dialogsTab", "click " + D + "promptButton", "type Controls/promptWindow/textEditor Bob", "key Return");
			Assert.Contains("column2: prompt Bob", run.Do("wait 0.2").Screen);
			// the keyboard focus went with the prompt's editor: keys typed into another field stay out of the log's text area
			run.Do("click Controls/tabs/inputTab", "type Controls/inputWindow/input xyz", "wait 0.1");
			Assert.DoesNotContain("xyz", Log(run));
		}
	}

	[Fact]
	public void InputsTypeMoveCopyPasteSubmitAndCancel()
	{
		using (SceneRun run = Run("input"))
		{
			const string I = "Controls/inputWindow/";
			TextWriter console = System.Console.Out;
			// Console output goes to a StringWriter so the test can later check that typed text
			// never reached it; finally restores the real writer even when an assertion fails.
			StringWriter output = new StringWriter();
			System.Console.SetOut(output);
			try
			{
				// Trace: "abc", Home, "X" gives "Xabc"; Ctrl+A and Ctrl+C copy "Xabc"; End and
				// Ctrl+V give "XabcXabc"; LeftArrow steps before the last c and "-" gives
				// "XabcXab-c", which Return submits.
				run.Do("type " + I + "input abc", "key Home", "type " + I + "input X", "key LeftControl+A", "key LeftControl+C", "key End",
					"key LeftControl+V", "key LeftArrow", "type " + I + "input -", "key Return");
				Assert.Contains("input submitted: XabcXab-c", Log(run));
				run.Do("type " + I + "numericInput 1a2.b5");
				// Only digits and the point survive, so "1a2.b5" shows as "12.5".
				Assert.Equal("12.5", Text(run, I + "numericInput/label"));
				run.Do("key Escape");
			}
			finally { System.Console.SetOut(console); }
			Assert.Contains("numericInput canceled", Log(run));
			// Escape cancels and also empties the field's label.
			Assert.Equal(string.Empty, Text(run, I + "numericInput/label"));
			// what was typed stays out of the program's log
			Assert.DoesNotContain("XabcXab-c", output.ToString());
			Assert.DoesNotContain("12.5", output.ToString());

			// the text set while the IME composes a longer word: typing then replaces the text
			run.Do("type " + I + "input ab");
			// Host.Composition stands for text still being composed by the IME while the field's
			// text is changed under it.
			Host.Composition = "gana";
			run.Do("wait 0.1");
			run.Find(I + "input").GetComponent<UIInput>().text = "xy";
			Host.Composition = string.Empty;
			run.Do("wait 0.1", "key Z", "key Return");
			// Only "z" is submitted: neither "ab" nor "xy" remains, and key Z arrives as
			// lowercase.
			Assert.Contains("input submitted: z", Log(run));
		}
	}

	[Fact]
	public void FileWindowStartsInTheLastFolderAndOpensAndSaves()
	{
		string xml = Path.GetFullPath(Path.Combine(Application.dataPath, "../ExternalXml"));
		// Preferences go to a file in the temp folder, so the saved folder below does not touch
		// the machine's usual preferences.
		Host.PlayerPrefsPath = Path.Combine(Path.GetTempPath(), "rplus-test-prefs.txt");
		PlayerPrefs.SetString("dialogPathKey", xml);  // as GUIMainBase keeps the last folder
		PlayerPrefs.Save();
		using (SceneRun run = new SceneRun(ControlsScene.Build, true).Do("wait 0.5", "click Controls/tabs/dialogsTab", "click " + D + "openFileButton", "wait 0.2"))
		{
			const string F = "Controls/fileWindow/";
			string screen = run.Screen;
			Assert.Contains("pathLabel: " + xml, screen);
			// Row 5 is expected to list XL430-W250.xml, and drive row 0 is the root "/".
			Assert.Contains("fileList#5/column1: XL430-W250.xml", screen);
			Assert.Contains("driveList#0/column1: / (picked)", screen);
			run.Do("click " + F + "fileList#0", "wait 0.2");
			Assert.Contains("column1: ExternalBin", run.Screen);
			// Row 0 goes up a level: the path becomes the parent folder and ExternalBin appears.
			Assert.Contains("pathLabel: " + Path.GetDirectoryName(xml), run.Screen);
			// Prev, next, prev walks the folder history back to the xml folder before row 5 is
			// opened with OK.
			run.Do("click " + F + "prev", "wait 0.2", "click " + F + "next", "wait 0.2", "click " + F + "prev", "wait 0.2", "click " + F + "fileList#5", "click " + F + "okButton");
			Assert.Contains("open " + Path.Combine(xml, "XL430-W250.xml"), Log(run));
			run.Do("click " + D + "saveFileButton", "type " + F + "textEditor mine", "click " + F + "okButton");
			// The typed name "mine" is saved with ".xml" added, in the current folder.
			Assert.Contains("save " + Path.Combine(xml, "mine.xml"), Log(run));
		}
	}

	[Fact]
	public void DialogsMenuRadioValueToastAndProgress()
	{
		using (SceneRun run = Run("dialogs"))
		{
			const string M = "Controls/menuRoot/contextMenuWindow/";
			run.Do("click " + D + "contextMenuButton", "wait 0.2");
			Assert.Contains("menuList#1/column0: Paste (disabled)", run.Screen);
			// Clicking the disabled Paste item leaves the menu open; Delete runs, is logged and
			// closes it.
			run.Do("click " + M + "menuList#1");
			Assert.True(run.Find(M.TrimEnd('/')).GetComponent<Window>().IsOpened);
			run.Do("click " + M + "menuList#2");
			Assert.Contains("menu Delete", Log(run));
			Assert.False(run.Find(M.TrimEnd('/')).GetComponent<Window>().IsOpened);

			// Return on a prompt whose OK is disabled presses nothing, nor the OK of the radio window beneath
			run.Do("click " + D + "radioButton", "click Controls/radioWindow/radioButtons2", "click " + D + "promptButton",
				"call Controls/promptWindow/okButton set_IsEnabled False", "key Return");
			Assert.True(run.Find("Controls/promptWindow").GetComponent<Window>().IsOpened && run.Find("Controls/radioWindow").GetComponent<Window>().IsOpened);
			run.Do("click Controls/promptWindow/cancelButton", "click Controls/radioWindow/okButton");
			// The radio choice picked before the prompt is still what OK reports, "Large".
			Assert.Contains("radio Large", Log(run));
			run.Do("click " + D + "valueInputButton", "type Controls/valueInputWindow/numericInput 7x", "key Return", "wait 0.1");
			// "7x" is taken as 7, and Return also closes the value window.
			Assert.Contains("value 7", Log(run));
			Assert.False(run.Find("Controls/valueInputWindow").GetComponent<Window>().IsOpened);
			run.Do("click " + D + "toastButton", "click " + D + "progressButton");
			Assert.Contains("[Controls/toastWindow]\n  label: Saved", run.Screen.Replace("\r", ""));
			Assert.Contains("contentLabel: Please wait", run.Screen);
			run.Do("wait 1.2");
			// After 1.2 s the progress dialog's text is gone from the screen.
			Assert.DoesNotContain("Please wait", run.Screen);
		}
	}

	[Fact]
	public void TabsButtonsLocalButtonsTooltipAndLoggers()
	{
		using (SceneRun run = Run("buttons"))
		{
			// While the buttons tab is shown, the lists window is closed.
			Assert.False(run.Find("Controls/listsWindow").GetComponent<Window>().IsOpened);
			Assert.Contains("logger/list#2/column0: ASSERT", run.Screen); // the logger's demo lines
			run.Do("click " + B + "foldUpTabs/foldTab1");
			Assert.Contains("titleText: Folding part 2", run.Screen);
			Assert.Contains("titleText: Page 2", run.Screen);
			run.Do("click " + B + "foldUpTabs/foldTab1");
			// A second click on the same fold tab folds the part away again.
			Assert.DoesNotContain("Folding part 2", run.Screen);
			run.Do("click " + B + "selectButton", "rclick " + B + "selectButton", "click " + B + "toggleButton", "click " + B + "hoverLocalButton");
			// None of these four clicks reaches the root handler, so no "root" line is logged yet.
			Assert.DoesNotContain("root", Log(run));
			run.Do("click " + B + "pressLocalButton", "hover " + B + "tooltipButton", "wait 1.1");
			// Events are logged in the order they happen: click and right-click select the two
			// states, then the toggle, then the root's press and click from the press-local
			// button.
			Assert.Contains("select Selected1\nselect Selected2\ntoggle on\nroot pressed\nroot clicked", Log(run));
			Assert.Contains("(tooltip) A tooltip", run.Screen);
			// the loggers show the events
			Assert.Contains("column2: toggle on", run.Screen);
			Assert.Contains("logger2: select Selected1", run.Screen);
			// a disabled select button keeps its state and reports nothing
			UISelectButton select = run.Find(B + "selectButton").GetComponent<UISelectButton>();
			string log = Log(run);
			select.IsEnabled = false;
			run.Do("click " + B + "selectButton");
			Assert.Equal(SelectedState.Selected2, select.SelectedState);
			// The log text must be unchanged, proving the disabled click logged nothing.
			Assert.Equal(log, Log(run));
		}
	}

	// The rules the controls rest on.

	[Fact]
	public void UndoBufferDropsTheRedoTailAfterTheIndex()
	{
		UndoRedoBuffer buffer = new UndoRedoBuffer();
		buffer.Add("a");
		buffer.Add("b");
		buffer.Add("a");
		// Trace: after a, b, a, Undo steps back one entry and returns "b".
		Assert.Equal("b", buffer.Undo());
		buffer.Add("c");
		// Adding "c" after an undo drops the redo tail, so nothing is left to redo.
		Assert.False(buffer.CanRedo);
		Assert.Equal("b", buffer.Undo());
		Assert.Equal("a", buffer.Undo());
		// Two undos reach the first entry "a", and no further undo is possible.
		Assert.False(buffer.CanUndo);
		Assert.Equal("b", buffer.Redo());
	}

	[Fact]
	public void CopiedRowsKeepTheirFormatAndTypesUndoRedoAndAnotherFormatIsRefused()
	{
		using (SceneRun run = Run("lists"))
		{
			run.Do("click " + L + "insertList#4", "key LeftControl+C");
			string copied = ClipboardHelper.GetText();
			// Copied text starts with the list's name, then one type(@)value line per cell; the
			// row ends with an empty "(@)" cell for its null column and a blank line.
			Assert.StartsWith("insertList\nSystem.Int32(@)4\nSystem.String(@)", copied);
			Assert.EndsWith("\n(@)\n\n", copied);
			// Pasting twice at row 0 puts a copy of row 4 at index 1, with its Int32 and null
			// cells kept.
			run.Do("click " + L + "insertList#0", "key LeftControl+V", "click " + L + "insertList#0", "key LeftControl+V", "wait 0.2");
			UIList3 list = run.Find(L + "insertList").GetComponent<UIList3>();
			Assert.Equal(4, list.items[1].GetData<int>(0));
			Assert.Null(list.items[1].GetData<object>(3));
			UICommonButton undo = run.Find(L + "undoButton").GetComponent<UICommonButton>(), redo = run.Find(L + "redoButton").GetComponent<UICommonButton>();
			Assert.True(undo.IsEnabled && !redo.IsEnabled);
			run.Do("key LeftControl+Z");
			Assert.True(!undo.IsEnabled && redo.IsEnabled);
			// Ctrl+Shift+Z is redo, restoring the state before the undo.
			run.Do("hold LeftControl", "hold LeftShift", "key Z", "release LeftShift", "release LeftControl");
			Assert.True(undo.IsEnabled && !redo.IsEnabled);

			ClipboardHelper.SetText("other\nSystem.Int32(@)1\n\n");
			run.Do("key LeftControl+V", "wait 0.1");
			Assert.Contains("The copied data does not match this list.", run.Screen);
			// 52 is the count after the two pastes above, so the paste from list "other" added
			// nothing.
			Assert.Equal(52, list.ItemCount);
		}
	}

	[Fact]
	public void MultiPickRangesGoBothWaysToggleAndResetPastADisabledRow()
	{
		using (SceneRun run = Run("lists"))
		{
			UIList3 list = run.Find(L + "list").GetComponent<UIList3>();
			run.Do("click " + L + "list#4", "hold LeftShift", "click " + L + "list#1");
			// A Shift range from 4 up to 1 is picked in walking order, 4, 3, 2, 1.
			Assert.Equal(new[] { 4, 3, 2, 1 }, list.PickedIndexes.ToArray());
			run.Do("key DownArrow", "release LeftShift");
			// Shift+Down shrinks the range from the far end, dropping 1.
			Assert.Equal(new[] { 4, 3, 2 }, list.PickedIndexes.ToArray());
			run.Do("hold LeftControl", "click " + L + "list#3", "click " + L + "list#0", "release LeftControl");
			// Ctrl-click unpicks 3, which was picked, and adds 0.
			Assert.Equal(new[] { 4, 2, 0 }, list.PickedIndexes.ToArray());
			run.Do("key LeftControl+DownArrow", "wait 0.2");
			// Ctrl+Down jumps to the last row, 49, and picks only it.
			Assert.Equal(new[] { 49 }, list.PickedIndexes.ToArray());

			// a list that reports only the last pick: a reset leaves a disabled row picked and returns
			list.useLastPickEvent = true;
			run.Do("key LeftControl+UpArrow", "wait 0.2");
			run.Do("click " + L + "list#1", "hold LeftShift", "click " + L + "list#3", "release LeftShift");
			Assert.Equal(3, list.PickedItems.Count);
			list.items[2].IsEnabled = false;
			// The reset runs on a background thread joined with a 2-second limit, so a reset that
			// never returns fails the test instead of hanging it.
			Thread reset = new Thread(list.ResetPickedItems) { IsBackground = true };
			reset.Start();
			Assert.True(reset.Join(2000));
			// After the reset only the disabled row 2 remains picked.
			Assert.Equal(new[] { 2 }, list.PickedIndexes.ToArray());
		}
	}

	[Fact]
	public void AngleSliderConvertsLimitsAndShowsTheUnitItIsSetTo()
	{
		using (SceneRun run = Run("values"))
		{
			const string N = V + "angleSlider/numericInput", S = V + "angleSlider/_subValue";
			run.Do("click " + V + "plus90Button");
			// From 512, the 0-degree point, +90 degrees adds 256 steps: 768.
			Assert.Equal("768", Text(run, S));
			// selecting the typed value and leaving it keeps the angle (its label has the unit); Escape drops what was typed
			run.Do("click " + N, "key Return");
			Assert.Equal("768", Text(run, S));
			run.Do("type " + N + " 45", "key Escape");
			Assert.Equal("90.00 (degrees)", Text(run, N + "/label"));
			run.Do("type " + N + " 45", "key Return");
			// 45 degrees is 512 + 128 = 640.
			Assert.Equal("640", Text(run, S));
			run.Do("type " + N + " 200", "key Return");
			// 200 degrees wraps to -160.
			Assert.Equal("-160.00 (degrees)", Text(run, N + "/label"));
			run.Do("type " + N + " 180", "key Return");
			Assert.Equal("179.65 (degrees)", Text(run, N + "/label"));
			// 180 degrees clamps to the top step 1023, shown as (1023 - 512) × 360 / 1024 = 179.65
			// degrees.
			Assert.Equal("1023", Text(run, S));
			run.Do("click " + V + "bitsButton", "type " + N + " 2000", "key Return");
			// In bits mode, 2000 clamps to 1023.
			Assert.Equal("1023", Text(run, N + "/label"));
			run.Do("click " + V + "minButton");
			// The min button sets step 0, shown as -180 degrees.
			Assert.Equal("-180.00 (degrees)", Text(run, S));
			run.Do("type " + N + " 512", "key Return");
			Assert.Equal("0.00 (degrees)", Text(run, S));
			// back to degrees: the field shows degrees, and leaving it keeps the angle
			run.Do("click " + V + "bitsButton");
			Assert.Equal("0.00 (degrees)", Text(run, N + "/label"));
			run.Do("click " + N, "key Return");
			Assert.Equal("512", Text(run, S));

			run.Do("scroll " + V + "sliderRound 0.5");
			// Scrolling the round slider must leave a value in its label.
			Assert.NotEqual(string.Empty, Text(run, V + "sliderRound/numericInput/label"));
		}
	}

	[Fact]
	public void ValueControllerRoundsToItsFormatClampsToItsRangeAndCancels()
	{
		using (SceneRun run = Run("values"))
		{
			const string I = V + "valueController/_input";
			UIValueController.ControlValue value = run.Find(V + "valueController").GetComponent<UIValueController>().CtrlValue;
			run.Do("click " + V + "increaseButton", "scroll " + V + "valueController 0.1", "wait 0.1");
			// One button press plus one scroll notch gives 51.0mm, in the field's one-decimal
			// format.
			Assert.Equal("51.0mm", Text(run, I + "/label"));
			run.Do("type " + I + " 7", "key Escape", "wait 0.1");
			Assert.Equal("51.0mm", Text(run, I + "/label"));
			run.Do("type " + I + " 12.36", "key Return", "wait 0.1");
			// 12.36 rounds to 12.4 under the one-decimal format.
			Assert.Equal(12.4, value.Value);
			Assert.Equal("12.4mm", Text(run, I + "/label"));
			run.Do("type " + I + " 500", "key Return", "wait 0.1");
			// 500 clamps to the maximum, 100.
			Assert.Equal(100, value.Value);
			run.Do("type " + I + " 2-5", "key Return", "wait 0.1");
			// The malformed "2-5" ends as 0.
			Assert.Equal(0, value.Value);
			run.Do("click " + V + "decreaseButton");
			// Decreasing at 0 stays at 0.
			Assert.Equal(0, value.Value);
			// a new format with more decimals takes the value as given
			run.Do("call " + V + "valueController Initialize 0 100 1.25 0.01 0.00 mm", "wait 0.1");
			// With the two-decimal format 0.00, 1.25 stays 1.25 instead of being rounded to one
			// decimal.
			Assert.Equal(1.25, value.Value);
		}
	}
}
