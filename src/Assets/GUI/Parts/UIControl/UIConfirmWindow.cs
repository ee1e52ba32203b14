/*
 * Confirm window that closes and reopens if Open is called while open, then gives the OK button
 * key focus.
 */
using UnityEngine;

public class UIConfirmWindow : Window
{
	public UITextViewer textViewer;
	

	public override void Open ()
	{
		if (IsOpened)
		{
			Close();
		}
		base.Open ();
		
		okButton.KeyFocus();
	}
}
