/*
 * Drives a Host game through scripted steps such as map open, key presses, clicks, typing, IME
 * text and drags, then checks the search window. It covers when Ctrl+F opens and closes the
 * window, how an open window holds back game updates and input and hands them back on close, and
 * how typed text filters the area rows. It also checks where teleport puts the army, how drags
 * scroll and move, and which source supplies the areas. Each test begins with Play.NewGame, so the
 * window starts closed, while statics such as the UICamera flags and controller Instances persist
 * across steps.
 */
using System.Linq;
using Il2Cpp;
using SearchModExample;
using UnityEngine;
using Xunit;

namespace SearchMod.Tests
{
    public class SearchWindowTests
    {
        [Fact]
        public void ModLoadedFromItsMelonInfoSkipsTheGameUpdateWhileTheWindowIsOpen()
        {
            Host game = Play.NewGame();
            // Host.Mod is the loaded mod instance, so its full type name shows which class was
            // picked up.
            Assert.Equal("SearchMod.SearchModMod", Host.Mod.GetType().FullName);
            game.Step("map open");
            game.Step("keys LeftControl F");
            // While the window is open a step leaves Game.UpdateCount unchanged; once Ctrl+F
            // closes it, the next step adds exactly one run.
            int runs = game.Game.UpdateCount;
            game.Step("keys Space");
            Assert.Equal(runs, game.Game.UpdateCount);
            game.Step("keys LeftControl F");
            runs = game.Game.UpdateCount;
            game.Step("keys Space");
            Assert.Equal(runs + 1, game.Game.UpdateCount);
        }

        [Fact]
        public void CtrlFOpensOnlyOnTheShownBigMapAndAlwaysCloses()
        {
            Host game = Play.NewGame();
            // With the big map not shown, Ctrl+F does not open the window.
            game.Step("keys LeftControl F");
            Assert.False(game.WindowOpen);
            game.Step("map open");
            // F without LeftControl does not open it either.
            game.Step("keys F");
            Assert.False(game.WindowOpen);
            game.Step("keys LeftControl F");
            Assert.True(game.WindowOpen);
            // Once the map is closed and Ctrl+F is pressed, the window ends up closed.
            game.Step("map close");
            game.Step("keys LeftControl F");
            Assert.False(game.WindowOpen);
        }

        [Fact]
        public void OpenWindowHoldsOffTheGameInputAndGivesItBackOnClose()
        {
            Host game = Play.NewGame();
            Play.OpenSearch(game);
            int gameRuns = game.Game.UpdateCount, mapRuns = game.BigMap.UpdateCount;
            game.Step("keys Space");
            Assert.Equal((gameRuns, mapRuns), (game.Game.UpdateCount, game.BigMap.UpdateCount));
            // An open window sets both UICamera ignore flags, besides skipping the Game and BigMap
            // updates.
            Assert.True(UICamera.ignoreAllEvents && UICamera.ignoreControllerInput);

            // Keys and axes are fed straight into the Input stub to test what reads return while
            // the window is open.
            KeyCode[] moves = { KeyCode.W, KeyCode.A, KeyCode.S, KeyCode.D, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow };
            Input.Held.UnionWith(moves.Append(KeyCode.Space));
            Input.Down.UnionWith(moves.Append(KeyCode.Space));
            Input.Up.UnionWith(moves.Append(KeyCode.Space));
            Input.Axes["Horizontal"] = 1f;
            Input.Axes["vertical"] = 1f;
            Input.Axes["Mouse X"] = 0.5f;
            // Movement keys read as not pressed and the Horizontal and vertical axes read as 0,
            // but Space and Mouse X pass through. GlobalData's key reads still report Space as not
            // pressed.
            Assert.All(moves, k => Assert.False(Input.GetKey(k) || Input.GetKeyDown(k) || Input.GetKeyUp(k)));
            Assert.True(Input.GetKey(KeyCode.Space) && Input.GetKeyDown(KeyCode.Space) && Input.GetKeyUp(KeyCode.Space));
            Assert.Equal(0f, Input.GetAxis("Horizontal"));
            Assert.Equal(0f, Input.GetAxisRaw("vertical"));
            Assert.Equal(0.5f, Input.GetAxis("Mouse X"));
            Assert.False(GlobalData.GetKey(KeyCode.Space) || GlobalData.GetKeyDown(KeyCode.Space) || GlobalData.GetKeyUp(KeyCode.Space));
            Input.EndFrame();

            // After closing, both flags are cleared, W and the Horizontal axis read through again,
            // and a step runs Game and BigMap once each.
            game.Step("keys LeftControl F");
            Assert.False(UICamera.ignoreAllEvents || UICamera.ignoreControllerInput);
            Input.Held.Add(KeyCode.W);
            Input.Axes["Horizontal"] = 1f;
            Assert.True(GlobalData.GetKey(KeyCode.W) && Input.GetAxis("Horizontal") == 1f);
            Input.EndFrame();
            (gameRuns, mapRuns) = (game.Game.UpdateCount, game.BigMap.UpdateCount);
            game.Step("keys Space");
            Assert.Equal((gameRuns + 1, mapRuns + 1), (game.Game.UpdateCount, game.BigMap.UpdateCount));
        }

        [Fact]
        public void ClosingGivesBackWhatTheGameHadAtThatOpening()
        {
            Host game = Play.NewGame();
            game.Step("map open");
            game.Step("keys LeftControl F");
            game.Step("keys LeftControl F");
            // The test sets ignoreAllEvents itself between two open and close cycles. Because each
            // close restores the values captured at that opening, the flag stays true and
            // ignoreControllerInput stays false.
            UICamera.ignoreAllEvents = true;
            game.Step("keys LeftControl F");
            game.Step("keys LeftControl F");
            Assert.True(UICamera.ignoreAllEvents);
            Assert.False(UICamera.ignoreControllerInput);
        }

        [Fact]
        public void TypingFiltersByNamePinyinAndInitials()
        {
            Host game = Play.NewGame();
            game.AddArea(1, "长安城", 120f, 80f);
            game.AddArea(2, "洛阳", -60f, 40f);
            game.AddArea(3, "成都", -200f, -90f);
            // Area 4 has an empty name and never shows up; the other rows keep the order they were
            // added in.
            game.AddArea(4, "", 10f, 10f);
            Play.OpenSearch(game);
            Assert.Equal(new[] { "长安城", "洛阳", "成都" }, game.Rows);

            game.Step("type 洛");
            Assert.Equal(new[] { "洛阳" }, game.Rows);
            // Each \b in a type step is a backspace. ChangAn matches the pinyin changancheng, so
            // matching ignores case.
            game.Step("type \\bChangAn");
            Assert.Equal(new[] { "长安城" }, game.Rows);
            // Seven backspaces remove ChangAn, then cd matches only 成都 by its initials cd. The CR
            // LF is not added to the query, and the trailing _ is shown while the box has focus.
            game.Step("type \\b\\b\\b\\b\\b\\b\\bcd\r\n");
            Assert.Equal(new[] { "成都" }, game.Rows);
            Assert.Equal("cd_", game.InputText);
            // Composed text is shown in the box but not added to the query: after Backspace
            // removes d, the query c matches the initials cac and cd, but not 洛阳.
            game.Step("compose 成");
            Assert.Equal("cd成_", game.InputText);
            game.Step("keys Backspace");
            Assert.Equal(new[] { "长安城", "成都" }, game.Rows);

            // Clicking the title takes focus away, so x is not typed and the _ goes away. Clicking
            // the box again and one backspace empties the query, bringing back all three rows.
            game.Step("click Title");
            game.Step("type x");
            Assert.Equal("c", game.InputText);
            game.Step("click InputBox");
            game.Step("type \\b");
            Assert.Equal(3, game.Rows.Count);
        }

        [Fact]
        public void ImguiFieldSetsTheQueryAfterAClickOnTheInputBox()
        {
            Host game = Play.NewGame();
            game.AddArea(1, "长安城", 120f, 80f);
            game.AddArea(2, "洛阳", -60f, 40f);
            Play.OpenSearch(game);
            // The IMGUI text counts only while the input box has focus. After a click on Title, 洛
            // leaves both rows; after a click on InputBox, it filters to 洛阳.
            game.Step("click Title");
            game.Step("gui 洛");
            Assert.Equal(2, game.Rows.Count);
            game.Step("click InputBox");
            game.Step("gui 洛");
            Assert.Equal(new[] { "洛阳" }, game.Rows);
            Assert.Equal("洛_", game.InputText);
        }

        [Fact]
        public void TeleportMovesToTheStoredPositionElseTheIconAndKeepsTheZoom()
        {
            Host game = Play.NewGame();
            game.AddArea(1, "长安城", 120f, 80f);
            // Area 2 has a stored position that is used instead of its icon at the origin.
            game.AddArea(2, "扬州府", 0f, 0f, new Vector3(300f, -150f, 0f));
            game.AddArea(3, "荒原", 0f, 0f);
            // Area 4's icon lies only 0.005 from the origin, yet its stored position still wins.
            game.AddArea(4, "近原点", 0.005f, 0f, new Vector3(-40f, 60f, 0f));
            // A zoom and a moving flag are set to show that teleport stops the movement but leaves
            // nowScale and FocusMapScale as they were.
            game.BigMap.nowScale = 2.5f;
            game.BigMap.playerMoving = true;
            float focusScale = BigMapController.FocusMapScale;
            Play.OpenSearch(game);

            game.Step("click BtnTeleport 1");
            Assert.Equal(new Vector3(120f, 80f, 0f), game.BigMap.playerArmy.transform.position);
            Assert.Equal(new Vector3(120f, 80f, 0f), game.SavedPosition);
            Assert.False(game.BigMap.playerMoving);
            Assert.Equal(2.5f, game.BigMap.nowScale);
            Assert.Equal(focusScale, BigMapController.FocusMapScale);

            game.Step("click BtnTeleport 2");
            Assert.Equal(new Vector3(300f, -150f, 0f), game.SavedPosition);
            // Area 3 has no stored position and its icon sits at the origin, so neither the army
            // nor SavedPosition moves from area 2's spot.
            game.Step("click BtnTeleport 3");
            Assert.Equal(new Vector3(300f, -150f, 0f), game.BigMap.playerArmy.transform.position);
            Assert.Equal(new Vector3(300f, -150f, 0f), game.SavedPosition);
            game.Step("click BtnTeleport 4");
            Assert.Equal(new Vector3(-40f, 60f, 0f), game.SavedPosition);
        }

        [Fact]
        public void DraggingScrollsTheListWithinItsEndsAndMovesTheWindow()
        {
            Host game = Play.NewGame();
            for (int i = 1; i <= 12; i++)
                game.AddArea(i, "地点" + i, i, i);
            Play.OpenSearch(game);
            var content = game.Named("Content").GetComponent<RectTransform>();

            // Rows are 624 / 12 = 52 high, and a 50 upward drag moves the content by exactly 50.
            game.Step("drag ScrollArea 0 50");
            Assert.Equal(50f, content.anchoredPosition.y);
            // 12 rows are 624 high and the view 422, so the list stops at 202.
            game.Step("drag ScrollArea 0 500");
            Assert.Equal(202f, content.anchoredPosition.y);
            // Dragging down past the start stops at 0.
            game.Step("drag ScrollArea 0 -1000");
            Assert.Equal(0f, content.anchoredPosition.y);

            var panel = game.Named("Panel").GetComponent<RectTransform>();
            Vector2 before = panel.anchoredPosition;
            // Dragging the title shifts the panel by the same delta.
            game.Step("drag Title 40 -20");
            Assert.Equal(before + new Vector2(40f, -20f), panel.anchoredPosition);
        }

        [Fact]
        public void AreasComeFromTheFirstSourceThatHasAny()
        {
            // The sources are tried in order: the area database, the save's WorldData areas, the
            // quick travel icons, then BigMap.areaIcons. Each time the window reopens, the first
            // source with areas is used.
            Host game = Play.NewGame();
            game.AddArea(1, "数据库地", 1f, 1f);
            game.Data.gameSaveData.WorldData.Areas.Add(new AreaData { areaID = 2, areaName = "存档地" });
            var quickTravel = new GameObject("QuickTravel").AddComponent<QuickTravelUIController>();
            quickTravel.areaIcons = new GameObject("Icons");
            QuickTravelUIController.Instance = quickTravel;
            AddIcon<ShowAreaQuickDetail>(quickTravel.areaIcons.transform, "快旅甲").areaData = new AreaData { areaName = "快旅甲" };
            AddIcon<QuickTravelAreaIconController>(quickTravel.areaIcons.transform, "快旅乙").areaData = new AreaData { areaName = "快旅乙" };
            // The AreaIconController icon is left out; only ShowAreaQuickDetail and
            // QuickTravelAreaIconController icons give rows.
            AddIcon<AreaIconController>(quickTravel.areaIcons.transform, "无").areaData = new AreaData { areaName = "无" };
            // With no parent, this icon sits outside the quick travel tree and is reached only
            // through BigMap.areaIcons.
            var mapIcon = AddIcon<ShowAreaQuickDetail>(null, "大图标");
            mapIcon.areaData = new AreaData { areaName = "大图标" };
            game.BigMap.areaIcons.Add(mapIcon.gameObject);

            Play.OpenSearch(game);
            Assert.Equal(new[] { "数据库地" }, game.Rows);
            game.Data.areaDataBase = new Il2CppSystem.Collections.Generic.List<AreaData>();
            Reopen(game);
            Assert.Equal(new[] { "存档地" }, game.Rows);
            game.Data.gameSaveData.WorldData.Areas = new Il2CppSystem.Collections.Generic.List<AreaData>();
            Reopen(game);
            Assert.Equal(new[] { "快旅甲", "快旅乙" }, game.Rows);
            QuickTravelUIController.Instance = null;
            Reopen(game);
            Assert.Equal(new[] { "大图标" }, game.Rows);
            // Clearing GameDataController.Instance leaves no rows, even though the big map icon is
            // still registered.
            GameDataController.Instance = null;
            Reopen(game);
            Assert.Empty(game.Rows);
        }

        /// <summary>
        /// Makes a named GameObject, parents it without keeping its world position, and adds a T to
        /// it.
        /// </summary>
        private static T AddIcon<T>(Transform parent, string name) where T : Component
        {
            var icon = new GameObject(name);
            icon.transform.SetParent(parent, false);
            return icon.AddComponent<T>();
        }

        /// <summary>
        /// A close followed by an open makes the window gather its area list again from the current
        /// sources.
        /// </summary>
        private static void Reopen(Host game)
        {
            game.Step("keys LeftControl F");
            game.Step("keys LeftControl F");
        }
    }
}
