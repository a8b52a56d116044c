using GameNetcodeStuff;
using SentinelMod;
using UnityEngine;

/// <summary>
/// Does the mod loader's and the game's part and no more: loads the plug-in, builds one level and
/// spawns the Sentinel from the level's enemy list.
/// </summary>
public class Host
{
    // Walls and floors are on layer 8, players on layer 3.
    public const int roomMask = 1 << 8;

    public PlayerControllerB player;
    public StartOfRound round;
    public Terminal terminal;
    public BoomboxItem boombox;

    public Host()
    {
        Engine.Reset();
        load();

        // The local player stands behind the Sentinel's spawn, out of its sight.
        GameObject playerObject = new GameObject("Player") { layer = 3 };
        playerObject.transform.position = new Vector3(0f, 0f, -30f);
        BoxCollider body = playerObject.AddComponent<BoxCollider>();
        body.center = new Vector3(0f, 1f, 0f);
        body.size = new Vector3(1.5f, 2f, 1.5f);
        player = playerObject.AddComponent<PlayerControllerB>();
        new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>().localPlayerController = player;
        new GameObject("HUDManager").AddComponent<HUDManager>();

        // Filled before it wakes, as a scene file does.
        GameObject roundObject = new GameObject("StartOfRound");
        roundObject.SetActive(false);
        round = roundObject.AddComponent<StartOfRound>();
        round.levels = new[] { ScriptableObject.CreateInstance<SelectableLevel>() };
        round.allPlayerScripts = new[] { player };
        round.livingPlayers = 1;
        round.collidersAndRoomMask = roomMask;
        round.collidersRoomMaskDefaultAndPlayers = roomMask | 1 << 3 | 1;
        roundObject.SetActive(true);

        terminal = new GameObject("Terminal").AddComponent<Terminal>();
        GameObject boomboxObject = new GameObject("Boombox");
        boomboxObject.transform.position = new Vector3(-40f, 0f, -40f);
        boomboxObject.AddComponent<BoxCollider>();
        boombox = boomboxObject.AddComponent<BoomboxItem>();
        // The floor's top lies just below the feet.
        wall(new Vector3(0f, -1f, 0f), new Vector3(400f, 1.9f, 400f));
    }

    // The loader's step.
    public void load()
    {
        new GameObject("BepInEx").AddComponent<Plugin>();
    }

    public GameObject wall(Vector3 position, Vector3 size)
    {
        GameObject box = new GameObject("Wall") { layer = 8 };
        box.transform.position = position;
        box.AddComponent<BoxCollider>().size = size;
        return box;
    }

    // As the game spawns an enemy: a copy of the level's entry's prefab, then its network spawn.
    public SentinelAI spawn()
    {
        EnemyType enemyType = round.levels[0].Enemies[0].enemyType;
        SentinelAI sentinel = Object.Instantiate(enemyType.enemyPrefab, Vector3.zero, Quaternion.identity).GetComponent<SentinelAI>();
        sentinel.OnNetworkSpawn();
        return sentinel;
    }

    public void run(float seconds)
    {
        for (int i = 0; i < System.Math.Round(seconds * 60f); i++) Engine.Frame(1f / 60f);
    }
}
