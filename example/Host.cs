using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Il2Cpp;
using MelonLoader;
using UnityEngine;

namespace SearchModExample
{
    /// <summary>
    /// Does the host's part: loads SearchMod as MelonLoader does, builds the game's scene and
    /// plays a player's steps as frames.
    /// </summary>
    public class Host
    {
        /// <summary>The mod is loaded once a process, as its patches and Instance are process-wide.</summary>
        public static readonly MelonMod Mod;

        public readonly GameController Game;
        public readonly BigMapController BigMap;
        public readonly CameraHolder CameraHolder;
        public readonly UIInputOnGUI UiInput;
        public readonly GameDataController Data;

        static Host()
        {
            Mod = LoadMod();
        }

        /// <summary>A new game: the big map hidden, the player at the origin and no areas yet.</summary>
        public Host()
        {
            Screen.width = 1920;
            Screen.height = 1080;
            UICamera.ignoreAllEvents = false;
            UICamera.ignoreControllerInput = false;
            QuickTravelUIController.Instance = null;

            Game = new GameObject("GameController").AddComponent<GameController>();
            BigMap = new GameObject("BigMap").AddComponent<BigMapController>();
            BigMapController.Instance = BigMap;
            BigMap.bigmapUIPanel = new GameObject("BigMapUIPanel");
            BigMap.bigmapUIPanel.SetActive(false);
            BigMap.playerArmy = new GameObject("PlayerArmy");
            CameraHolder = new GameObject("CameraHolder").AddComponent<CameraHolder>();
            UiInput = new GameObject("UIInput").AddComponent<UIInputOnGUI>();
            Data = new GameObject("GameDataController").AddComponent<GameDataController>();
            GameDataController.Instance = Data;
        }

        /// <summary>
        /// MelonLoader's part: the assembly's MelonInfo names the mod's type, which is created and
        /// initialised.
        /// </summary>
        private static MelonMod LoadMod()
        {
            Assembly assembly = Assembly.Load("SearchMod");
            var info = assembly.GetCustomAttribute<MelonInfoAttribute>();
            var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
            mod.OnInitializeMelon();
            return mod;
        }

        /// <summary>
        /// Adds an area to the area database; with an icon position it also gets a big-map icon.
        /// </summary>
        public void AddArea(int id, string name, float x, float y, Vector3? icon = null)
        {
            var area = new AreaData { areaID = id, areaName = name, bigMapPos = new BigMapPos { x = x, y = y } };
            Data.areaDataBase.Add(area);
            if (icon != null)
            {
                var go = new GameObject("AreaIcon_" + id);
                go.AddComponent<AreaIconController>().areaData = area;
                go.transform.position = icon.Value;
                BigMap.areaIcons.Add(go);
            }
        }

        /// <summary>One area a line: areaID, name, map x, map y and, optionally, icon x, icon y.</summary>
        public void LoadAreas(string path)
        {
            foreach (string line in File.ReadLines(path))
            {
                string[] f = line.Split('\t');
                if (f.Length < 4) continue;
                Vector3? icon = f.Length >= 6 ? new Vector3(Number(f[4]), Number(f[5]), 0f) : null;
                AddArea(int.Parse(f[0], CultureInfo.InvariantCulture), f[1], Number(f[2]), Number(f[3]), icon);
            }
        }

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>Plays one step; returns what it prints, or null.</summary>
        public string Step(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int space = line.IndexOf(' ');
            string rest = space < 0 ? "" : line.Substring(space + 1);
            switch (words.FirstOrDefault())
            {
                case "map" when words.Length == 2 && (words[1] == "open" || words[1] == "close"):
                    BigMap.bigmapUIPanel.SetActive(words[1] == "open");
                    return null;
                case "keys" when words.Length > 1:
                    var keys = words.Skip(1).Select(k => Enum.Parse<KeyCode>(k)).ToList();
                    Frame(() =>
                    {
                        Input.Held.UnionWith(keys);
                        Input.Down.UnionWith(keys);
                    });
                    return null;
                case "click" when words.Length >= 2:
                    Vector2 at = CentreOf(words[1], words.Length > 2 ? int.Parse(words[2]) : 1);
                    Frame(() => PressAt(at));
                    Frame(() => Input.MouseUp[0] = true);
                    return null;
                case "drag" when words.Length == 4:
                    Vector2 from = CentreOf(words[1], 1);
                    Frame(() => PressAt(from));
                    Frame(() => Input.mousePosition = new Vector3(from.x + Number(words[2]), from.y + Number(words[3]), 0f));
                    Frame(() => Input.MouseUp[0] = true);
                    return null;
                case "type":
                    Frame(() => Input.inputString = rest.Replace("\\b", "\b"));
                    return null;
                case "compose":
                    Frame(() => Input.compositionString = rest);
                    return null;
                case "gui":
                    Frame(() => Event.current = new Event { type = EventType.KeyDown, TypedText = rest });
                    return null;
                case "show" when words.Length == 1:
                    return Show();
                default:
                    return "unknown step: " + line + "\n";
            }
        }

        private static void PressAt(Vector2 at)
        {
            Input.mousePosition = new Vector3(at.x, at.y, 0f);
            Input.MouseDown[0] = true;
        }

        /// <summary>One frame as the engine runs it, with the input that the step sets.</summary>
        private void Frame(Action setInput)
        {
            setInput();
            Event guiEvent = Event.current;
            Time.frameCount++;
            Game.Update();
            BigMap.Update();
            // As in Unity, each OnGUI is called for a layout pass, then for the frame's event.
            foreach (Action onGui in new Action[] { CameraHolder.OnGUI, UiInput.OnGUI })
            {
                Event.current = new Event();
                onGui();
                Event.current = guiEvent;
                onGui();
            }
            Input.EndFrame();
            Event.current = new Event { type = EventType.Repaint };
        }

        private static GameObject Canvas => GameObject.Find("SearchMod_Root")?.transform.Find("SearchMod_Canvas")?.gameObject;

        public bool WindowOpen => Canvas != null && Canvas.activeSelf;

        /// <summary>The n-th (from 1) active object of that name under the mod's canvas, depth first.</summary>
        public GameObject Named(string name, int n = 1)
        {
            var found = new List<GameObject>();
            var pending = new Stack<Transform>();
            if (Canvas != null) pending.Push(Canvas.transform);
            while (pending.Count > 0)
            {
                Transform t = pending.Pop();
                if (t.gameObject.name == name && t.gameObject.activeInHierarchy) found.Add(t.gameObject);
                for (int i = t.childCount - 1; i >= 0; i--) pending.Push(t.GetChild(i));
            }
            if (found.Count < n) throw new InvalidOperationException("no active object " + name + " " + n);
            return found[n - 1];
        }

        private Vector2 CentreOf(string name, int n)
        {
            var rect = Named(name, n).GetComponent<RectTransform>();
            return RectTransformUtility.PixelAdjustRect(rect, rect.GetComponentInParent<Canvas>()).center;
        }

        public string InputText => Named("InputBox").transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text;

        /// <summary>The names on the active rows, in list order.</summary>
        public List<string> Rows
        {
            get
            {
                Transform content = Named("Content").transform;
                return Enumerable.Range(0, content.childCount).Select(content.GetChild)
                    .Where(row => row.gameObject.activeSelf)
                    .Select(row => row.Find("Text").GetComponent<UnityEngine.UI.Text>().text).ToList();
            }
        }

        public Vector3 SavedPosition => Data.gameSaveData.WorldData.Player().bigMapPos.ToVector3();

        /// <summary>
        /// The keys are read as the game would read them while the player holds W and F and
        /// pushes Horizontal right.
        /// </summary>
        private string Show()
        {
            var sb = new StringBuilder();
            sb.AppendLine("window: " + (WindowOpen ? "open" : "closed"));
            if (WindowOpen)
            {
                sb.AppendLine("input: " + InputText);
                sb.AppendLine("rows: " + string.Join(", ", Rows));
            }
            sb.AppendLine("army: " + BigMap.playerArmy.transform.position + " save: " + SavedPosition);
            sb.AppendLine("zoom: " + BigMap.nowScale.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine("UICamera: ignoreAllEvents=" + UICamera.ignoreAllEvents + " ignoreControllerInput=" + UICamera.ignoreControllerInput);
            Input.Held.UnionWith(new[] { KeyCode.W, KeyCode.F });
            Input.Axes["Horizontal"] = 1f;
            sb.AppendLine("reads: Input W=" + Input.GetKey(KeyCode.W) + " Horizontal=" + Input.GetAxis("Horizontal")
                + " F=" + Input.GetKey(KeyCode.F) + ", GlobalData W=" + GlobalData.GetKey(KeyCode.W));
            Input.EndFrame();
            sb.AppendLine("updates: GameController=" + Game.UpdateCount + " BigMapController=" + BigMap.UpdateCount);
            return sb.ToString();
        }
    }
}
