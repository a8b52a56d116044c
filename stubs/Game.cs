// Stand-ins for the game's own classes (global namespace and GameNetcodeStuff), written from what
// SentinelAI and AubPiggyback call. No navigation: the agent keeps its settings and moves nothing.
using System;
using System.Collections.Generic;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;

public class EnemyAI : NetworkBehaviour
{
    public Animator creatureAnimator;
    public AudioSource creatureSFX, creatureVoice;
    public NavMeshAgent agent;
    public int enemyHP;
    public bool isEnemyDead;
    public int currentBehaviourStateIndex;
    public PlayerControllerB targetPlayer;
    public bool movingTowardsTargetPlayer, inSpecialAnimation, useSecondaryAudiosOnAnimatedObjects;
    public float openDoorSpeedMultiplier;
    public PlayerControllerB stunnedByPlayer;
    public float stunNormalizedTimer;
    float aiIntervalTimer;

    public virtual void Start() { }

    public virtual void Update()
    {
        // The stun runs out below 0; the AI thinks every 0.2 s
        stunNormalizedTimer -= Time.deltaTime;
        if (stunNormalizedTimer <= 0f) stunnedByPlayer = null;
        aiIntervalTimer -= Time.deltaTime;
        if (aiIntervalTimer > 0f) return;
        aiIntervalTimer = 0.2f;
        DoAIInterval();
    }

    public virtual void DoAIInterval() { }
    public virtual void FinishedCurrentSearchRoutine() { }
    public virtual void OnCollideWithPlayer(Collider other) { }

    /// <summary>
    /// The destroy argument is ignored and the enemy is only flagged dead, where the game's
    /// KillEnemy also removes the enemy when destroy is true.
    /// </summary>
    public virtual void KillEnemy(bool destroy = false)
    {
        isEnemyDead = true;
    }

    public virtual void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1) { }

    public void StartSearch(Vector3 startOfSearch, AISearchRoutine newSearch)
    {
        newSearch.inProgress = true;
    }

    public void StopSearch(AISearchRoutine search, bool clear)
    {
        search.inProgress = false;
    }

    // The first living player within range and width degrees of forward, with no wall between
    public PlayerControllerB CheckLineOfSightForPlayer(float width, int range)
    {
        Vector3 eye = transform.position + Vector3.up;
        foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
        {
            Vector3 seen = player.transform.position + Vector3.up;
            if (!player.isPlayerDead && Vector3.Distance(eye, seen) < range && Vector3.Angle(transform.forward, seen - eye) < width && !Physics.Linecast(eye, seen, StartOfRound.Instance.collidersAndRoomMask)) return player;
        }
        return null;
    }

    public void ChangeOwnershipOfEnemy(ulong newOwnerClientId)
    {
        IsOwner = newOwnerClientId == GameNetworkManager.Instance.localPlayerController.actualClientId;
    }

    public void SwitchToBehaviourState(int stateIndex)
    {
        SwitchToBehaviourStateOnLocalClient(stateIndex);
    }

    public void SwitchToBehaviourStateOnLocalClient(int stateIndex)
    {
        currentBehaviourStateIndex = stateIndex;
    }

    public void SetMovingTowardsTargetPlayer(PlayerControllerB playerScript)
    {
        targetPlayer = playerScript;
        movingTowardsTargetPlayer = true;
    }

    public void KillEnemyOnOwnerClient()
    {
        KillEnemy();
    }
}

[Serializable]
public class AISearchRoutine
{
    public bool inProgress;
    public float searchWidth;
}

public class EnemyType : ScriptableObject
{
    public string enemyName;
    public GameObject enemyPrefab;
}

[Serializable]
public class SpawnableEnemyWithRarity
{
    public EnemyType enemyType;
    public int rarity;
}

public class SelectableLevel : ScriptableObject
{
    public List<SpawnableEnemyWithRarity> Enemies = new List<SpawnableEnemyWithRarity>();
}

public class TerminalNode : ScriptableObject { }

public class Terminal : MonoBehaviour
{
    public List<TerminalNode> enemyFiles = new List<TerminalNode>();

    private void Awake() { }
}

public class BoomboxItem : MonoBehaviour
{
    public bool isPlayingMusic;
    public AudioClip[] musicAudios = new AudioClip[0];

    private void Start() { }
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance;
    public SelectableLevel[] levels;
    public PlayerControllerB[] allPlayerScripts;
    public int livingPlayers;
    public int collidersAndRoomMask, collidersRoomMaskDefaultAndPlayers;

    private void Awake()
    {
        Instance = this;
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;

    private void Awake()
    {
        Instance = this;
    }
}

public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance;

    private void Awake()
    {
        Instance = this;
    }

    public void ShakeCamera(ScreenShakeType shakeType)
    {
        Debug.Log($"Camera shake: {shakeType}");
    }
}

public enum ScreenShakeType { Small, Big }

public enum CauseOfDeath { Gunshots }

public class RoundManager
{
    public static void PlayRandomClip(AudioSource audioSource, AudioClip[] clipsArray)
    {
        if (clipsArray != null && clipsArray.Length > 0) audioSource.PlayOneShot(clipsArray[UnityEngine.Random.Range(0, clipsArray.Length)]);
    }
}

public class WalkieTalkie
{
    // No walkie-talkies here: nothing to relay
    public static void TransmitOneShotAudio(AudioSource audioSource, AudioClip clip, float vol) { }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public ulong playerClientId, actualClientId;
        public int health = 100;
        public bool isPlayerDead;
        public float fearLevel;

        public void DamagePlayer(int damageNumber, bool hasDamageSFX, bool callRPC, CauseOfDeath causeOfDeath, int deathAnimation, bool fallDamage, Vector3 force)
        {
            if (isPlayerDead) return;
            health -= damageNumber;
            if (health > 0) return;
            health = 0;
            isPlayerDead = true;
            StartOfRound.Instance.livingPlayers--;
        }

        // From the eyes: within range and width degrees of where the player looks, or within
        // proximityAwareness, with no wall between
        public bool HasLineOfSightToPosition(Vector3 pos, float width, int range, float proximityAwareness)
        {
            Vector3 eye = transform.position + Vector3.up;
            float distance = Vector3.Distance(eye, pos);
            return distance < range && (distance < proximityAwareness || Vector3.Angle(transform.forward, pos - eye) < width) && !Physics.Linecast(eye, pos, StartOfRound.Instance.collidersAndRoomMask);
        }

        public void IncreaseFearLevelOverTime(float amount, float cap)
        {
            if (fearLevel < cap) fearLevel = Math.Min(fearLevel + amount * Time.deltaTime, cap);
        }

        public void JumpToFearLevel(float targetFearLevel, bool onlyGoUp)
        {
            if (!onlyGoUp || targetFearLevel > fearLevel) fearLevel = targetFearLevel;
        }
    }
}
