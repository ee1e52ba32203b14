/*
 * Lets the user pick a set of baud rates through three preset toggles and one toggle button per
 * rate, and keeps the presets and the per-rate buttons in line with each other. Choosing a preset
 * rewrites the per-rate buttons. Any change to a per-rate button runs UpdateState, which works out
 * which preset fits the new selection. Open enables only the rates allowed for the current
 * connection type and restores the last saved selection. CheckValid and GetBaudrate read back only
 * buttons that are both enabled and checked.
 */
using UnityEngine;
using System.Collections.Generic;

public class DialogBaudrateWindow : DialogFunctionWindow
{
	protected BluetoothBase Bluetooth { get { return PlatformPluginsManager.bluetooth; } }
	public UIToggleButton basicOption;
	public UIToggleButton advancedOption;
	public UIToggleButton customOption;
	/// <summary>
	/// Indexed by BaudrateV2Type value cast to int, so button i stands for rate (BaudrateV2Type)i.
	/// </summary>
	public UIToggleButton[] baudrateButtons;

	/// <summary>
	/// Preset rate sets. UpdateState matches a selection by checked count first, so the basic set
	/// would win if both sets had the same length.
	/// </summary>
	BaudrateV2Type[] basicBaudrates = new BaudrateV2Type[]
	{
		BaudrateV2Type.BPS57600,
		BaudrateV2Type.BPS1000000
	};

	BaudrateV2Type[] advancedBaudrates = new BaudrateV2Type[]
	{
		BaudrateV2Type.BPS57600,
		BaudrateV2Type.BPS1000000,
		BaudrateV2Type.BPS2000000,
		BaudrateV2Type.BPS3000000,
		BaudrateV2Type.BPS4000000,
		BaudrateV2Type.BPS4500000
	};

	public override void OnRegisterEvent()
	{
		base.OnRegisterEvent();
		basicOption.onCheck = (isChecked) =>
		{
			if (isChecked)
			{
				advancedOption.CheckIgnoreCallback(false);
				customOption.CheckIgnoreCallback(false);
				// Clears every rate first, so only the preset's rates remain checked.
				CheckAll(false);
				for (int i = 0; i < basicBaudrates.Length; i++)
				{
					baudrateButtons[(int)(basicBaudrates[i])].IsChecked = true;
				}
			}
			else
			{
				CheckAll(false);
			}
		};

		advancedOption.onCheck = (isChecked) =>
		{
			if (isChecked)
			{
				basicOption.CheckIgnoreCallback(false);
				customOption.CheckIgnoreCallback(false);
				CheckAll(false);
				for (int i = 0; i < advancedBaudrates.Length; i++)
				{
					baudrateButtons[(int)(advancedBaudrates[i])].IsChecked = true;
				}
			}
			else
			{
				CheckAll(false);
			}
		};

		customOption.onCheck = (isChecked) =>
		{
			if (isChecked)
			{
				basicOption.CheckIgnoreCallback(false);
				advancedOption.CheckIgnoreCallback(false);
				// Custom starts from every rate checked, and the user then unchecks the ones they
				// don't want.
				CheckAll(true);
			}
			else
			{
				CheckAll(false);
			}
		};

		for (int i = 0; i < baudrateButtons.Length; i++)
		{
			baudrateButtons[i].onCheck = (isChecked) =>
			{
				UpdateState();
			};
		}
	}

	/// <summary>
	/// Picks the preset toggle that fits the current selection. Example: if only 57600 and 1000000
	/// are checked, the count is 2, which equals basicBaudrates.Length, and both are basic rates,
	/// so Basic is checked. Those two plus 2M, 3M, 4M and 4.5M give a count of 6 and Advanced. Any
	/// other selection, including none, checks Custom.
	/// </summary>
	private void UpdateState()
	{
		int checkCount = 0;
		bool basicOpt = false;
		bool advancedOpt = false;
		for (int i = 0; i < baudrateButtons.Length; i++)
		{
			if (baudrateButtons[i].IsChecked)
				checkCount++;
		}
		if (checkCount == basicBaudrates.Length)
		{
			basicOpt = true;
			for (int i = 0; i < basicBaudrates.Length; i++)
			{
				if (baudrateButtons[(int)(basicBaudrates[i])].IsChecked == false)
				{
					basicOpt = false;
					break;
				}
			}
		}
		else if (checkCount == advancedBaudrates.Length)
		{
			advancedOpt = true;
			for (int i = 0; i < advancedBaudrates.Length; i++)
			{
				if (baudrateButtons[(int)(advancedBaudrates[i])].IsChecked == false)
				{
					advancedOpt = false;
					break;
				}
			}
		}
		if (basicOpt)
		{
			basicOption.CheckIgnoreCallback(true);
			advancedOption.CheckIgnoreCallback(false);
			customOption.CheckIgnoreCallback(false);
		}
		else if (advancedOpt)
		{
			basicOption.CheckIgnoreCallback(false);
			advancedOption.CheckIgnoreCallback(true);
			customOption.CheckIgnoreCallback(false);
		}
		else
		{
			basicOption.CheckIgnoreCallback(false);
			advancedOption.CheckIgnoreCallback(false);
			customOption.CheckIgnoreCallback(true);
		}
	}

	/// <summary>
	/// Touches indices 0 to 8 directly, so baudrateButtons needs at least nine entries.
	/// </summary>
	private void CheckAll(bool isChecked)
	{
		baudrateButtons[0].CheckIgnoreCallback(isChecked);
		baudrateButtons[1].CheckIgnoreCallback(isChecked);
		baudrateButtons[2].CheckIgnoreCallback(isChecked);
		baudrateButtons[3].CheckIgnoreCallback(isChecked);
		baudrateButtons[4].CheckIgnoreCallback(isChecked);
		baudrateButtons[5].CheckIgnoreCallback(isChecked);
		baudrateButtons[6].CheckIgnoreCallback(isChecked);
		baudrateButtons[7].CheckIgnoreCallback(isChecked);
		baudrateButtons[8].CheckIgnoreCallback(isChecked);
	}

	public override void Open()
	{
		base.Open();

		if (Application.isPlaying == false) return;

		// A button is enabled only if its rate appears in the mask for the current connection
		// type.
		BaudrateV2Type[] mask = Baudrate.GetDynamixelMask(Bluetooth.isMicroUSB, Bluetooth.isBluetoothSerial, Bluetooth.isFTDI_HL);
		for (int i = 0; i < baudrateButtons.Length; i++)
		{
			baudrateButtons[i].IsEnabled = System.Array.IndexOf(mask, (BaudrateV2Type)i) > -1;
		}
		// The saved value is a comma-separated list of button indices. Empty entries are skipped,
		// and every other entry must parse as an int within the button array's bounds.
		string baudratesString = Configuration.GetValue("baudrates");
		if (string.IsNullOrEmpty(baudratesString))
		{
			// With nothing saved, the Basic preset is selected by default.
			basicOption.IsChecked = true;
		}
		else
		{
			CheckAll(false);
			string[] baudrates = Tool.SplitComma(baudratesString);
			for (int i = 0; i < baudrates.Length; i++)
			{
				if (string.IsNullOrEmpty(baudrates[i])) continue;
				baudrateButtons[int.Parse(baudrates[i])].CheckIgnoreCallback(true);
			}
			// Sets the preset toggles to match the restored rates.
			UpdateState();
		}
	}

	/// <summary>
	/// Passes once at least one enabled rate is checked; a rate that is checked but disabled
	/// doesn't count.
	/// </summary>
	public override bool CheckValid()
	{
		for (int i = 0; i < baudrateButtons.Length; i++)
		{
			if (baudrateButtons[i].IsEnabled && baudrateButtons[i].IsChecked == true)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the enabled, checked rates in ascending index order, or an empty list if there are
	/// none.
	/// </summary>
	public List<BaudrateV2Type> GetBaudrate()
	{
		List<BaudrateV2Type> list = new List<BaudrateV2Type>();
		for (int i = 0; i < baudrateButtons.Length; i++)
		{
			if (baudrateButtons[i].IsEnabled)
			{
				if (baudrateButtons[i].IsChecked)
				{
					list.Add((BaudrateV2Type)i);
				}
			}
		}
		return list;
	}
}
