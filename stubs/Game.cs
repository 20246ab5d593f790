// Stand-in for the game's own classes (its Il2Cpp assembly) with the members that SearchMod
// calls. It plays none of the game: it holds the data that SearchMod reads and writes, counts the
// Update runs so that a skipped one shows, and the host builds a scene from it.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Il2Cpp
{
    public class GameController : MonoBehaviour
    {
        public int UpdateCount;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update() => UpdateCount++;
    }

    /// <summary>The game's own key reads, through Unity's Input.</summary>
    public static class GlobalData
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetKey(KeyCode key) => Input.GetKey(key);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetKeyDown(KeyCode key) => Input.GetKeyDown(key);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetKeyUp(KeyCode key) => Input.GetKeyUp(key);
    }

    public class BigMapController : MonoBehaviour
    {
        public static BigMapController Instance;
        public static float FocusMapScale = 1f;

        public GameObject bigmapUIPanel;
        public GameObject playerArmy;
        public Il2CppSystem.Collections.Generic.List<GameObject> areaIcons = new Il2CppSystem.Collections.Generic.List<GameObject>();
        public float nowScale = 1f;
        public BigMapPos targetPos;
        public bool playerMoving;
        public int UpdateCount;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update() => UpdateCount++;

        public void PlayerStopMove() => playerMoving = false;

        /// <summary>Focuses the map on the player at FocusMapScale.</summary>
        public void QuickFocusOnSelf() => nowScale = FocusMapScale;
    }

    public class CameraHolder : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnGUI()
        {
        }
    }

    public class UIInputOnGUI : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnGUI()
        {
        }
    }

    /// <summary>The game's UI input camera; its two flags turn its input off.</summary>
    public class UICamera : MonoBehaviour
    {
        public static bool ignoreAllEvents;
        public static bool ignoreControllerInput;
    }

    public class GameDataController : MonoBehaviour
    {
        public static GameDataController Instance;

        public Il2CppSystem.Collections.Generic.List<AreaData> areaDataBase = new Il2CppSystem.Collections.Generic.List<AreaData>();
        public GameSaveData gameSaveData = new GameSaveData();
    }

    public class GameSaveData
    {
        public WorldData WorldData = new WorldData();
    }

    public class WorldData
    {
        public Il2CppSystem.Collections.Generic.List<AreaData> Areas = new Il2CppSystem.Collections.Generic.List<AreaData>();
        public HeroData player = new HeroData();

        public HeroData Player() => player;
    }

    public class HeroData
    {
        public BigMapPos bigMapPos = new BigMapPos();
    }

    public class AreaData
    {
        public int areaID;
        public string areaName;
        public BigMapPos bigMapPos = new BigMapPos();

        public string GetAreaName() => areaName;
    }

    /// <summary>A position on the big map.</summary>
    public class BigMapPos
    {
        public float x;
        public float y;

        public bool IsZero() => x == 0f && y == 0f;

        public Vector3 ToVector3() => new Vector3(x, y, 0f);

        public void SetByVector3(Vector3 v)
        {
            x = v.x;
            y = v.y;
        }
    }

    public class QuickTravelUIController : MonoBehaviour
    {
        public static QuickTravelUIController Instance;

        public GameObject areaIcons;
    }

    public class ShowAreaQuickDetail : MonoBehaviour
    {
        public AreaData areaData;
    }

    public class QuickTravelAreaIconController : MonoBehaviour
    {
        public AreaData areaData;
    }

    public class AreaIconController : MonoBehaviour
    {
        public AreaData areaData;
    }
}
