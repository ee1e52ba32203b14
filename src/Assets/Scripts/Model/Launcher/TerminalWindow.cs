/*
 * A launcher window whose Open and Update only defer to MainWindowBase.
 */
using UnityEngine;

public class TerminalWindow : MainWindowBase
{
	public override void Open ()
	{
		base.Open ();
	}
	
	protected override void Update ()
	{
		base.Update ();
	}
}
