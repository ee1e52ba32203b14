/*
 * Keeps the UI tied to a 1024x768 reference and reacts when the real screen size changes. Each
 * Update it compares the screen size with the last recorded one and, on a change, runs
 * onScreenResize. That handler, built in OnAwake, adjusts the reference height on mobile or widens
 * the window elsewhere, then resets every viewport and the focused text editor. OnAwake also
 * applies frame-rate and quality settings and makes the first size check, and OnStart closes the
 * block window opened during Awake after a short delay. A static newest-first text log, an FPS
 * counter and two resolution buttons are drawn in OnGUI when enabled.
 */
using UnityEngine;
using System.Collections;
using System;

public class ScreenResolution : SingletonBase<ScreenResolution>
{
	public bool fpsView = true;
	public bool logger = false;

	public UIRoot rootUI;
	public UICamera cameraUI;
	public Window blockWindow;

    /// <summary>
    /// Reference UI size; its ratio fixes _miniumRatio, and on narrow mobile screens its y is
    /// raised at run time, so SceneSize can differ from the serialized value.
    /// </summary>
    [SerializeField] private Vector2 _resolutionSize = new Vector2(1024f, 768f);
    private float _miniumRatio;

    private Rect _framePerSecondRect = new Rect(0f, 0f, 100f, 30f);

   private float _framePerSeconds = 0.0f;

   /// <summary>
   /// Copied from the instance's logger flag in OnAwake; while false, the Log setter drops writes
   /// and the getter returns an empty string.
   /// </summary>
   private static bool isLogging;
   public static string Log
   {
       get { return isLogging ? logBuilder.ToString() : string.Empty; }
       set
       {
           if (isLogging)
           {
               value = string.Format("{0} : {1}\n", DateTime.Now.ToString(), value);
               // Entries go to the front, so trimming to max characters at the tail drops the
               // oldest lines first; for example, a 520-character log loses its last 20
               // characters.
               logBuilder.Insert(0, value);
               if (logBuilder.Length > max)
               {
                   logBuilder = logBuilder.Remove(max, logBuilder.Length - max);
               }
           }
       }
   }
   private static System.Text.StringBuilder logBuilder = new System.Text.StringBuilder();
   protected static int max = 500;

   public Action onScreenResize;

   /// <summary>
   /// Last size seen by _UpdateScreenSize; both start at zero, so the first check in OnAwake
   /// normally counts as a resize and runs onScreenResize.
   /// </summary>
   private int lastScreenWidth;
   private int lastScreenHeight;

   protected Rect _LoggerRect
   {
       get { return new Rect(0f, lastScreenHeight - 100f, lastScreenWidth, 100f); }
   }

   public static Vector2 SceneSize
   {
       get { return Instance._resolutionSize; }
   }
	
	public static Vector2 RealScreenSize
	{
		get
		{
			return new Vector2(Screen.width, Screen.height);
		}
	}

   	public static Vector2 VirtualScreenSize
	{
		// Real size expressed in units of a 768-pixel-high screen; for example, 1536x1152 has
		// HeightScale 1.5 and gives 1024x768.
		get { return RealScreenSize / HeightScale; }
	}

	public static Vector2 LastScreenPosition
	{
		get
		{
			// Touch position relative to the screen centre; it is divided by HeightScale only when
			// the first UIRoot's active height is 768 or less, and is otherwise left in real
			// pixels.
			if (UIRoot.list[0].activeHeight > 768)
			{
				return UICamera.lastTouchPosition - RealScreenSize * 0.5f;
			}
			else
			{
				return (UICamera.lastTouchPosition - RealScreenSize * 0.5f) / HeightScale;
			}
		}
	}

   public static float HeightScale
   {
       get
       {
           return (RealScreenSize.y / 768f);
       }
   }

   /// <summary>
   /// 서로 다른 해상도에 대한 간단한 시뮬레이션을 가능하게 합니다.
   /// </summary>
   protected override void OnAwake()
   {
	   if (PlatformPluginsManager.IsComputer)
	   {
		   Screen.SetResolution(1024, 768, false);
	   }

	   // The block window stays open from here until CloseBlockWindow runs in OnStart.
	   OpenBlockWindow();
	   
       isLogging = logger;

       base.OnAwake();

		// Captured copy of the serialized size; the resize handler always recalculates from it, so
		// repeated resizes do not compound the changes to _resolutionSize.
		Vector2 startResolutionSize = _resolutionSize;

       _miniumRatio = startResolutionSize.x / startResolutionSize.y;

       // The delegate is reset so this handler becomes its first subscriber; handlers added before
       // this point are dropped.
       onScreenResize = null;
       onScreenResize += () =>
       {
           if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
           {
               float currentWidthRatioHeight = (float)Screen.width / (float)Screen.height;
               // Narrow means a lower width-to-height ratio than the reference; 1024x768 gives
               // 1.333, so a 1080x1920 screen at 0.5625 counts as narrow.
               bool isNarrowScreen = _miniumRatio > currentWidthRatioHeight;
               if (isNarrowScreen == true)
               {
                   // Keeps the reference width and scales the height to the screen's aspect: for
                   // 750x1334, scaleFactor = 1024/750 ≈ 1.365 and the height becomes about 1821,
                   // which is also written to the root's manual height.
                   float scaleFactor = startResolutionSize.x/Screen.width;
                   _resolutionSize.x = startResolutionSize.x;
                   _resolutionSize.y = Screen.height*scaleFactor;
				   rootUI.manualHeight = (int)_resolutionSize.y;
				   Debug.LogWarning("isNarrowScreen _resolutionSize : " + startResolutionSize + " : " + _resolutionSize + ":" + scaleFactor);
               }
               else
               {
                   _resolutionSize.x = startResolutionSize.x;
                   _resolutionSize.y = startResolutionSize.y;
				   rootUI.manualHeight = (int)startResolutionSize.y;
			   }
           }
           else
           {
               // Outside mobile, a window narrower than its height times the reference ratio is
               // widened; for example, height 900 gives a minimum width of 1200, so an 1100-wide
               // window is set to 1200x900.
               int realWidth = Mathf.RoundToInt(Screen.height * _miniumRatio);
               if((float)Screen.width < realWidth)
               {
                   Debug.Log("Resize Screen (Minimum Width)");
                   Screen.SetResolution(realWidth, Screen.height, false);
               }
               else
               {
                   Debug.Log("Resize Screen");
               }
           }

           // Every viewport is reset after the size work, so each one picks up the new dimensions.
           for (int i = 0, cnt = SingletonBase<ViewPortRoot>.Instance._viewPorts.Count; i < cnt; ++i)
           {
               SingletonBase<ViewPortRoot>.Instance._viewPorts[i].Reset();
           }

           if (UITextEditor.FocusedTextEditor != null)
           {
               UITextEditor.FocusedTextEditor.UpdateSize();
           }

           Debug.Log(Screen.width + ", " + Screen.height);
           Log = Screen.width + ", " + Screen.height;
		};

	   // Settings are applied first, then the size is checked once, which runs the handler built
	   // above.
	   FirstInitialize();
	   _UpdateScreenSize();
    }

	private static void FirstInitialize()
	{
		// Turns vsync on at every frame, targets 60 fps and forces quality level 0, logging the
		// values before and after.
		QualitySettings.vSyncCount = 1;
		Application.targetFrameRate = 60;
		Debug.Log("[Initialize 1] vSync & TargetFrameRate : " + QualitySettings.vSyncCount + ", " + Application.targetFrameRate);

		int beforeQualityLevel = QualitySettings.GetQualityLevel();
		int afterQualityLevel = beforeQualityLevel;
		if (beforeQualityLevel != 0)
		{
			QualitySettings.SetQualityLevel(0);
			afterQualityLevel = QualitySettings.GetQualityLevel();
		}
		Debug.Log("[Initialize 1] Before Quality Level : " + beforeQualityLevel + " => After Quality Level : " +
				  afterQualityLevel);

		Debug.Log("[Initialize 1] Screen & DPI 1 : " + Screen.width + ", " + Screen.height + " : " + Screen.dpi);

		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			if (Screen.height > 768)
			{
				// On mobile, screens taller than 768 are rendered 768 high at the same aspect; for
				// example, 2436x1125 becomes 1663x768.
				int width = Mathf.RoundToInt(((float)Screen.width / (float)Screen.height) * 768f);
				int height = 768;
				Screen.SetResolution(width, height, false);
			}
			Debug.Log("[Initialize 1] Screen & DPI 2 : " + Screen.width + ", " + Screen.height + " : " + Screen.dpi);
		}
	}

	protected override void OnStart ()
	{
		base.OnStart ();
		Resources.UnloadUnusedAssets();
		CloseBlockWindow();
	}

	public void OpenBlockWindow()
	{
		if (blockWindow != null)
		{
			blockWindow.Open();
		}
	}

	public void CloseBlockWindow()
	{
		StartCoroutine(CloseBlockWindowAsync());
	}

	private IEnumerator CloseBlockWindowAsync()
	{
		// The block window stays up for 0.2 seconds after Start.
		yield return new WaitForSeconds(0.2f);
		
		if (blockWindow != null)
		{
			blockWindow.Close();
		}
	}

   protected override void OnUpdate()
   {
       base.OnUpdate();
       if (fpsView)
       {
           // Instantaneous rate taken from the last frame's duration, not an average; 16.7 ms
           // gives about 60.
           _framePerSeconds = 1f/Time.deltaTime;
       }
		
		// Checked every frame; onScreenResize fires only on frames where the size differs from the
		// one last recorded.
		_UpdateScreenSize();
   }

   protected void OnGUI()
   {
		if (fpsView)
		{
			GUI.color = Color.red;
			GUI.skin.label.fontSize = 30;
			GUI.Label(_framePerSecondRect, _framePerSeconds.ToString());
		}

       if (logger)
       {
		    GUI.color = Color.white;
		    GUI.skin.textArea.fontSize = 20;
		    GUI.Label(_LoggerRect, Log, GUI.skin.textArea);

           // These debug buttons scale the window by 1.2 or 0.8, which then triggers the resize
           // handler on a later Update.
           if (GUI.Button(new Rect(0f, 0f, Screen.width * 0.2f, Screen.height * 0.1f), "High"))
           {
               Screen.SetResolution((int) (Screen.width * 1.2f), (int) (Screen.height * 1.2f), false);
           }

           if (GUI.Button(new Rect(0f, Screen.height*0.1f, Screen.width*0.2f, Screen.height*0.1f), "Low"))
           {
               Screen.SetResolution((int)(Screen.width * 0.8f), (int)(Screen.height * 0.8f), false);
           }
       }
   }

   private void _UpdateScreenSize()
   {
       if (lastScreenWidth != Screen.width || lastScreenHeight != Screen.height)
       {
           lastScreenWidth = Screen.width;
           lastScreenHeight = Screen.height;

           if (onScreenResize != null)
           {
               onScreenResize();
           }
       }
   }
}
