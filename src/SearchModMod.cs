/*
 * A MelonLoader mod that opens a place-search window over the game's big map with Ctrl+F, filters
 * known areas by name, pinyin or initials, and moves the player's army to a chosen area.
 * OnInitializeMelon patches game and Unity methods through Harmony. The GameController.Update
 * postfix toggles the window and calls HandleInput each frame while it is open. The prefixes blank
 * movement keys, movement axes and the game's own key queries, and skip the GameController and
 * BigMapController updates, so the game does not react behind the window. Text reaches the shared
 * _searchBuffer either from Input.inputString in HandleInput or from an IMGUI text field drawn in
 * an OnGUI postfix, and every change rebuilds the pooled result rows through RefreshList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using MelonLoader;
using Il2Cpp;
using Il2CppInterop.Runtime;
using UnityEngine;
using UnityEngine.EventSystems;

[assembly: MelonInfo(typeof(SearchMod.SearchModMod), "SearchMod", "1.0.0", "SearchMod")]
[assembly: MelonGame]

namespace SearchMod
{
    public class SearchModMod : MelonMod
    {
        /// <summary>
        /// Assigned before any patch is applied, so the static Harmony methods below can reach the
        /// mod's instance state through it.
        /// </summary>
        public static SearchModMod Instance;

        // UGUI 搜索窗口
        private GameObject _uiRoot;
        /// <summary>
        /// Null until EnsureUGUI builds the window. Once built, its active state follows
        /// _showWindow in ToggleWindow.
        /// </summary>
        private GameObject _canvasRoot;
        private RectTransform _panelRect;
        private RectTransform _inputRect;
        private UnityEngine.UI.Text _inputText;
        private RectTransform _scrollAreaRect;
        private RectTransform _contentRect;
        private UnityEngine.Font _uiFont;

        /// <summary>
        /// Master switch read by every blocking prefix. While true, game updates, movement keys,
        /// movement axes and the game's key queries are all suppressed.
        /// </summary>
        private bool _showWindow = false;
        private float _scrollOffset = 0f;
        /// <summary>
        /// Set when a click lands in the input box and cleared by any other click or by closing. It
        /// gates text capture in HandleInput and drawing of the IMGUI field.
        /// </summary>
        private bool _isInputActive = false;

        // 搜索列表项
        private class SearchItem
        {
            /// <summary>
            /// One pooled result row. Area is reassigned on each RefreshList, and BtnTeleportRect
            /// is hit-tested against mouse clicks in HandleInput.
            /// </summary>
            public RectTransform Rect;
            public AreaData Area;
            public RectTransform BtnTeleportRect;
        }
        /// <summary>
        /// Rows are never destroyed. RefreshList hides them all, reuses them from index 0 and
        /// appends new rows only when there are more matches than rows.
        /// </summary>
        private readonly List<SearchItem> _items = new List<SearchItem>();

        // 搜索框
        private string _searchBuffer = "";

        // IMGUI 备用输入（游戏内文本框）
        internal const string InputControlName = "SearchMod_Input";
        /// <summary>
        /// Copy of _searchBuffer handed to GUI.TextField. A difference after the call means the
        /// field was edited, so every other writer of _searchBuffer updates this copy too.
        /// </summary>
        private string _imguiBuffer = "";
        /// <summary>
        /// Frame number and hook type of the last OnGUI draw, used to let only one of the two OnGUI
        /// postfixes draw per frame.
        /// </summary>
        private int _lastGuiFrame = -1;
        private Type _lastGuiHook;

        // 拖动状态
        private bool _scrollDragging;
        /// <summary>
        /// Mouse y and scroll offset captured at the press, so during a drag offset = start offset
        /// + vertical mouse travel.
        /// </summary>
        private float _scrollDragStartY;
        private float _scrollOffsetAtDragStart;
        private bool _windowDragging;
        /// <summary>
        /// Panel position and mouse position at the press. The panel moves by the mouse delta from
        /// that point.
        /// </summary>
        private Vector2 _windowDragStartPos;
        private Vector3 _windowDragMouseStart;

        // 保存游戏原始输入状态，避免破坏按钮/鼠标警告系统
        private static bool _origIgnoreAllEvents;
        /// <summary>
        /// The game's UICamera flags as they were before the window first suppressed them, valid
        /// only while _uiInputSuppressed is true.
        /// </summary>
        private static bool _origIgnoreControllerInput;
        private static bool _uiInputSuppressed;

        /// <summary>
        /// Each target is looked up by reflection and patched only when it is found, so an absent
        /// method is skipped without a message. An exception outside the inner try stops the
        /// remaining patches and is logged as an error. The Unity Input hooks have their own try,
        /// so their failure only warns and the OnGUI patches are still attempted.
        /// </summary>
        public override void OnInitializeMelon()
        {
            Instance = this;
            MelonLogger.Msg("Search Mod loading...");
            try
            {
                HarmonyLib.Harmony harmony = new HarmonyLib.Harmony("com.example.searchmod");

                // The prefix can skip the game's main update while the window is open. Harmony
                // runs postfixes even when a prefix skips the original, so the Ctrl+F check in the
                // postfix keeps working every frame.
                var mUpdate = typeof(Il2Cpp.GameController).GetMethod("Update");
                if (mUpdate != null)
                    harmony.Patch(mUpdate, 
                        new HarmonyMethod(typeof(SearchModMod).GetMethod("GameController_Update_Prefix")),
                        new HarmonyMethod(typeof(SearchModMod).GetMethod("GameController_Update_Postfix")));

                // GetKeyDown, GetKey and GetKeyUp of GlobalData all share one prefix that ignores
                // the key argument, so every key query through GlobalData reads false while the
                // window is open.
                var mGetKeyDown = typeof(Il2Cpp.GlobalData).GetMethod("GetKeyDown", new Type[] { typeof(UnityEngine.KeyCode) });
                if (mGetKeyDown != null)
                    harmony.Patch(mGetKeyDown, new HarmonyMethod(typeof(SearchModMod).GetMethod("GlobalData_GetKeyBool_Prefix")));

                var mGetKey = typeof(Il2Cpp.GlobalData).GetMethod("GetKey", new Type[] { typeof(UnityEngine.KeyCode) });
                if (mGetKey != null)
                    harmony.Patch(mGetKey, new HarmonyMethod(typeof(SearchModMod).GetMethod("GlobalData_GetKeyBool_Prefix")));

                var mGetKeyUp = typeof(Il2Cpp.GlobalData).GetMethod("GetKeyUp", new Type[] { typeof(UnityEngine.KeyCode) });
                if (mGetKeyUp != null)
                    harmony.Patch(mGetKeyUp, new HarmonyMethod(typeof(SearchModMod).GetMethod("GlobalData_GetKeyBool_Prefix")));
                // 拦截 BigMapController.Update，地图打开时完全禁用大地图控制
                var mBigMapUpdate = typeof(Il2Cpp.BigMapController).GetMethod("Update");
                if (mBigMapUpdate != null)
                    harmony.Patch(mBigMapUpdate,
                        new HarmonyMethod(typeof(SearchModMod).GetMethod("BigMapController_Update_Prefix")));

                // 拦截 Unity 输入系统，阻止方向键传到游戏（用于人物/地图移动）
                try
                {
                    // Patching UnityEngine.Input affects every caller, this mod included. Only
                    // WASD and the arrow keys are blocked, so the mod's own Ctrl, F and Backspace
                    // checks still pass. Typed text comes from inputString, which is not patched.
                    var unityInputType = typeof(UnityEngine.Input);
                    var mInpGetKey = unityInputType.GetMethod("GetKey", new Type[] { typeof(UnityEngine.KeyCode) });
                    if (mInpGetKey != null)
                        harmony.Patch(mInpGetKey, new HarmonyMethod(typeof(SearchModMod).GetMethod("UnityInput_GetKey_Prefix")));
                    var mInpGetKeyDown = unityInputType.GetMethod("GetKeyDown", new Type[] { typeof(UnityEngine.KeyCode) });
                    if (mInpGetKeyDown != null)
                        harmony.Patch(mInpGetKeyDown, new HarmonyMethod(typeof(SearchModMod).GetMethod("UnityInput_GetKey_Prefix")));
                    var mInpGetKeyUp = unityInputType.GetMethod("GetKeyUp", new Type[] { typeof(UnityEngine.KeyCode) });
                    if (mInpGetKeyUp != null)
                        harmony.Patch(mInpGetKeyUp, new HarmonyMethod(typeof(SearchModMod).GetMethod("UnityInput_GetKey_Prefix")));

                    // 拦截 GetAxis/GetAxisRaw 阻止游戏移动
                    var mGetAxis = unityInputType.GetMethod("GetAxis", new Type[] { typeof(string) });
                    if (mGetAxis != null)
                        harmony.Patch(mGetAxis, new HarmonyMethod(typeof(SearchModMod).GetMethod("UnityInput_GetAxis_Prefix")));
                    var mGetAxisRaw = unityInputType.GetMethod("GetAxisRaw", new Type[] { typeof(string) });
                    if (mGetAxisRaw != null)
                        harmony.Patch(mGetAxisRaw, new HarmonyMethod(typeof(SearchModMod).GetMethod("UnityInput_GetAxis_Prefix")));
                }
                catch (Exception ex)
                {
                    MelonLogger.Warning("Input hook failed: " + ex.Message);
                }

                // IMGUI 备用输入：CameraHolder.OnGUI（部分版本无 public 方法可 Patch）
                var mCameraHolderOnGUI = typeof(Il2Cpp.CameraHolder).GetMethod("OnGUI");
                if (mCameraHolderOnGUI != null)
                    harmony.Patch(mCameraHolderOnGUI, null,
                        new HarmonyMethod(typeof(SearchModMod).GetMethod("CameraHolder_OnGUI_Postfix")));

                var mUiInputOnGUI = typeof(Il2Cpp.UIInputOnGUI).GetMethod("OnGUI");
                if (mUiInputOnGUI != null)
                    harmony.Patch(mUiInputOnGUI, null,
                        new HarmonyMethod(typeof(SearchModMod).GetMethod("UIInputOnGUI_Postfix")));

                MelonLogger.Msg("Search Mod hooks applied.");
            }
            catch (Exception ex)
            {
                MelonLogger.Error("Load Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Draws the IMGUI field only while the window is open and the input box has focus.
        /// </summary>
        public static void CameraHolder_OnGUI_Postfix()
        {
            if (Instance == null || !Instance._showWindow || !Instance._isInputActive)
                return;
            Instance.DrawSearchInputOnGUI(typeof(Il2Cpp.CameraHolder));
        }

        public static void UIInputOnGUI_Postfix()
        {
            if (Instance == null || !Instance._showWindow || !Instance._isInputActive)
                return;
            Instance.DrawSearchInputOnGUI(typeof(Il2Cpp.UIInputOnGUI));
        }
        
        /// <summary>
        /// Returning false skips GameController.Update entirely while the window is open.
        /// </summary>
        public static bool GameController_Update_Prefix()
        {
            if (Instance != null && Instance._showWindow) return false;
            return true;
        }

        /// <summary>
        /// Skips the big map's own update so map panning or clicks do not act behind the window.
        /// </summary>
        public static bool BigMapController_Update_Prefix()
        {
            if (Instance != null && Instance._showWindow) return false;
            return true;
        }
        
        /// <summary>
        /// True for exactly eight keys: W, A, S, D and the four arrow keys.
        /// </summary>
        private static bool ShouldBlockKey(UnityEngine.KeyCode key)
        {
            return key == UnityEngine.KeyCode.W || key == UnityEngine.KeyCode.A
                || key == UnityEngine.KeyCode.S || key == UnityEngine.KeyCode.D
                || key == UnityEngine.KeyCode.UpArrow || key == UnityEngine.KeyCode.DownArrow
                || key == UnityEngine.KeyCode.LeftArrow || key == UnityEngine.KeyCode.RightArrow;
        }

        /// <summary>
        /// With the window open and a blocked key, __result is forced to false and the original is
        /// skipped, so callers see the key as not pressed. Any other key or a closed window runs
        /// the original unchanged.
        /// </summary>
        public static bool UnityInput_GetKey_Prefix(UnityEngine.KeyCode key, ref bool __result)
        {
            if (Instance != null && Instance._showWindow && ShouldBlockKey(key))
            {
                __result = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// The axis name is compared case-insensitively. Other axes, or a null or empty name, fall
        /// through to the original.
        /// </summary>
        public static bool UnityInput_GetAxis_Prefix(string axisName, ref float __result)
        {
            if (Instance != null && Instance._showWindow && !string.IsNullOrEmpty(axisName))
            {
                if (axisName.Equals("Horizontal", StringComparison.OrdinalIgnoreCase)
                    || axisName.Equals("Vertical", StringComparison.OrdinalIgnoreCase))
                {
                    __result = 0f;
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// No key parameter is taken, so the result is false for whatever key the game asks about.
        /// </summary>
        public static bool GlobalData_GetKeyBool_Prefix(ref bool __result)
        {
            if (Instance != null && Instance._showWindow) {
                __result = false;
                return false;
            }
            return true;
        }

        // 检测游戏大地图是否可见（安全地处理 IL2CPP null 对象）
        public static bool IsBigMapVisible()
        {
            // 先检查 BigMapController 是否存在且初始化完成
            BigMapController ctrl = BigMapController.Instance;
            // Opening the window is refused when no big map controller exists yet.
            if (ctrl == null) return false;
            // 检查大地图 UI 是否激活
            try
            {
                // Field access on an IL2CPP object whose native side is gone can throw, so any
                // exception counts as not visible.
                var panel = ctrl.bigmapUIPanel;
                return panel != null && panel.activeSelf;
            }
            catch { return false; }
        }
        
        /// <summary>
        /// Ctrl+F always closes an open window but opens it only while the big map panel is active.
        /// HandleInput runs after the toggle, so on the frame the window opens it already handles
        /// input.
        /// </summary>
        public static void GameController_Update_Postfix()
        {
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.F))
            {
                if (Instance._showWindow)
                {
                    Instance.ToggleWindow();
                }
                else if (IsBigMapVisible())
                {
                    Instance.ToggleWindow();
                }
            }

            if (Instance._showWindow)
            {
                Instance.HandleInput();
            }
        }

        /// <summary>
        /// Opening builds the UI before RefreshList, which returns early while _contentRect is
        /// null. Opening also resets the scroll and syncs the IMGUI copy. _searchBuffer is not
        /// cleared, so the last query and its results return on reopen. Closing drops focus, ends a
        /// scroll drag, resets IME mode and restores the NGUI flags.
        /// </summary>
        public void ToggleWindow()
        {
            _showWindow = !_showWindow;

            if (_showWindow)
            {
                EnsureUGUI();
                _scrollOffset = 0f;
                if (_contentRect != null) _contentRect.anchoredPosition = Vector2.zero;
                _imguiBuffer = _searchBuffer;
                RefreshList();
                SuppressUICameraInput(true);
            }

            // Runs on both open and close, after EnsureUGUI, so a canvas built in this call is
            // activated at once.
            if (_canvasRoot != null)
                _canvasRoot.SetActive(_showWindow);

            if (!_showWindow)
            {
                _isInputActive = false;
                _scrollDragging = false;
                UnityEngine.Input.imeCompositionMode = UnityEngine.IMECompositionMode.Auto;
                SuppressUICameraInput(false);
            }
        }

        // 临时禁用 NGUI UICamera 输入，避免搜索窗口背后的游戏 UI 抢焦点
        private static void SuppressUICameraInput(bool enable)
        {
            // A failure here only logs a warning, so the toggle still completes.
            try
            {
                if (enable)
                {
                    // Only the first enable since the last restore records the game's own flags.
                    // Otherwise a repeated enable would save the forced true values as the ones to
                    // restore.
                    if (!_uiInputSuppressed)
                    {
                        _origIgnoreAllEvents = UICamera.ignoreAllEvents;
                        _origIgnoreControllerInput = UICamera.ignoreControllerInput;
                        _uiInputSuppressed = true;
                    }
                    UICamera.ignoreAllEvents = true;
                    UICamera.ignoreControllerInput = true;
                }
                else
                {
                    // Values are restored only if they were recorded, so a disable with no earlier
                    // enable leaves the game's flags as they are. The next enable records afresh.
                    if (_uiInputSuppressed)
                    {
                        UICamera.ignoreAllEvents = _origIgnoreAllEvents;
                        UICamera.ignoreControllerInput = _origIgnoreControllerInput;
                        _uiInputSuppressed = false;
                    }
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("SuppressUICameraInput: " + ex.Message);
            }
        }

        // =====================================================================
        // UGUI 构建
        // =====================================================================

        private void EnsureUGUI()
        {
            // The UI is built once and then only shown or hidden. A later call returns
            // immediately.
            if (_canvasRoot != null) return;

            try
            {
                // The root is marked DontDestroyOnLoad and the canvas is parented under it, so the
                // window survives scene changes.
                if (_uiRoot == null)
                {
                    _uiRoot = new GameObject("SearchMod_Root");
                    UnityEngine.Object.DontDestroyOnLoad(_uiRoot);
                }

                _canvasRoot = new GameObject("SearchMod_Canvas");
                _canvasRoot.transform.SetParent(_uiRoot.transform, false);

                // Components are added through Il2CppType.Of and cast back with TryCast to get a
                // usable managed wrapper, the same pattern used for every component below.
                var canvas = _canvasRoot.AddComponent(Il2CppType.Of<Canvas>()).TryCast<Canvas>();
                canvas.renderMode = UnityEngine.RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = 32000; // 极高排序值确保绘制在最上层
                _canvasRoot.AddComponent(Il2CppType.Of<UnityEngine.UI.CanvasScaler>());
                _canvasRoot.AddComponent(Il2CppType.Of<UnityEngine.UI.GraphicRaycaster>());

                // 面板背景
                GameObject panel = CreateUIObject("Panel", _canvasRoot.transform);
                var panelImg = panel.AddComponent(Il2CppType.Of<UnityEngine.UI.RawImage>()).TryCast<UnityEngine.UI.RawImage>();
                panelImg.texture = Texture2D.whiteTexture;
                panelImg.color = new Color(0f, 0f, 0f, 0.85f);
                panelImg.raycastTarget = true;

                _panelRect = panel.GetComponent<RectTransform>();
                // The panel is 420 by 520, anchored at the canvas centre and shifted 260 units
                // right.
                _panelRect.anchorMin = _panelRect.anchorMax = new Vector2(0.5f, 0.5f);
                _panelRect.sizeDelta = new Vector2(420f, 520f);
                _panelRect.anchoredPosition = new Vector2(260f, 0f);

                // 标题
                GameObject title = CreateUIObject("Title", _panelRect);
                var titleText = title.AddComponent(Il2CppType.Of<UnityEngine.UI.Text>()).TryCast<UnityEngine.UI.Text>();
                titleText.font = GetFont();
                titleText.text = "地点搜索 (Ctrl+F 关闭)";
                titleText.fontSize = 20;
                titleText.alignment = TextAnchor.MiddleCenter;
                var titleRect = title.GetComponent<RectTransform>();
                titleRect.anchorMin = new Vector2(0.5f, 1f);
                titleRect.anchorMax = new Vector2(0.5f, 1f);
                titleRect.pivot = new Vector2(0.5f, 1f);
                titleRect.anchoredPosition = Vector2.zero;
                titleRect.sizeDelta = new Vector2(400f, 40f);

                // 输入框背景
                GameObject inputBoxObj = CreateUIObject("InputBox", _panelRect);
                var inputBoxImg = inputBoxObj.AddComponent(Il2CppType.Of<UnityEngine.UI.RawImage>()).TryCast<UnityEngine.UI.RawImage>();
                inputBoxImg.texture = Texture2D.whiteTexture;
                inputBoxImg.color = new Color(0.2f, 0.2f, 0.2f, 1f);
                inputBoxImg.raycastTarget = true;
                _inputRect = inputBoxObj.GetComponent<RectTransform>();
                _inputRect.anchorMin = new Vector2(0.5f, 1f);
                _inputRect.anchorMax = new Vector2(0.5f, 1f);
                _inputRect.pivot = new Vector2(0.5f, 1f);
                // The input box sits 48 units below the panel top, just under the 40-high title,
                // and is 380 wide.
                _inputRect.anchoredPosition = new Vector2(0f, -48f);
                _inputRect.sizeDelta = new Vector2(380f, 36f);

                // 输入文本
                GameObject inputTextObj = CreateUIObject("Text", _inputRect);
                _inputText = inputTextObj.AddComponent(Il2CppType.Of<UnityEngine.UI.Text>()).TryCast<UnityEngine.UI.Text>();
                _inputText.font = GetFont();
                _inputText.color = Color.white;
                _inputText.fontSize = 18;
                _inputText.alignment = TextAnchor.MiddleLeft;
                _inputText.text = "点击此处输入关键词（支持中文/拼音/首拼）...";
                var txtRect = inputTextObj.GetComponent<RectTransform>();
                txtRect.anchorMin = Vector2.zero;
                txtRect.anchorMax = Vector2.one;
                txtRect.offsetMin = new Vector2(10f, 0f);
                txtRect.offsetMax = new Vector2(-10f, 0f);

                // 列表区域
                GameObject scrollArea = CreateUIObject("ScrollArea", _panelRect);
                _scrollAreaRect = scrollArea.GetComponent<RectTransform>();
                _scrollAreaRect.anchorMin = new Vector2(0.5f, 0f);
                _scrollAreaRect.anchorMax = new Vector2(0.5f, 1f);
                _scrollAreaRect.pivot = new Vector2(0.5f, 1f);
                _scrollAreaRect.anchoredPosition = Vector2.zero;
                // The area stretches vertically with the panel. It runs from 10 above the bottom
                // to 88 below the top, leaving room for the input box that ends 84 down. With the
                // panel 520 high the visible list height is 520 - 10 - 88 = 422, and the width is
                // 400.
                _scrollAreaRect.offsetMin = new Vector2(-200f, 10f);
                _scrollAreaRect.offsetMax = new Vector2(200f, -88f);

                // 裁剪
                var scrollImg = scrollArea.AddComponent(Il2CppType.Of<UnityEngine.UI.RawImage>()).TryCast<UnityEngine.UI.RawImage>();
                scrollImg.texture = Texture2D.whiteTexture;
                scrollImg.color = new Color(0.1f, 0.1f, 0.1f, 0.5f);
                scrollImg.raycastTarget = true;
                // The Mask clips rows scrolled outside the area. It uses the RawImage on the same
                // object as its shape.
                scrollArea.AddComponent(Il2CppType.Of<UnityEngine.UI.Mask>());

                // 内容
                GameObject content = CreateUIObject("Content", _scrollAreaRect);
                _contentRect = content.GetComponent<RectTransform>();
                // Content is pinned to the top and stretches to the area's width. RefreshList sets
                // its height, and HandleInput moves its anchored y to scroll.
                _contentRect.anchorMin = new Vector2(0f, 1f);
                _contentRect.anchorMax = Vector2.one;
                _contentRect.pivot = new Vector2(0.5f, 1f);
                _contentRect.anchoredPosition = Vector2.zero;
                _contentRect.sizeDelta = Vector2.zero;
            }
            catch (Exception ex)
            {
                MelonLogger.Error("EnsureUGUI Error: " + ex.Message);
            }
        }

        /// <summary>
        /// The RectTransform is added before parenting, and SetParent with false keeps local
        /// values, so callers set layout in parent space.
        /// </summary>
        private static GameObject CreateUIObject(string name, Transform parent)
        {
            var obj = new GameObject(name);
            obj.AddComponent(Il2CppType.Of<RectTransform>());
            obj.transform.SetParent(parent, false);
            return obj;
        }

        /// <summary>
        /// Loaded on first use and cached, so every Text shares one font instance.
        /// </summary>
        private UnityEngine.Font GetFont()
        {
            if (_uiFont == null)
                _uiFont = Resources.GetBuiltinResource<UnityEngine.Font>("Arial.ttf");
            return _uiFont;
        }

        /// <summary>
        /// While focused it shows the buffer, any pending IME composition and a trailing underscore
        /// as caret. Unfocused, it shows the buffer or, when empty, the placeholder hint.
        /// </summary>
        private void UpdateInputDisplay()
        {
            if (_inputText == null) return;

            string comp = UnityEngine.Input.compositionString ?? "";

            if (_isInputActive)
            {
                _inputText.text = _searchBuffer + comp + "_";
            }
            else
            {
                if (string.IsNullOrEmpty(_searchBuffer))
                    _inputText.text = "点击此处输入关键词（支持中文/拼音/首拼）...";
                else
                    _inputText.text = _searchBuffer;
            }
        }

        /// <summary>由 IMGUI TextField 调用，刷新搜索列表</summary>
        public void SetSearchBufferFromIMGUI(string text)
        {
            // A null value becomes empty. _imguiBuffer is left to the caller, which has already
            // set it.
            _searchBuffer = text ?? "";
            UpdateInputDisplay();
            RefreshList();
        }

        /// <summary>
        /// Order per frame: a mouse release ends both drags, then a press is resolved as input
        /// focus, a row's teleport button, a scroll drag or a window drag. After that, active drags
        /// are applied and typed text is consumed.
        /// </summary>
        public void HandleInput()
        {
            if (UnityEngine.Input.GetMouseButtonUp(0))
            {
                _scrollDragging = false;
                _windowDragging = false;
            }

            if (UnityEngine.Input.GetMouseButtonDown(0))
            {
                Vector3 mousePos = UnityEngine.Input.mousePosition;

                // A null camera is what a ScreenSpaceOverlay canvas needs for screen-point tests.
                if (RectTransformUtility.RectangleContainsScreenPoint(_inputRect, mousePos, null))
                {
                    _isInputActive = true;
                    UnityEngine.Input.imeCompositionMode = UnityEngine.IMECompositionMode.On;
                    UpdateInputDisplay();
                }
                else
                {
                    // Any press outside the input box removes focus, including presses outside the
                    // panel.
                    _isInputActive = false;
                    UnityEngine.Input.imeCompositionMode = UnityEngine.IMECompositionMode.Auto;
                    if (string.IsNullOrEmpty(_searchBuffer))
                        _inputText.text = "点击此处输入关键词（支持中文/拼音/首拼）...";
                    else
                        _inputText.text = _searchBuffer;
                }

                foreach (var item in _items)
                {
                    // Hidden pooled rows keep old rects and areas, so they are skipped to avoid
                    // hits on stale buttons.
                    if (!item.Rect.gameObject.activeSelf) continue;

                    if (item.BtnTeleportRect != null && RectTransformUtility.RectangleContainsScreenPoint(item.BtnTeleportRect, mousePos, null))
                    {
                        if (TryGetAreaWorldPos(item.Area, out var tpPos))
                            TeleportTo(tpPos);
                        // The click is consumed even when no position is found, so neither a drag
                        // nor text handling happens this frame.
                        return;
                    }
                }

                // The scroll area lies inside the panel, so it is tested first; a press in the
                // list scrolls instead of moving the window.
                if (_scrollAreaRect != null && RectTransformUtility.RectangleContainsScreenPoint(_scrollAreaRect, mousePos, null))
                {
                    _scrollDragging = true;
                    _scrollDragStartY = mousePos.y;
                    _scrollOffsetAtDragStart = _scrollOffset;
                    _windowDragging = false;
                    return;
                }

                if (_panelRect != null && RectTransformUtility.RectangleContainsScreenPoint(_panelRect, mousePos, null))
                {
                    _windowDragging = true;
                    _windowDragMouseStart = mousePos;
                    _windowDragStartPos = _panelRect.anchoredPosition;
                    _scrollDragging = false;
                }
            }

            if (_scrollDragging && _scrollAreaRect != null && _contentRect != null)
            {
                float contentHeight = _contentRect.rect.height;
                float viewHeight = _scrollAreaRect.rect.height;
                float maxScroll = Mathf.Max(0f, contentHeight - viewHeight);
                // Screen y grows upward, so dragging up raises the offset and shows later rows.
                // Example: 10 rows give a content height of 10 × 52 = 520 against a view of 422,
                // so maxScroll is 98. A 150-unit upward drag from offset 0 clamps to 98.
                _scrollOffset = _scrollOffsetAtDragStart + (UnityEngine.Input.mousePosition.y - _scrollDragStartY);
                _scrollOffset = Mathf.Clamp(_scrollOffset, 0f, maxScroll);
                _contentRect.anchoredPosition = new Vector2(0f, _scrollOffset);
            }

            if (_windowDragging && _panelRect != null)
            {
                Vector3 mousePos = UnityEngine.Input.mousePosition;
                Vector3 delta = mousePos - _windowDragMouseStart;
                // The panel follows the total mouse travel since the press, not the per-frame
                // change, so it does not drift.
                _panelRect.anchoredPosition = _windowDragStartPos + new Vector2(delta.x, delta.y);
            }

            if (_isInputActive)
            {
                // inputString holds the characters typed this frame. '\b' removes one character,
                // CR and LF are dropped, and everything else is appended.
                string rawInput = UnityEngine.Input.inputString;

                if (!string.IsNullOrEmpty(rawInput))
                {
                    foreach (char c in rawInput)
                    {
                        if (c == '\b')
                        {
                            if (_searchBuffer.Length > 0)
                                _searchBuffer = _searchBuffer.Substring(0, _searchBuffer.Length - 1);
                        }
                        else if (c != '\n' && c != '\r')
                        {
                            _searchBuffer += c;
                        }
                    }
                    // Keeping the IMGUI copy equal stops the text field from writing the old text
                    // back on its next draw.
                    _imguiBuffer = _searchBuffer;
                    UpdateInputDisplay();
                    RefreshList();
                }

                // The Backspace key fallback applies only when inputString was empty this frame,
                // so a backspace already seen as '\b' is not removed twice.
                if (UnityEngine.Input.GetKeyDown(KeyCode.Backspace) && string.IsNullOrEmpty(rawInput))
                {
                    if (_searchBuffer.Length > 0)
                    {
                        _searchBuffer = _searchBuffer.Substring(0, _searchBuffer.Length - 1);
                        _imguiBuffer = _searchBuffer;
                        UpdateInputDisplay();
                        RefreshList();
                    }
                }
                else
                {
                    // Refreshed every frame while focused so an IME composition in progress shows
                    // as it changes.
                    UpdateInputDisplay();
                }
            }
        }

        /// <summary>
        /// Sources are tried in order: the game's area database, the save's world areas, the
        /// quick-travel icons and then the big map icons. The first that yields any area is
        /// returned. Each source sits in its own try, so an access failure falls through to the
        /// next. The result is never null but may be empty.
        /// </summary>
        private static List<AreaData> GetAreaList()
        {
            var result = new List<AreaData>();

            var gdc = GameDataController.Instance;
            if (gdc == null)
            {
                return result;
            }

            try
            {
                var areaDb = gdc.areaDataBase;
                if (areaDb != null)
                {
                    try
                    {
                        // Indexed access is tried first. If it throws, the list is read again
                        // through its enumerator.
                        int count = areaDb.Count;
                        for (int i = 0; i < count; i++)
                        {
                            AreaData a = areaDb[i];
                            if (a != null) result.Add(a);
                        }
                    }
                    catch
                    {
                        // 索引访问失败时改用 Enumerator 读取
                        Il2CppSystem.Collections.Generic.List<AreaData>.Enumerator enm = areaDb.GetEnumerator();
                        while (enm.MoveNext())
                        {
                            AreaData a = enm.Current;
                            if (a != null) result.Add(a);
                        }
                    }
                    if (result.Count > 0) return result;
                }
            }
            catch
            {
            }

            try
            {
                // Null-conditional access leaves the result empty when there is no save or world
                // data.
                var worldData = gdc.gameSaveData?.WorldData;
                if (worldData?.Areas != null)
                {
                    var areas = worldData.Areas;
                    try
                    {
                        int count = areas.Count;
                        for (int i = 0; i < count; i++)
                        {
                            AreaData a = areas[i];
                            if (a != null) result.Add(a);
                        }
                    }
                    catch
                    {
                        Il2CppSystem.Collections.Generic.List<AreaData>.Enumerator enm = areas.GetEnumerator();
                        while (enm.MoveNext())
                        {
                            AreaData a = enm.Current;
                            if (a != null) result.Add(a);
                        }
                    }
                }
            }
            catch
            {
            }

            if (result.Count > 0) return result;

            // 从快速旅行界面读取已发现地点
            // Pass 1：遍历 transform 子节点（跳过可能已销毁的对象）
            try
            {
                // Pass 1 reads each icon child for area data, preferring ShowAreaQuickDetail and
                // falling back to QuickTravelAreaIconController.
                var qtc = QuickTravelUIController.Instance;
                if (qtc?.areaIcons != null)
                {
                    Transform iconsT = qtc.areaIcons.transform;
                    int childCount = iconsT.childCount;
                    for (int i = 0; i < childCount; i++)
                    {
                        Transform child = iconsT.GetChild(i);
                        if (child == null || child.gameObject == null) continue;
                        GameObject go = child.gameObject;

                        var quickDetail = go.GetComponent(Il2CppType.Of<ShowAreaQuickDetail>())?.TryCast<ShowAreaQuickDetail>();
                        if (quickDetail != null && quickDetail.areaData != null)
                        {
                            result.Add(quickDetail.areaData);
                            continue;
                        }
                        var qtIco = go.GetComponent(Il2CppType.Of<QuickTravelAreaIconController>())?.TryCast<QuickTravelAreaIconController>();
                        if (qtIco != null && qtIco.areaData != null)
                            result.Add(qtIco.areaData);
                    }
                }
            }
            catch
            {
            }

            // Pass 2：QT 图标经常未创建（玩家还没打开过 QT 界面），
            // 改用 BigMapController.areaIcons（Il2Cpp List<GameObject>）枚举已发现区域。
            if (result.Count > 0) return result;
            try
            {
                var bm = BigMapController.Instance;
                if (bm?.areaIcons != null)
                {
                    var icons = bm.areaIcons;
                    // Same component lookup as pass 1, over the big map's icon list instead of
                    // transform children.
                    int n = icons.Count;
                    for (int i = 0; i < n; i++)
                    {
                        GameObject go = icons[i];
                        if (go == null) continue;
                        var quickDetail = go.GetComponent(Il2CppType.Of<ShowAreaQuickDetail>())?.TryCast<ShowAreaQuickDetail>();
                        if (quickDetail != null && quickDetail.areaData != null)
                        {
                            result.Add(quickDetail.areaData);
                            continue;
                        }
                        var ctrl = go.GetComponent(Il2CppType.Of<QuickTravelAreaIconController>())?.TryCast<QuickTravelAreaIconController>();
                        if (ctrl != null && ctrl.areaData != null)
                            result.Add(ctrl.areaData);
                    }
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Called on every text change and on open. The area list is fetched again on each call.
        /// </summary>
        public void RefreshList()
        {
            if (_contentRect == null) return;

            foreach (var item in _items)
                item.Rect.gameObject.SetActive(false);

            // Trimmed and lowercased once here. An empty result matches every area, so a blank box
            // lists everything.
            string search = _searchBuffer.Trim().ToLowerInvariant();

            int visibleCount = 0;
            // Rows step by 48 + 4 = 52 units. The fifth match (visibleCount 4) sits at y = -208.
            float itemHeight = 48f;
            float spacing = 4f;

            foreach (var area in GetAreaList())
            {
                string areaName = null;
                // GetAreaName is tried first, then the areaName field if it throws. Areas with no
                // name are left out of the list.
                try { areaName = area.GetAreaName(); }
                catch { try { areaName = area.areaName; } catch { } }
                if (string.IsNullOrEmpty(areaName)) continue;

                if (!MatchSearch(areaName, search)) continue;


                SearchItem item;
                if (visibleCount < _items.Count)
                {
                    item = _items[visibleCount];
                }
                else
                {
                    item = CreateListItem();
                    _items.Add(item);
                }

                item.Area = area;

                item.Rect.anchorMin = new Vector2(0.5f, 1f);
                item.Rect.anchorMax = new Vector2(0.5f, 1f);
                item.Rect.pivot = new Vector2(0.5f, 1f);
                item.Rect.gameObject.SetActive(true);
                item.Rect.anchoredPosition = new Vector2(0f, -visibleCount * (itemHeight + spacing));

                // Finds the label by the "Text" child name CreateListItem gives it.
                var nameTxt = item.Rect.transform.Find("Text");
                if (nameTxt != null)
                    nameTxt.GetComponent<UnityEngine.UI.Text>().text = areaName;

                visibleCount++;
            }

            // Content height counts spacing after the last row too. Three matches give 3 × 52 =
            // 156, which is what HandleInput uses for the scroll limit.
            float contentHeight = visibleCount * (itemHeight + spacing);
            _contentRect.sizeDelta = new Vector2(0f, contentHeight);
        }

        /// <summary>
        /// Expects search already trimmed and lowercased by RefreshList. A match is a substring of
        /// the lowercased name, of the PinyinHelper.GetPinyin string, or of the
        /// PinyinHelper.GetInitials string, tried in that order. Example: name "Port" and search
        /// "or" match at the first check.
        /// </summary>
        private static bool MatchSearch(string name, string search)
        {
            if (string.IsNullOrEmpty(search)) return true;
            if (string.IsNullOrEmpty(name)) return false;

            string n = name.ToLowerInvariant();
            if (n.Contains(search)) return true;

            string pinyin = PinyinHelper.GetPinyin(name).ToLowerInvariant();
            if (pinyin.Contains(search)) return true;

            string initials = PinyinHelper.GetInitials(name).ToLowerInvariant();
            if (initials.Contains(search)) return true;

            return false;
        }

        /// <summary>
        /// Builds one row of 380 by 48, matching the 48 item height in RefreshList. Area stays
        /// unset until RefreshList assigns it.
        /// </summary>
        private SearchItem CreateListItem()
        {
            GameObject row = CreateUIObject("Item", _contentRect);
            RectTransform rowRect = row.GetComponent<RectTransform>();
            rowRect.sizeDelta = new Vector2(380f, 48f);
            rowRect.anchorMin = new Vector2(0.5f, 1f);
            rowRect.anchorMax = new Vector2(0.5f, 1f);
            rowRect.pivot = new Vector2(0.5f, 1f);

            var rowImg = row.AddComponent(Il2CppType.Of<UnityEngine.UI.RawImage>()).TryCast<UnityEngine.UI.RawImage>();
            rowImg.texture = Texture2D.whiteTexture;
            rowImg.color = new Color(0.3f, 0.3f, 0.3f, 0.5f);
            rowImg.raycastTarget = true;

            // 名字标签
            GameObject nameTxtObj = CreateUIObject("Text", row.transform);
            var nameTxt = nameTxtObj.AddComponent(Il2CppType.Of<UnityEngine.UI.Text>()).TryCast<UnityEngine.UI.Text>();
            nameTxt.font = GetFont();
            nameTxt.color = Color.white;
            nameTxt.fontSize = 16;
            nameTxt.alignment = TextAnchor.MiddleLeft;
            var nameRect = nameTxtObj.GetComponent<RectTransform>();
            nameRect.anchorMin = Vector2.zero;
            nameRect.anchorMax = Vector2.one;
            nameRect.offsetMin = new Vector2(10f, 0f);
            // The right offset of -120 keeps the label clear of the 64-wide button placed 10 units
            // in from the row's right edge.
            nameRect.offsetMax = new Vector2(-120f, 0f);

            // 传送按钮背景
            float teleW = 64f, teleH = 32f;
            GameObject teleportBtn = CreateUIObject("BtnTeleport", row.transform);
            RectTransform teleportRect = teleportBtn.GetComponent<RectTransform>();
            teleportRect.anchorMin = new Vector2(1f, 0.5f);
            teleportRect.anchorMax = new Vector2(1f, 0.5f);
            teleportRect.pivot = new Vector2(1f, 0.5f);
            teleportRect.anchoredPosition = new Vector2(-10f, 0f);
            teleportRect.sizeDelta = new Vector2(teleW, teleH);

            var teleportImg = teleportBtn.AddComponent(Il2CppType.Of<UnityEngine.UI.RawImage>()).TryCast<UnityEngine.UI.RawImage>();
            teleportImg.texture = Texture2D.whiteTexture;
            teleportImg.color = new Color(0.2f, 0.5f, 0.2f, 0.9f);
            teleportImg.raycastTarget = true;

            GameObject teleportTxtObj = CreateUIObject("Text", teleportBtn.transform);
            var teleportTxt = teleportTxtObj.AddComponent(Il2CppType.Of<UnityEngine.UI.Text>()).TryCast<UnityEngine.UI.Text>();
            teleportTxt.font = GetFont();
            teleportTxt.text = "传送";
            teleportTxt.fontSize = 14;
            teleportTxt.color = Color.white;
            teleportTxt.alignment = TextAnchor.MiddleCenter;
            var tRect = teleportTxtObj.GetComponent<RectTransform>();
            tRect.anchorMin = Vector2.zero;
            tRect.anchorMax = Vector2.one;
            tRect.offsetMin = Vector2.zero;
            tRect.offsetMax = Vector2.zero;

            return new SearchItem
            {
                Rect = rowRect,
                BtnTeleportRect = teleportRect,
            };
        }

        /// <summary>
        /// The area's stored bigMapPos is tried first; otherwise the big map icon whose
        /// AreaIconController has the same areaID is used. On false, worldPos is zero. Exceptions
        /// are logged and give false.
        /// </summary>
        private static bool TryGetAreaWorldPos(AreaData area, out Vector3 worldPos)
        {
            worldPos = Vector3.zero;
            if (area == null) return false;

            try
            {
                // 优先用数据里保存的大地图坐标
                var bigMapPos = area.bigMapPos;
                if (bigMapPos != null && !bigMapPos.IsZero())
                {
                    worldPos = bigMapPos.ToVector3();
                    // A vector shorter than 0.01 is treated as unset and falls through to the icon
                    // search.
                    if (worldPos.sqrMagnitude > 0.0001f)
                        return true;
                }

                var bm = BigMapController.Instance;
                if (bm?.areaIcons == null) return false;
                int targetAreaId = area.areaID;
                for (int i = 0; i < bm.areaIcons.Count; i++)
                {
                    GameObject go = bm.areaIcons[i];
                    if (go == null) continue;
                    var ctrl = go.GetComponent(Il2CppType.Of<AreaIconController>())?.TryCast<AreaIconController>();
                    if (ctrl?.areaData == null || ctrl.areaData.areaID != targetAreaId)
                        continue;

                    worldPos = go.transform.position;
                    return true;
                }
            }
            catch (Exception ex) { MelonLogger.Warning("TryGetAreaWorldPos: " + ex.Message); }
            return false;
        }

        /// <summary>
        /// Needs both the big map and the player's world data, or it does nothing. The army
        /// transform and the hero's stored position are moved before the focus call, so the camera
        /// refocus runs on the new position.
        /// </summary>
        public void TeleportTo(Vector3 worldPos)
        {
            var bm = BigMapController.Instance;
            var hero = Il2Cpp.GameDataController.Instance?.gameSaveData?.WorldData?.Player();
            if (bm == null || hero == null) return;

            float appliedScale = bm.nowScale;

            if (bm.playerArmy != null) bm.playerArmy.transform.position = worldPos;
            hero.bigMapPos.SetByVector3(worldPos);
            bm.targetPos = null;
            bm.PlayerStopMove();

            // FocusMapScale is static and used by QuickFocusOnSelf. It is swapped for the current
            // zoom during the call and restored in finally even on an exception. nowScale is then
            // reset so the zoom level stays as it was.
            float originalFocusScale = BigMapController.FocusMapScale;
            try
            {
                BigMapController.FocusMapScale = appliedScale;
                bm.QuickFocusOnSelf();
            }
            finally
            {
                BigMapController.FocusMapScale = originalFocusScale;
                bm.nowScale = appliedScale;
            }

            MelonLogger.Msg("Teleported to " + worldPos);
        }

        // IMGUI 文本框（游戏界面渲染，支持中文输入）
        private void DrawSearchInputOnGUI(Type hook)
        {
            if (_inputRect == null) return;
            // Both OnGUI postfixes route here, each called for every GUI event of a frame (layout,
            // repaint, keys). Only the first hook to call in a frame draws, for all its events, so
            // the two hooks never put two text fields on screen in the same frame.
            if (Time.frameCount == _lastGuiFrame && hook != _lastGuiHook) return;
            _lastGuiFrame = Time.frameCount;
            _lastGuiHook = hook;

            // 使用 PixelAdjustRect 把输入框位置换算到 OnGUI 坐标
            var canvas = _inputRect.GetComponentInParent<Canvas>();
            if (canvas == null) return;
            var adjusted = RectTransformUtility.PixelAdjustRect(_inputRect, canvas);
            float guiY = Screen.height - adjusted.y - adjusted.height; // UGUI y 翻转到 IMGUI y
            // Example: with a 1080-pixel screen and a box at y 700 of height 36, guiY = 1080 - 700
            // - 36 = 344.
            var guiRect = new Rect(adjusted.x, guiY, adjusted.width, adjusted.height);

            // The name must be set just before the TextField so it attaches to that control. Focus
            // is forced whenever another control holds it, so keystrokes reach the field.
            GUI.SetNextControlName(InputControlName);
            if (GUI.GetNameOfFocusedControl() != InputControlName)
                GUI.FocusControl(InputControlName);

            // Layout 事件时把当前状态同步到 IMGUI buffer
            if (Event.current.type == EventType.Layout)
                _imguiBuffer = _searchBuffer;

            // Input is capped at 128 characters.
            string newVal = GUI.TextField(guiRect, _imguiBuffer, 128);
            // Only a real edit updates _searchBuffer and rebuilds the list, not every GUI event.
            if (newVal != _imguiBuffer)
            {
                _imguiBuffer = newVal;
                SetSearchBufferFromIMGUI(newVal);
            }
        }
    }
}
