// Stand-in for the game's own classes: only the fields the plug-in reads (public, so the host's
// part can set them) and the methods it patches, which the host's part calls as the game would.
// No game logic beyond what each method's comment says.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using TMPro;
using UnityEngine;

public class Item : ScriptableObject
{
    public string itemName;
    public bool isScrap;
    public GameObject spawnPrefab;
    public Mesh[] meshVariants;
    public Material[] materialVariants;
}

public class AllItemsList : ScriptableObject
{
    public List<Item> itemsList = new List<Item>();
}

public class EndOfGameStats
{
    public int daysSpent;
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance;
    public AllItemsList allItemsList;
    public EndOfGameStats gameStats;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        Instance = this;
    }
}

public class GrabbableObject : MonoBehaviour
{
    public Item itemProperties;
    public bool isInShipRoom;
    public bool isHeld;
    public bool isHeldByEnemy;
    public PlayerControllerB playerHeldBy;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
    }

    // The holder lets go of the object.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DiscardItem()
    {
        isHeld = false;
        playerHeldBy = null;
    }
}

public class RagdollGrabbableObject : GrabbableObject
{
}

public class HUDManager : MonoBehaviour
{
    public GameObject HUDContainer;
    public TextMeshProUGUI weightCounter;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;
}

public class QuickMenuManager : MonoBehaviour
{
    public bool isMenuOpen;
}

public class EnemyAI : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetItemInElevatorNonPlayer(bool droppedInShipRoom, bool droppedInElevator, GrabbableObject gObject)
    {
        gObject.isInShipRoom = droppedInShipRoom;
    }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        public GrabbableObject currentlyHeldObjectServer;
        public bool inSpecialMenu;
        public QuickMenuManager quickMenuManager;
        public bool isTypingChat;
        public bool inTerminalMenu;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetItemInElevator(bool droppedInShipRoom, bool droppedInElevator, GrabbableObject gObject)
        {
            gObject.isInShipRoom = droppedInShipRoom;
        }
    }
}
