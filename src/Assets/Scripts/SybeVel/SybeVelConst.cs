/*
 * Keeps shared UI state for an NGUI scene: the current screen size, the UI root and its camera,
 * and enums used by the UI code. PollScreenSize compares the UI camera's pixel size with the
 * stored ScreenSize. When they differ, it stores the new size and calls BroadcastChangeResolution,
 * which records the time and broadcasts OnChangeResolution, a name RNguiBase declares as a virtual
 * hook.
 */
using UnityEngine;

namespace SybeVel
{
    public static class Const
    {
        public static Vector2 NAN_VECTOR2 = new Vector2(float.NaN, float.NaN);
        public static Vector3 NAN_VECTOR3 = new Vector3(float.NaN, float.NaN, float.NaN);

        private static Camera _uiCamera;

        public static float changingResolutionTime = -1f;

        /// <summary>
        /// Divides by ScreenSize.y, so before the first PollScreenSize call sets a size the result
        /// is 0/0, which gives NaN.
        /// </summary>
        public static float ScreenRatio
        {
            get
            {
                return ScreenSize.x / ScreenSize.y;
            }
        }

        /// <summary>
        /// Uses the first root NGUI has registered and otherwise searches the scene; that search
        /// returns null when no UIRoot exists.
        /// </summary>
        public static UIRoot Root
        {
            get
            {
                if (UIRoot.list.Count > 0)
                    return UIRoot.list[0];
                else
                    return UnityEngine.Object.FindObjectOfType(typeof(UIRoot)) as UIRoot;
            }
        }

        public static Vector2 ScreenSize { get; private set; }

        private const float _inverse300 = 0.0033333334f;
        private const float _inverse360 = 0.0027777778f;

        /// <summary>
        /// The first call seeds ScreenSize with defaultResolution. If the camera already matches it
        /// (1280x720 against 1280x720), nothing is broadcast. A later camera size of 1920x1080
        /// differs, replaces ScreenSize and triggers the broadcast.
        /// </summary>
        public static void PollScreenSize(Vector2 defaultResolution)
        {
            float w = UiCamera.pixelRect.width;
            float h = UiCamera.pixelRect.height;

            if (ScreenSize == Vector2.zero)
            {
                ScreenSize = defaultResolution;
            }

            if (w != ScreenSize.x || h != ScreenSize.y)
            {
                ScreenSize = new Vector2(w, h);

                BroadcastChangeResolution();

                Debug.Log("ScreenSize : " + ScreenSize);
            }
        }

        public static void BroadcastChangeResolution()
        {
            // Outside play mode nothing is recorded or broadcast, so changingResolutionTime keeps
            // its last value, which is -1 until the first broadcast.
            if (Application.isPlaying)
            {
                changingResolutionTime = Time.time;
                UIRoot.Broadcast("OnChangeResolution");
            }
        }

        #region UI For NGUI

        public enum UILayer
        {
            None = 0,
            GUI2DMain = 10,
            GUI2DSub = 11,
        }

        public enum DialogType
        {
            None,
            Alert,
            Confirm,
            ConfirmParam,
            PromptText,
            PromptInt,
        }

        /// <summary>
        /// The camera is found once from the layer of the root's GameObject and then cached.
        /// Unity's == treats a destroyed camera as null, so a destroyed camera is looked up again.
        /// </summary>
        public static Camera UiCamera
        {
            get
            {
                if (_uiCamera == null)
                {
                    _uiCamera = NGUITools.FindCameraForLayer(Root.CachedGameObject.layer);
                }
                return _uiCamera;
            }
        }

        #endregion UI for NGUI

        public enum ExpressionType
        {
            Degree,
            Bits,

        }

        public enum SelectedStateType
        {
            Deselected,
            Selected,
        }
    }
}
