/*
 * The top frame opens and closes through the base window on computers. On mobile it slides
 * vertically in a coroutine between openPosition and a closed position that is shifted for the
 * screen height. Open and Close start Animation or restart it in the other direction; animator
 * holds the running coroutine and is null when idle. On mobile, a main-tab handler shows the panel
 * buttons and hides the logo on tab 1, and on any other tab it reverts them and opens the frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TopFrameWindow : MainWindowBase
{
	public UITexture logo;
	public UICommonButton openPanelButton;
	public UICommonButton closePanelButton;
	public UICommonButton dimButton;
	
	public Vector3 openPosition;
	public Vector3 closePosition;
	
	private IEnumerator animator;
	
	public Vector3 OpenedPosition
	{
		get { return openPosition; }
	}
	public Vector3 ClosedPosition
	{
		get
		{
			//scale 기준 768, 안드로이드는 Resize UIRoot.cs 에서 Return 처리하지 않는 문제가 있어 위친 조정
			float screenHeightScale = UIRoot.list[0].manualHeight - 768;	
			return new Vector3 (closePosition.x, closePosition.y - screenHeightScale, closePosition.z);
		}
	}
	
	public override void OnRegisterEvent ()
	{
		GUIMain.mainTab.onTab += (idx) =>
		{
			if(PlatformPluginsManager.IsMobile)
			{
				if(idx == 1)
				{
					openPanelButton.SetActive(true);
					if(closePanelButton != null) closePanelButton.SetActive(true);
					dimButton.SetActive(true);
					logo.enabled = false;
				}
				else
				{
					openPanelButton.SetActive(false);
					if(closePanelButton != null) closePanelButton.SetActive(false);
					dimButton.SetActive(false);
					logo.enabled = true;
					
					this.Open();
				}
			}
		};
	}
	

	public override void OnLoadData ()
	{
	}
	
	/// <summary>
	/// The direction is fixed from IsOpened when the coroutine starts. speed is the signed distance
	/// from start to goal. Each frame moves by Lerp(0, speed, dt*3), which equals speed*dt*3 with t
	/// clamped to 1. For example, speed -200 with dt 0.02 moves -12 per frame. The loop ends once y
	/// passes the goal, and the position is then snapped exactly onto it.
	/// </summary>
	private IEnumerator Animation()
	{
		var currentState = this.IsOpened;
		var opened = this.OpenedPosition;
		var closed = this.ClosedPosition;
		
		var goal = currentState ? closed : opened;
		var notGoal = currentState ? opened : closed;
		var speed = goal.y - notGoal.y;
		
		while(true)
		{
			var delta = Mathf.Lerp(0, speed, RealDeltaTime.GetRealTimeDelta() * 3);
			CachedTransform.localPosition += Vector3.up * delta;
			
			// Opening stops on >= and closing stops on <=. This matches the motion only when
			// OpenedPosition.y lies above ClosedPosition.y.
			if(currentState == false && CachedTransform.localPosition.y >= goal.y)
				break;
			
			if(currentState == true && CachedTransform.localPosition.y <= goal.y)
				break;
			
			yield return null;
		}
		
		CachedTransform.localPosition = goal;
		
		// _isOpened flips only when the slide ends, so while the frame moves, IsOpened still
		// reports the state it started from.
		this._isOpened = !currentState;
		this.animator = null;
		
		yield break;
	}
	
	public override void Open ()
	{
		if(PlatformPluginsManager.IsComputer)
		{
			base.Open ();
		}
		else
		{
			// A slide starts only when the frame is idle and closed. If a close slide is running
			// (IsOpened is still true), it is stopped and _isOpened is forced to false, so the new
			// Animation heads toward the opened position from wherever the frame is.
			if(this.animator == null && this.IsOpened == false)
			{
				this.animator = Animation();
				StartCoroutine(animator);
			}
			else if(this.animator != null && this.IsOpened == true)
			{
				Debug.Log("already opened!");
				StopCoroutine(animator);
				
				this._isOpened = false;
				this.animator = Animation();
				StartCoroutine(animator);
			}
				
			// The frame's dim sprite becomes the current entry of the shared dim stack.
			if(dim != null)
				Window.dimStack.Current = dim;
		}
	}
	
	public override void Close ()
	{
		if(PlatformPluginsManager.IsComputer)
		{
			base.Close ();
		}
		else
		{
			// This mirrors Open. A slide starts when the frame is idle and open. A running open
			// slide (IsOpened still false) is reversed by forcing _isOpened to true and
			// restarting.
			if(this.animator == null)
			{
				if(this.IsOpened == true)
				{
					this.animator = Animation();
					StartCoroutine(animator);
				}
			}
			else
			{
				if(this.IsOpened == false)
				{
					Debug.Log("already closed!");
					StopCoroutine(animator);
					
					this._isOpened = true;
					this.animator = Animation();
					StartCoroutine(animator);
				}
			}
		
			// Dim sprites parented to this frame are dropped from the shared stack. The loop walks
			// backward so that removing an entry does not skip the one after it.
			List<UISprite> list = Window.dimStack.GetData();
			for(int i = list.Count - 1; i >= 0; --i)
			{
				if(list[i].CachedTransform.parent == this.CachedTransform)
					list.Remove(list[i]);
			}
		}
	}
}
