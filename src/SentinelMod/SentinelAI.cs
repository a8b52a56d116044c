/*
 * Drives a networked enemy with two behaviour states: 0 roams through a widening search, and 1
 * chases a target player while its torso swivels toward them and two guns fire in turn. Update
 * runs on every instance and sets animation flags from raycasts around the body and the agent's
 * speed. In state 0 each client watches for its own local player and asks the server, by RPC, to
 * move all clients into the chase. In state 1 the owning client tracks sight, loses and re-finds
 * players and passes ownership to its target, while DoAIInterval switches between following the
 * target and searching where it was last seen. LateUpdate applies the torso angle computed in
 * Update and calls TryShoot; a playing boombox counted in boomboxInRange stops movement and aiming
 * and makes it dance.
 */
using BepInEx.Logging;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using System;
using Random = UnityEngine.Random;

namespace SentinelMod
{
    public class SentinelAI : EnemyAI
    {
        /// <summary>
        /// Upper bound for searchWidth as FinishedCurrentSearchRoutine widens it after each
        /// finished search.
        /// </summary>
        public float maxSearchAndRoamRadius = 150f;

        /// <summary>
        /// Shared by roaming and lost-player searches; its width is set to 50 when a lost-player
        /// search starts and when roaming resumes, and it grows after each finished search.
        /// </summary>
        public AISearchRoutine searchForPlayers;
        /// <summary>
        /// Seconds gathered between line-of-sight checks in Update; a check runs once this passes
        /// 0.05 in state 0 or 0.075 in state 1, then it resets to 0.
        /// </summary>
        private float checkLineOfSightInterval;
        /// <summary>
        /// The timer below counts up toward starting a chase in state 0 (past 0.2). In state 1 it
        /// counts up toward losing the player (past 1.8), and once the player is lost it counts
        /// down toward giving up (below -15).
        /// </summary>
        [Space(5f)]
        public float noticePlayerTimer;
        /// <summary>
        /// Lets the entry resets for state 1, and for returning to state 0, run once per switch
        /// instead of every frame.
        /// </summary>
        private bool hasEnteredChaseMode;
        private bool lostPlayerInChase;
        /// <summary>
        /// Keeps this client from sending BeginChasingPlayerServerRpc again while its notice timer
        /// stays above 0.2.
        /// </summary>
        private bool beginningChasingThisClient;
        /// <summary>
        /// Four-slot buffer for OverlapSphereNonAlloc in CheckForVeryClosePlayer; only slot 0 is
        /// ever inspected.
        /// </summary>
        private Collider[] nearPlayerColliders;
        private Vector3 previousPosition;
        private float previousVelocity;
        /// <summary>
        /// Smoothed speed estimate from CalculateAgentSpeed; it feeds walk animation speed, chase
        /// acceleration and wall-hit detection, and HitEnemy zeroes it.
        /// </summary>
        private float averageVelocity;
        private float velocityInterval;
        private float velocityAverageCount;
        /// <summary>
        /// Seconds since the last detected wall hit; a camera shake is sent only when this exceeds
        /// 0.5.
        /// </summary>
        private float wallCollisionSFXDebounce;
        private float timeSinceHittingPlayer;

        /// <summary>
        /// Start sets the field below to 5; chase acceleration is it minus averageVelocity times
        /// SpeedAccelerationEffect, clamped between 4 and 10.
        /// </summary>
        [Space(5f)]
        public float BaseAcceleration = 5f;
        public float SpeedAccelerationEffect = 1f;
        /// <summary>
        /// Per-second growth of the chase speed ramp; 4.25 more is added during the first second
        /// after a hit.
        /// </summary>
        public float SpeedIncreaseRate = 1f;

        /// <summary>
        /// Low-ceiling flag for the crawling animation; it stays true for 2 seconds after the
        /// overhead check last hit something.
        /// </summary>
        public bool isCrawling = false;
        private bool isCrawlTemp = false;

        private float crawlingWaitTime = 0f;

        public AudioClip[] walkSFX;
        public AudioClip[] moveSFX;
        public AudioClip[] hurtSFX;
        public AudioClip gunStartSFX;
        public AudioClip gunLoopSFX;
        public AudioClip gunEndSFX;
        public AudioClip gunShotSFX;
        public AudioClip gunBulletImpactSFX;
        public AudioClip deathSFX;
        public AudioClip critSFX;
        public AudioClip chaseSFX;
        public AudioClip beepSFX;

        /// <summary>
        /// Chase speed before clamping; HitEnemy can push it below zero, and agent.speed takes it
        /// clamped between -3 and 16.
        /// </summary>
        private float agentSpeedWithNegative;
        private Vector3 lastPositionOfSeenPlayer;
        /// <summary>
        /// realtimeSinceStartup at the last HitEnemy, used to speed up the chase ramp for one
        /// second.
        /// </summary>
        private float lastTimeHit;

        /// <summary>
        /// Random kick between -1.5 and 1.5 set by HitEnemy that decays each frame; it dims the
        /// headlight, throws off the torso aim and biases the turn animation.
        /// </summary>
        private float DamageOffset = 0f;

        /// <summary>
        /// Only x is used: a torso yaw in degrees, which LateUpdate applies plus 180.
        /// </summary>
        private Vector3 targetPoint = Vector3.zero;
        private Vector3 slope;
        /// <summary>
        /// Time.fixedTime before which TryShoot will not fire again.
        /// </summary>
        private float shootCycle = 0f;
        /// <summary>
        /// Flipped on every shot to alternate between the left and right gun flares.
        /// </summary>
        private bool cycleToDo = false;

        private Light HeadLight;
        private GameObject Torso;
        private GameObject GunFlareL;
        private GameObject GunFlareR;
        private GameObject BoomboxTrig;
        private GameObject Barrel;

        /// <summary>
        /// Rate factor for easing targetPoint toward the target's bearing; higher values track
        /// faster.
        /// </summary>
        public float lockOnSpeed = 3.5f;

        /// <summary>
        /// Number of playing boomboxes inside BoomboxTrigger, kept by SentinelBoomboxTrigger; 1 or
        /// more stops the agent and makes it dance, 2 or more adds breakdance.
        /// </summary>
        public int boomboxInRange = 0;

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            if (IsServer) isCrawling = false;
        }

        public override void Start()
        {
            base.Start();
            creatureAnimator.SetBool("dancing", false);
            nearPlayerColliders = new Collider[4];
            BaseAcceleration = 5f;

            // Looping engine sound from the registry key filled in Plugin; Update scales its pitch
            // and volume with speed.
            creatureSFX.clip = AubPiggyback.getSFXRegistry("SentinelEngine");
            creatureSFX.loop = true;
            creatureSFX.Play();

            // Find returns null for a path missing from the prefab, and the member access that
            // follows would then throw.
            HeadLight = transform.Find("SentinelModel/sentinel/root/waist/torso/head/Point Light").GetComponent<Light>();
            Torso = transform.Find("SentinelModel/sentinel/root/waist/torso").gameObject;
            GunFlareL = transform.Find("SentinelModel/sentinel/root/waist/torso/arm.L/hand.L/gun.L/gunflare").gameObject;
            // Each flare gets a DelayedDisable so TryShoot can switch it on and let it turn itself
            // off shortly after.
            GunFlareL.AddComponent<DelayedDisable>();
            GunFlareR = transform.Find("SentinelModel/sentinel/root/waist/torso/arm.R/hand.R/gun.R/gunflare").gameObject;
            GunFlareR.AddComponent<DelayedDisable>();
            BoomboxTrig = transform.Find("BoomboxTrigger").gameObject;
            // This trigger child updates boomboxInRange on this component, which it reaches
            // through its parent.
            BoomboxTrig.AddComponent<SentinelBoomboxTrigger>();

            // Set after base.Start, so it replaces whatever health that left; HitEnemy subtracts
            // force from it.
            enemyHP = 10;
        }

        public override void DoAIInterval()
        {
            base.DoAIInterval();
            // No AI work while no players are alive or once the sentinel is dead.
            if (StartOfRound.Instance.livingPlayers == 0 || isEnemyDead)
            {
                return;
            }
            switch (currentBehaviourStateIndex)
            {
                // Roaming keeps a search running from the current position; each finished search
                // widens the next one.
                case 0:
                    if (!searchForPlayers.inProgress)
                    {
                        StartSearch(transform.position, searchForPlayers);
                        Debug.Log($"Sentinel: Started new search; is searching?: {searchForPlayers.inProgress}");
                    }
                    break;
                // When Update has flagged the player lost, the sentinel stops following and
                // searches around the last seen spot, starting at width 50. Once the player is
                // seen again, that search ends and following resumes.
                case 1:
                    CheckForVeryClosePlayer();
                    if (lostPlayerInChase)
                    {
                        movingTowardsTargetPlayer = false;
                        if (!searchForPlayers.inProgress)
                        {
                            searchForPlayers.searchWidth = 50f;
                            StartSearch(lastPositionOfSeenPlayer, searchForPlayers);
                            Debug.Log("Sentinel: Lost player in chase; beginning search where the player was last seen");
                        }
                    }
                    else if (searchForPlayers.inProgress)
                    {
                        StopSearch(searchForPlayers, true);
                        movingTowardsTargetPlayer = true;
                        Debug.Log("Sentinel: Found player during chase; stopping search coroutine and moving after target player");
                    }
                    break;
            }
        }

        public override void FinishedCurrentSearchRoutine()
        {
            base.FinishedCurrentSearchRoutine();
            // Width grows by 10 per finished search, clamped between 1 and maxSearchAndRoamRadius:
            // from 50 it reaches 150 after ten searches.
            searchForPlayers.searchWidth = Mathf.Clamp(searchForPlayers.searchWidth + 10f, 1f, maxSearchAndRoamRadius);
        }

        public override void Update()
        {
            base.Update();
            // While dead, each frame holds the death animation, fades the headlight by half of
            // white per second and silences the engine, and nothing else runs.
            if (isEnemyDead)
            {
                creatureAnimator.SetBool("death", true);
                creatureAnimator.SetFloat("turn", 0f);
                if (HeadLight != null) HeadLight.color -= Color.white * 0.5f * Time.deltaTime;
                creatureSFX.Stop();
                return;
            }
            if (!IsOwner) inSpecialAnimation = false;

            // Decays the hit kick by 35% of its value per second of frame time; at 60 fps each
            // frame keeps about 99.4%.
            DamageOffset *= 1f - Time.deltaTime * 0.35f;

            // Any counted boombox freezes the agent; otherwise speed and acceleration come from
            // CalculateAgentSpeed.
            if (boomboxInRange < 1) CalculateAgentSpeed();
            else
            {
                agent.speed = 0f;
                agent.acceleration = 0f;
            }
            // Maps the animation speed multiplier (0.1 to 6) onto 0 to 1: 6 gives about 1, and 2.5
            // about 0.42.
            float speedCalculated = Mathf.Clamp(creatureAnimator.GetFloat("speedMultiplier") * 0.16666f, 0f, 1f);
            // Casts straight up from 0.15 to 5.2 units above a point ahead of the body, farther
            // ahead when faster; any hit means an overhang too low to walk under.
            isCrawlTemp = Physics.Linecast(transform.position + transform.forward * speedCalculated * 1f + Vector3.up * 0.15f, transform.position + transform.forward * speedCalculated * 1f + Vector3.up * 5.2f, StartOfRound.Instance.collidersAndRoomMask);
            if (isCrawlTemp)
            {
                // Crawling holds for 2 seconds past the last blocked check, so short gaps in
                // overhead cover do not stand it back up.
                crawlingWaitTime = Time.fixedTime + 2f;
                isCrawling = true;
            }
            else isCrawling = !(Time.fixedTime > crawlingWaitTime);
            creatureAnimator.SetBool("crawling", isCrawling);
            // Each arm takes its crawl pose when a 4-unit sideways cast at foot height hits
            // something on that side.
            creatureAnimator.SetBool("left_arm_crawl", Physics.Linecast(transform.position + Vector3.up * 0.15f, transform.position + Vector3.up * 0.15f + transform.right * -4f, StartOfRound.Instance.collidersAndRoomMask));
            creatureAnimator.SetBool("right_arm_crawl", Physics.Linecast(transform.position + Vector3.up * 0.15f, transform.position + Vector3.up * 0.15f + transform.right * 4f, StartOfRound.Instance.collidersAndRoomMask));

            RaycastHit hit;
            // The ground normal below the body sets the slope blend: its x and z are summed and
            // doubled, so a normal of (0.2, 0.96, 0.1) gives 0.6 for both updown and the layer 3
            // weight.
            if(Physics.Raycast(transform.position + Vector3.up * 1.5f, transform.up * -1f, out hit, Mathf.Infinity, StartOfRound.Instance.collidersAndRoomMask))
            {
                slope = new Vector3(hit.normal.x, 0, hit.normal.z);
                creatureAnimator.SetFloat("updown", Mathf.Clamp((slope.x + slope.z) * 2f, -1f, 1f));
                creatureAnimator.SetLayerWeight(3, Mathf.Clamp(Mathf.Abs((slope.x + slope.z) * 2f), 0f, 1f));
            }
            // Engine pitch saturates at speedCalculated 1/3 and volume at 1/4.
            creatureSFX.pitch = Mathf.Clamp(speedCalculated * 3f, 0f, 1f);
            creatureSFX.volume = Mathf.Clamp(speedCalculated * 4f, 0f, 1f);

            timeSinceHittingPlayer += Time.deltaTime;

            // While the local player can see the body their fear rises, much faster during a chase
            // (1 against 0.01).
            if (GameNetworkManager.Instance.localPlayerController.HasLineOfSightToPosition(transform.position + Vector3.up * 0.25f, 80, 25, 5f))
            {
                if(currentBehaviourStateIndex == 1)
                {
                    GameNetworkManager.Instance.localPlayerController.IncreaseFearLevelOverTime(0.1f, 1f);
                }
                else
                {
                    GameNetworkManager.Instance.localPlayerController.IncreaseFearLevelOverTime(0.1f, 0.01f);
                }
            }

            switch (currentBehaviourStateIndex) {
                case 0:
                    // White headlight while roaming, darkened by a recent hit: DamageOffset 0.5
                    // gives about 52% brightness.
                    if (HeadLight != null) HeadLight.color = Color.white * (1f - Mathf.Abs(DamageOffset * 0.95f));
                    if (boomboxInRange < 1)
                    {
                        // On the first roaming frame after a chase, the search width, door speed,
                        // audio and agent settings are restored once.
                        if (hasEnteredChaseMode)
                        {
                            hasEnteredChaseMode = false;
                            searchForPlayers.searchWidth = 50f;
                            beginningChasingThisClient = false;
                            noticePlayerTimer = 0f;

                            useSecondaryAudiosOnAnimatedObjects = false;
                            openDoorSpeedMultiplier = 1.5f;

                            agent.stoppingDistance = 0f;
                            agent.speed = 5f;
                        }
                        // Sight checks run only after more than 0.05 s has built up; until then
                        // the state handling stops here.
                        if (checkLineOfSightInterval <= 0.05f)
                        {
                            checkLineOfSightInterval += Time.deltaTime;
                            break;
                        }
                        checkLineOfSightInterval = 0f;
                        PlayerControllerB playerControllerB;
                        // A player who stunned it counts as seen and sets the timer to 1. If that
                        // player is the local one, the 0.2 threshold is passed at once.
                        if (stunnedByPlayer)
                        {
                            playerControllerB = stunnedByPlayer;
                            noticePlayerTimer = 1f;
                        }
                        else
                        {
                            playerControllerB = CheckLineOfSightForPlayer(55f, 60);
                        }
                        // Each client reacts only to its own local player. Starting at 0, the
                        // timer passes 0.2 on the fifth sighting in a row (0.25), so noticing
                        // takes at least a quarter second of checks.
                        if (playerControllerB == GameNetworkManager.Instance.localPlayerController)
                        {
                            noticePlayerTimer = Mathf.Clamp(noticePlayerTimer + 0.05f, 0f, 10f);
                            if (noticePlayerTimer > 0.2f && !beginningChasingThisClient)
                            {
                                beginningChasingThisClient = true;
                                // Asks the server to put every client into the chase on this
                                // player, and moves ownership to that player's client.
                                BeginChasingPlayerServerRpc((int)GameNetworkManager.Instance.localPlayerController.playerClientId);
                                ChangeOwnershipOfEnemy(playerControllerB.actualClientId);
                                Debug.Log("Sentinel: Begin chasing on local client");
                            }
                        }
                        else
                        {
                            // Only one frame's time is taken off per check, so the timer falls
                            // slowly and may go below zero; the clamp above lifts it back to 0 on
                            // the next sighting.
                            noticePlayerTimer -= Time.deltaTime;
                        }
                    }
                    break;
                case 1:
                    if (boomboxInRange < 1)
                    {
                        if (HeadLight != null) HeadLight.color = Color.red * (1f - Mathf.Abs(DamageOffset * 0.95f));
                        // On the first chasing frame, the lost flag and timers are cleared and the
                        // door and audio settings are switched. The agent also starts from zero
                        // speed so CalculateAgentSpeed can ramp it up.
                        if (!hasEnteredChaseMode)
                        {
                            hasEnteredChaseMode = true;
                            lostPlayerInChase = false;
                            checkLineOfSightInterval = 0f;
                            noticePlayerTimer = 0f;
                            beginningChasingThisClient = false;

                            useSecondaryAudiosOnAnimatedObjects = true;
                            openDoorSpeedMultiplier = 2f;

                            agent.stoppingDistance = 0.5f;
                            agent.speed = 0f;
                            agentSpeedWithNegative = 0f;
                        }
                        // Sight tracking runs only on the owning client and not while stunned;
                        // other clients keep the red light and the LateUpdate aim from the current
                        // targetPoint.
                        if (!IsOwner || stunNormalizedTimer > 0f)
                        {
                            break;
                        }
                        // Checks come at least 0.075 s apart, and frames in between leave the
                        // switch here, so the torso aim below also updates only on check frames.
                        if (checkLineOfSightInterval <= 0.075f)
                        {
                            checkLineOfSightInterval += Time.deltaTime;
                            break;
                        }
                        else
                        {
                            checkLineOfSightInterval = 0f;
                            // With the player lost, the scan uses the smaller 55 and 60 arguments
                            // rather than the 65 and 80 used while tracking. A find beeps on every
                            // client and may retarget. Each miss subtracts 0.075, so after about
                            // 200 misses (at least 15 s) the sentinel goes back to roaming.
                            if (lostPlayerInChase)
                            {
                                PlayerControllerB playerControllerB = CheckLineOfSightForPlayer(55f, 60);
                                if (playerControllerB)
                                {
                                    noticePlayerTimer = 0f;
                                    lostPlayerInChase = false;
                                    MakeBeepNoiseServerRpc();
                                    // Only a different player triggers a retarget and ownership
                                    // change.
                                    if (playerControllerB != targetPlayer)
                                    {
                                        SetMovingTowardsTargetPlayer(playerControllerB);
                                        ChangeOwnershipOfEnemy(playerControllerB.actualClientId);
                                    }
                                }
                                else
                                {
                                    noticePlayerTimer -= 0.075f;
                                    if (noticePlayerTimer < -15f)
                                    {
                                        SwitchToBehaviourState(0);
                                    }
                                }
                                break;
                            }
                            else
                            {
                                // While the player is held, each sighting resets the timer and
                                // stores the position DoAIInterval searches from if the player is
                                // lost. Each miss adds 0.075, so about 25 misses in a row take the
                                // timer past 1.8 and mark the player lost.
                                PlayerControllerB playerControllerB = CheckLineOfSightForPlayer(65f, 80);
                                if (playerControllerB != null)
                                {
                                    noticePlayerTimer = 0f;
                                    lastPositionOfSeenPlayer = playerControllerB.transform.position;
                                    if (playerControllerB != targetPlayer)
                                    {
                                        targetPlayer = playerControllerB;
                                        ChangeOwnershipOfEnemy(targetPlayer.actualClientId);
                                    }
                                }
                                else
                                {
                                    noticePlayerTimer += 0.075f;
                                    if (noticePlayerTimer > 1.8f)
                                    {
                                        lostPlayerInChase = true;
                                    }
                                }
                            }
                        }
                        // LookAt is used only to read the target's bearing as the torso's local
                        // yaw; the rotation is then restored, so only targetPoint changes here.
                        if(targetPlayer != null) {
                            Vector3 prevEuler = Torso.transform.localEulerAngles;
                            Torso.transform.LookAt(targetPlayer.transform, Vector3.up);

                            // A strong hit kick overrides aim with a fixed angle, so DamageOffset
                            // 1 gives -45 degrees. Otherwise targetPoint eases toward the bearing:
                            // at 50 fps with lockOnSpeed 3.5 it closes about 6.9% of the gap per
                            // step.
                            if (Mathf.Abs(DamageOffset) > 0.3f) targetPoint = new Vector3(DamageOffset*45f - 90f, 0f, 0f);
                            else targetPoint = new Vector3(targetPoint.x + (Torso.transform.localEulerAngles.y - targetPoint.x)*0.99f * (Time.deltaTime * lockOnSpeed), 0, 0);

                            Torso.transform.localEulerAngles = prevEuler;

                            // Turn blend clamped between -1 and 1: an aim of 45 degrees plus a
                            // kick of 0.2 gives 0.7.
                            creatureAnimator.SetFloat("turn", Mathf.Clamp(targetPoint.x * (1f/90f) + DamageOffset, -1f, 1f));
                        }
                    }
                    else
                    {
                        // With a boombox counted, the light stays white and no aiming takes place.
                        if (HeadLight != null) HeadLight.color = Color.white * (1f - Mathf.Abs(DamageOffset * 0.95f));
                    }
                    break;
            }

            // One playing boombox makes it dance; two or more add breakdance.
            if(boomboxInRange > 0)
            {
                creatureAnimator.SetBool("dancing", true);
                if(boomboxInRange > 1) creatureAnimator.SetBool("breakdance", true);
            }
            else
            {
                creatureAnimator.SetBool("dancing", false);
                creatureAnimator.SetBool("breakdance", false);
            }
        }

        public void LateUpdate()
        {
            // Runs after animation, so the torso yaw set here overrides the animated pose; firing
            // happens only while chasing a target with no boombox in range.
            if (isEnemyDead) return;
            if (boomboxInRange < 1)
            {
                if (currentBehaviourStateIndex == 1)
                {
                    if (targetPlayer != null)
                    {
                        // targetPoint.x plus 180 becomes the torso yaw, and x and z keep their
                        // animated values.
                        Torso.transform.localEulerAngles = new Vector3(Torso.transform.localEulerAngles.x, targetPoint.x + 180f, Torso.transform.localEulerAngles.z);
                        TryShoot();
                        //bullets and gun flare
                    }
                }
            }
        }

        public void TryShoot()
        {
            // Fires at most once per 0.15 s of fixed time (about 6.7 shots a second), with the
            // guns taking turns.
            if (Time.fixedTime > shootCycle)
            {
                shootCycle = Time.fixedTime + 0.15f;
                cycleToDo = !cycleToDo;

                creatureSFX.PlayOneShot(gunShotSFX, 0.95f);

                // Spread of up to 0.03 either way on the forward and right axes; the Vector3 is
                // narrowed to its x and y.
                Vector2 randSpace = new Vector3(Random.Range(0.03f, -0.03f), Random.Range(0.03f, -0.03f));

                if (cycleToDo) Barrel = GunFlareL;
                else Barrel = GunFlareR;
                Barrel.SetActive(true);
                // The flare shows for 0.05 s before its DelayedDisable turns it off.
                Barrel.GetComponent<DelayedDisable>().disableTime = Time.fixedTime + 0.05f;
                Barrel.GetComponent<ParticleSystem>().Play();
                //bullet trace
                GameObject tracer = Instantiate(AubPiggyback.getPrefabRegistry("SentinelBulletTracer"), Barrel.transform.position + Barrel.transform.up * -2f, Quaternion.identity);
                // The tracer starts 2 units along the barrel's negative up axis from the flare,
                // the same point the ray is cast from, and is destroyed 0.7 s later.
                SentinelGunTracer tracerScript = tracer.AddComponent<SentinelGunTracer>();
                tracerScript.creator = this;
                tracerScript.StartPos = Barrel.transform.position + Barrel.transform.up * -2f;
                tracerScript.deleteTime = Time.fixedTime + 0.7f;
                //hit the player if sentinel decides to terminate target
                RaycastHit hit;
                // The shot travels along the barrel's up axis plus spread, with no range limit,
                // against rooms, default objects and players.
                if(Physics.Raycast(Barrel.transform.position + Barrel.transform.up * -2f, Barrel.transform.up * 1f + Barrel.transform.forward * randSpace.y + Barrel.transform.right * randSpace.x, out hit, Mathf.Infinity, StartOfRound.Instance.collidersRoomMaskDefaultAndPlayers))
                {
                    tracerScript.EndHitPos = hit.point;
                    PlayerControllerB pc = hit.collider.gameObject.GetComponent<PlayerControllerB>();
                    // A player who is hit takes 8 gunshot damage, and the local player jumps to
                    // full fear.
                    if(pc != null)
                    {
                        timeSinceHittingPlayer = 0f;
                        pc.DamagePlayer(8, true, true, CauseOfDeath.Gunshots, 0, false, default(Vector3));
                        HitPlayerServerRpc((int)GameNetworkManager.Instance.localPlayerController.playerClientId);
                        GameNetworkManager.Instance.localPlayerController.JumpToFearLevel(1f, true);
                    }
                }
                else
                {
                    // A miss gives a point 10 units along the shot from its start.
                    tracerScript.EndHitPos = tracerScript.StartPos + (Barrel.transform.up * 1f + Barrel.transform.forward * randSpace.y + Barrel.transform.right * randSpace.x)*10f;
                }
            }
        }

        private void CalculateAgentSpeed()
        {
            // While stunNormalizedTimer is zero or more, the agent creeps at 0.1 with acceleration
            // 200 and the speed tracking below is skipped.
            if (stunNormalizedTimer >= 0f)
            {
                agent.speed = 0.1f;
                agent.acceleration = 200f;
            }
            else
            {
                // Animation speed from the smoothed velocity: averageVelocity 12 gives 2.5,
                // clamped between 0.1 and 6.
                creatureAnimator.SetFloat("speedMultiplier", Mathf.Clamp(averageVelocity / 12f * 2.5f, 0.1f, 6f));
                // Frame speed scaled by 1.4: moving 0.1 units in 0.02 s reads as 7.
                float currentVelocity = ((transform.position - previousPosition).magnitude / (Time.deltaTime / 1.4f));
                // Sampled once per 0.05 s. The first two readings are summed and halved, and from
                // the sixth on each reading moves the average a third of the way toward it, so 6
                // with a reading of 9 becomes 7.
                if (velocityInterval <= 0f)
                {
                    previousVelocity = averageVelocity;
                    velocityInterval = 0.05f;
                    velocityAverageCount++;
                    if(velocityAverageCount > 5f)
                    {
                        averageVelocity += (currentVelocity - averageVelocity) / 3f;
                    }
                    else
                    {
                        averageVelocity += currentVelocity;
                        if(velocityAverageCount == 2f)
                        {
                            averageVelocity /= velocityAverageCount;
                        }
                    }
                }
                else
                {
                    velocityInterval -= Time.deltaTime;
                }
                // The owner detects a wall hit when, while chasing above 3, the current speed
                // drops well below the average. For example, an average of 10 and a current speed
                // of 4 give a drop of 6, which is above the threshold clamp(0.68, 2, 100) = 2.
                if (IsOwner && averageVelocity - currentVelocity > Mathf.Clamp(currentVelocity * 0.17f, 2f, 100f) && currentVelocity > 3f && currentBehaviourStateIndex == 1)
                {
                    // The shake is sent at most every 0.5 s; the server calls clients directly,
                    // and any other owner goes through the server RPC.
                    if (wallCollisionSFXDebounce > 0.5f)
                    {
                        if (IsServer)
                        {
                            CollideWithWallClientRpc();
                        }
                        else
                        {
                            CollideWithWallServerRpc();
                        }
                    }
                    // Each hit cuts the chase ramp to a fifth, so 10 becomes 2.
                    agentSpeedWithNegative *= 0.2f;
                    wallCollisionSFXDebounce = 0f;
                }
                wallCollisionSFXDebounce += Time.deltaTime;
                previousPosition = transform.position;
                // Roaming overwrites speed with 6 and acceleration with 26 every frame.
                if (currentBehaviourStateIndex == 0)
                {
                    agent.speed = 6f;
                    agent.acceleration = 26f;
                }
                else if (currentBehaviourStateIndex == 1)
                {
                    // With SpeedIncreaseRate 1, chase speed climbs 1 per second and reaches the
                    // cap of 16 after 16 s from zero; within a second of a hit it climbs 5.25 per
                    // second.
                    float speedAdditive = SpeedIncreaseRate;
                    if (Time.realtimeSinceStartup - lastTimeHit < 1f)
                    {
                        speedAdditive += 4.25f;
                    }
                    agentSpeedWithNegative += Time.deltaTime * speedAdditive; //randomly selected value
                    agent.speed = Mathf.Clamp(agentSpeedWithNegative, -3f, 16f);
                    // With the default values this is 5 minus averageVelocity, kept between 4 and
                    // 10, so any average speed of 1 or more leaves it at 4.
                    agent.acceleration = Mathf.Clamp(BaseAcceleration - (averageVelocity * SpeedAccelerationEffect), 4f, 10f);
                    if (agent.acceleration > 22f)
                    {
                        agent.angularSpeed = 800f;
                        agent.acceleration += 20f;
                    }
                    else
                    {
                        agent.angularSpeed = 230f;
                    }
                }
            }
        }

        /// <summary>
        /// Any client may call this; the server rebroadcasts to all clients.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void CollideWithWallServerRpc()
        {
            CollideWithWallClientRpc();
        }

        [ClientRpc]
        public void CollideWithWallClientRpc()
        {
            // Closer than 15 gives a big shake; 15 to 24 gives a small one.
            float dist = Vector3.Distance(GameNetworkManager.Instance.localPlayerController.transform.position, transform.position);
            if (dist < 15f)
            {
                HUDManager.Instance.ShakeCamera(ScreenShakeType.Big);
            }
            else if (dist < 24f)
            {
                HUDManager.Instance.ShakeCamera(ScreenShakeType.Small);
            }
        }

        private void CheckForVeryClosePlayer()
        {
            // Looks only at the first collider within 1.5 units using layer mask 8. If it is a
            // different player with no wall between body and player, that player becomes the
            // target.
            if (Physics.OverlapSphereNonAlloc(transform.position, 1.5f, nearPlayerColliders, 8, QueryTriggerInteraction.Ignore) > 0)
            {
                PlayerControllerB playerControllerB = nearPlayerColliders[0].transform.GetComponent<PlayerControllerB>();
                if (playerControllerB != null && playerControllerB != targetPlayer && !Physics.Linecast(transform.position + Vector3.up * 0.3f, playerControllerB.transform.position, StartOfRound.Instance.collidersAndRoomMask))
                {
                    targetPlayer = playerControllerB;
                }
            }
        }

        /// <summary>
        /// Relays a chase start from whichever client noticed its player to every client.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void BeginChasingPlayerServerRpc(int playerObjectId)
        {
            BeginChasingPlayerClientRpc(playerObjectId);
        }
        [ClientRpc]
        public void BeginChasingPlayerClientRpc(int playerObjectId)
        {
            // Every client beeps, enters state 1 locally and starts following the player at that
            // index in allPlayerScripts.
            MakeBeep();
            SwitchToBehaviourStateOnLocalClient(1);
            SetMovingTowardsTargetPlayer(StartOfRound.Instance.allPlayerScripts[playerObjectId]);
        }

        [ServerRpc(RequireOwnership = false)]
        public void MakeBeepNoiseServerRpc()
        {
            MakeBeepNoiseClientRpc();
        }

        [ClientRpc]
        public void MakeBeepNoiseClientRpc()
        {
            MakeBeep();
        }

        /// <summary>
        /// Plays the beep locally and over walkie-talkies; a local player within 15 units jumps to
        /// fear level 0.2.
        /// </summary>
        private void MakeBeep() //beep sound
        {
            creatureVoice.PlayOneShot(beepSFX);
            WalkieTalkie.TransmitOneShotAudio(creatureVoice, beepSFX, 1f);
            if (Vector3.Distance(GameNetworkManager.Instance.localPlayerController.transform.position, transform.position) < 15f)
            {
                GameNetworkManager.Instance.localPlayerController.JumpToFearLevel(0.2f, true);
            }
        }

        public override void OnCollideWithPlayer(Collider other)
        {
            base.OnCollideWithPlayer(other);
        }

        [ServerRpc(RequireOwnership = false)]
        public void HitPlayerServerRpc(int playerId)
        {
            HitPlayerClientRpc(playerId);
        }

        [ClientRpc]
        public void HitPlayerClientRpc(int playerId)
        {
        }

        public override void KillEnemy(bool destroy = false)
        {
            base.KillEnemy(destroy);
        }

        public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
        {
            // After the base hit handling, a living sentinel is slowed to speed 2. Its chase ramp
            // is reset to between -2.8 and -2, so it must climb back from below zero, and it gets
            // a fresh random DamageOffset and a cleared velocity average.
            base.HitEnemy(force, playerWhoHit);
            if (!isEnemyDead)
            {
                agent.speed = 2f;
                // Starting from 10 HP, hits of force 1 kill on the tenth; only the owner carries
                // out the kill.
                enemyHP -= force;
                agentSpeedWithNegative = Random.Range(-2.8f, -2f);
                lastTimeHit = Time.realtimeSinceStartup;
                averageVelocity = 0f;
                RoundManager.PlayRandomClip(creatureVoice, hurtSFX);
                DamageOffset = Random.Range(-1.5f, 1.5f);
                if (enemyHP <= 0 && IsOwner)
                {
                    KillEnemyOnOwnerClient();
                }
            }
        }
    }
}
