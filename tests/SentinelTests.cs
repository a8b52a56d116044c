using System.Linq;
using GameNetcodeStuff;
using SentinelMod;
using UnityEngine;
using Xunit;

// Each job through a Sentinel that Host spawned from the level's enemy list. Host's player stands
// behind the spawn, out of the Sentinel's sight, until a test moves it.
public class SentinelTests
{
    const string torso = "SentinelModel/sentinel/root/waist/torso";
    const string leftFlare = torso + "/arm.L/hand.L/gun.L/gunflare";
    const string rightFlare = torso + "/arm.R/hand.R/gun.R/gunflare";

    static Light headLight(SentinelAI sentinel) => sentinel.transform.Find(torso + "/head/Point Light").GetComponent<Light>();

    // Stunned by the player, it chases without seeing anyone.
    static void stun(Host host, SentinelAI sentinel, float seconds)
    {
        sentinel.stunnedByPlayer = host.player;
        sentinel.stunNormalizedTimer = seconds;
        host.run(0.1f);
    }

    static void drive(Host host, SentinelAI sentinel, float step, int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            sentinel.transform.position += new Vector3(step, 0f, 0f);
            host.run(1f / 60f);
        }
    }

    [Fact]
    public void SpawnsAndRoams()
    {
        Host host = new Host();
        SentinelAI sentinel = host.spawn();
        host.run(0.1f);

        Assert.NotNull(headLight(sentinel));
        Assert.NotNull(sentinel.transform.Find(leftFlare).GetComponent<DelayedDisable>());
        Assert.NotNull(sentinel.transform.Find(rightFlare).GetComponent<DelayedDisable>());
        Assert.NotNull(sentinel.transform.Find("BoomboxTrigger").GetComponent<SentinelBoomboxTrigger>());
        Assert.Equal(10, sentinel.enemyHP);
        Assert.Equal(0, sentinel.currentBehaviourStateIndex);
        Assert.Same(AubPiggyback.getSFXRegistry("SentinelEngine"), sentinel.creatureSFX.clip);
        Assert.True(sentinel.creatureSFX.loop && sentinel.creatureSFX.isPlaying);
        Assert.True(sentinel.searchForPlayers.inProgress);

        float width = sentinel.searchForPlayers.searchWidth;
        sentinel.FinishedCurrentSearchRoutine();
        Assert.Equal(width + 10f, sentinel.searchForPlayers.searchWidth);
        for (int i = 0; i < 20; i++) sentinel.FinishedCurrentSearchRoutine();
        Assert.Equal(150f, sentinel.searchForPlayers.searchWidth);
    }

    [Fact]
    public void NoticesAPlayerInSightOrOneWhoStunnedIt()
    {
        Host host = new Host();
        SentinelAI sentinel = host.spawn();
        host.player.transform.position = new Vector3(0f, 0f, 20f);
        GameObject wall = host.wall(new Vector3(0f, 1f, 10f), new Vector3(4f, 4f, 1f));
        host.run(1f);
        Assert.Equal(0, sentinel.currentBehaviourStateIndex);

        Object.Destroy(wall);
        host.run(0.5f);
        Assert.Equal(1, sentinel.currentBehaviourStateIndex);
        Assert.Same(host.player, sentinel.targetPlayer);
        Assert.Equal(Color.red, headLight(sentinel).color);

        host = new Host();
        sentinel = host.spawn();
        host.run(0.5f);
        stun(host, sentinel, 1f);
        Assert.Equal(1, sentinel.currentBehaviourStateIndex);
    }

    [Fact]
    public void ChaseLosesAndFindsThePlayer()
    {
        Host host = new Host();
        SentinelAI sentinel = host.spawn();
        host.player.transform.position = new Vector3(0f, 0f, 10f);
        host.run(0.6f);
        Assert.Equal(1, sentinel.currentBehaviourStateIndex);

        // A player within 1.5 units becomes the target; the wall hides the other.
        GameObject near = new GameObject("Near") { layer = 3 };
        near.transform.position = new Vector3(1.2f, 0f, 0f);
        near.AddComponent<BoxCollider>();
        PlayerControllerB nearPlayer = near.AddComponent<PlayerControllerB>();
        GameObject wall = host.wall(new Vector3(0f, 1f, 5f), new Vector3(10f, 4f, 1f));
        host.run(0.3f);
        Assert.Same(nearPlayer, sentinel.targetPlayer);
        Object.Destroy(near);

        // About 24 sight checks without the target, then a search of width 50 where it was last seen
        host.run(1.5f);
        Assert.False(sentinel.searchForPlayers.inProgress);
        host.run(1.5f);
        Assert.True(sentinel.searchForPlayers.inProgress);
        Assert.Equal(50f, sentinel.searchForPlayers.searchWidth);
        Assert.False(sentinel.movingTowardsTargetPlayer);

        Object.Destroy(wall);
        host.run(0.5f);
        Assert.False(sentinel.searchForPlayers.inProgress);
        Assert.Same(host.player, sentinel.targetPlayer);

        // Never seen again: back to roaming with the chase settings reset
        host.wall(new Vector3(0f, 1f, 5f), new Vector3(10f, 4f, 1f));
        host.run(30f);
        Assert.Equal(0, sentinel.currentBehaviourStateIndex);
        Assert.Equal(0f, sentinel.agent.stoppingDistance);
        Assert.Equal(1.5f, sentinel.openDoorSpeedMultiplier);
        Assert.False(sentinel.useSecondaryAudiosOnAnimatedObjects);
    }

    [Fact]
    public void ShootsThePlayerFromAlternatingGuns()
    {
        Host host = new Host();
        SentinelAI sentinel = host.spawn();
        host.player.transform.position = new Vector3(0f, 0f, 10f);
        GameObject left = sentinel.transform.Find(leftFlare).gameObject;
        GameObject right = sentinel.transform.Find(rightFlare).gameObject;
        for (int i = 0; i < 60 && host.player.health == 100; i++) host.run(1f / 60f);
        Assert.Equal(92, host.player.health);
        Assert.Equal(1f, host.player.fearLevel);
        Assert.True(left.activeSelf);
        Assert.False(right.activeSelf);
        GameObject tracer = Engine.scene.Single(g => g.GetComponent<SentinelGunTracer>() != null);

        // The flare hides 0.05 s later; the impact shows where the shot hit the player's box.
        host.run(0.1f);
        Assert.False(left.activeSelf);
        Transform impact = tracer.transform.Find("bullet_impact");
        Assert.True(impact.GetComponent<ParticleSystem>().isPlaying);
        Assert.Equal(9.25f, impact.position.z, 0.01f);

        host.run(0.06f);
        Assert.Equal(84, host.player.health);
        Assert.True(right.activeSelf);
        host.run(0.6f);
        Assert.False((bool)tracer);

        host.run(2f);
        Assert.True(host.player.isPlayerDead);
        Assert.Equal(0, host.round.livingPlayers);

        // A miss, past the floor's edge: the impact lies 10 units along the shot from its start.
        host = new Host();
        sentinel = host.spawn();
        sentinel.transform.position = new Vector3(1000f, 0f, 0f);
        host.run(0.1f);
        stun(host, sentinel, 0.5f);
        SentinelGunTracer miss = Engine.scene.Select(g => g.GetComponent<SentinelGunTracer>()).First(t => t != null);
        host.run(0.05f);
        Assert.Equal(10f, Vector3.Distance(miss.StartPos, miss.transform.Find("bullet_impact").position), 0.02f);
    }

    [Fact]
    public void SpeedFollowsTheChase()
    {
        Host host = new Host();
        SentinelAI sentinel = host.spawn();
        host.run(0.1f);
        Assert.Equal(6f, sentinel.agent.speed);
        Assert.Equal(26f, sentinel.agent.acceleration);

        stun(host, sentinel, 0.5f);
        Assert.Equal(0.1f, sentinel.agent.speed);
        host.run(1f);
        float speed = sentinel.agent.speed;
        host.run(1f);
        Assert.Equal(speed + sentinel.SpeedIncreaseRate, sentinel.agent.speed, 0.05f);

        // A hit makes it back off, then build 4.25 a second faster for a second
        sentinel.HitEnemy(1);
        host.run(1f / 60f);
        speed = sentinel.agent.speed;
        Assert.True(speed < 0f);
        host.run(0.5f);
        Assert.Equal(speed + (sentinel.SpeedIncreaseRate + 4.25f) * 0.5f, sentinel.agent.speed, 0.05f);

        sentinel.SpeedIncreaseRate = 100f;
        host.run(1f);
        Assert.Equal(16f, sentinel.agent.speed);

        // A second chase starts slow again.
        sentinel.SpeedIncreaseRate = 1f;
        sentinel.SwitchToBehaviourState(0);
        host.run(0.1f);
        stun(host, sentinel, 0.2f);
        host.run(0.5f);
        Assert.True(sentinel.agent.speed < 1f);
    }

    [Fact]
    public void WallHitShakesTheCameraAndCutsTheSpeed()
    {
        Host host = new Host();
        SentinelAI sentinel = host.spawn();
        host.run(0.5f);
        stun(host, sentinel, 0.1f);
        host.run(1f);
        host.player.transform.position = new Vector3(6f, 0f, -4f);

        // Fast, then suddenly slow
        drive(host, sentinel, 0.15f, 40);
        float speed = sentinel.agent.speed;
        string log = LoadingTests.log(() => drive(host, sentinel, 0.05f, 1));
        Assert.Contains("Camera shake: Big", log);
        Assert.Equal(speed * 0.2f, sentinel.agent.speed, 0.05f);

        // Between 15 and 24 units away: the small shake
        host.player.transform.position = new Vector3(12f, 0f, -20f);
        drive(host, sentinel, 0.15f, 40);
        Assert.Contains("Camera shake: Small", LoadingTests.log(() => drive(host, sentinel, 0.05f, 1)));
    }

    [Fact]
    public void CrawlsUnderLowCeilingsAndAlongWalls()
    {
        Host host = new Host();
        SentinelAI sentinel = host.spawn();
        Animator animator = sentinel.creatureAnimator;
        GameObject ceiling = host.wall(new Vector3(0f, 3f, 0f), new Vector3(4f, 1f, 4f));
        host.run(0.1f);
        Assert.True(animator.GetBool("crawling"));

        Object.Destroy(ceiling);
        host.run(1.8f);
        Assert.True(animator.GetBool("crawling"));
        host.run(0.4f);
        Assert.False(animator.GetBool("crawling"));
        Assert.False(animator.GetBool("left_arm_crawl"));
        Assert.Equal(0f, animator.GetFloat("updown"));

        host.wall(new Vector3(-3.5f, 1f, 0f), new Vector3(1f, 2f, 1f));
        host.run(0.1f);
        Assert.True(animator.GetBool("left_arm_crawl"));
        Assert.False(animator.GetBool("right_arm_crawl"));
        host.wall(new Vector3(3.5f, 1f, 0f), new Vector3(1f, 2f, 1f));
        host.run(0.1f);
        Assert.True(animator.GetBool("right_arm_crawl"));
    }

    [Fact]
    public void DiesAfterTenHits()
    {
        Host host = new Host();
        SentinelAI sentinel = host.spawn();
        host.run(0.1f);
        sentinel.HitEnemy(1);
        Assert.Equal(9, sentinel.enemyHP);
        Assert.Equal(2f, sentinel.agent.speed);
        for (int i = 0; i < 9; i++) sentinel.HitEnemy(1);
        Assert.True(sentinel.isEnemyDead);

        host.run(2.1f);
        Assert.True(sentinel.creatureAnimator.GetBool("death"));
        Assert.True(headLight(sentinel).color.r <= 0f);
        Assert.False(sentinel.creatureSFX.isPlaying);
        sentinel.HitEnemy(1);
        Assert.Equal(0, sentinel.enemyHP);
    }

    [Fact]
    public void DancesToPlayingBoomboxes()
    {
        Host host = new Host();
        SentinelAI sentinel = host.spawn();
        host.run(0.1f);
        Animator animator = sentinel.creatureAnimator;
        GameObject trigger = sentinel.transform.Find("BoomboxTrigger").gameObject;
        Collider first = host.boombox.GetComponent<Collider>();
        GameObject other = new GameObject("Boombox");
        Collider second = other.AddComponent<BoxCollider>();
        other.AddComponent<BoomboxItem>().isPlayingMusic = true;

        // A silent boombox, or a collider that is no boombox, changes nothing.
        trigger.SendMessage("OnTriggerEnter", first);
        trigger.SendMessage("OnTriggerEnter", host.player.GetComponent<Collider>());
        host.run(0.1f);
        Assert.Equal(0, sentinel.boomboxInRange);
        Assert.False(animator.GetBool("dancing"));

        host.boombox.isPlayingMusic = true;
        trigger.SendMessage("OnTriggerEnter", first);
        host.run(0.1f);
        Assert.True(animator.GetBool("dancing"));
        Assert.False(animator.GetBool("breakdance"));
        Assert.Equal(0f, sentinel.agent.speed);
        trigger.SendMessage("OnTriggerEnter", second);
        host.run(0.1f);
        Assert.True(animator.GetBool("breakdance"));

        trigger.SendMessage("OnTriggerExit", first);
        trigger.SendMessage("OnTriggerExit", second);
        host.run(0.1f);
        Assert.False(animator.GetBool("dancing"));
        Assert.False(animator.GetBool("breakdance"));

        // Switched off inside, it still leaves the count; switched on inside, it never joined it.
        trigger.SendMessage("OnTriggerEnter", first);
        host.boombox.isPlayingMusic = false;
        trigger.SendMessage("OnTriggerExit", first);
        Assert.Equal(0, sentinel.boomboxInRange);
        trigger.SendMessage("OnTriggerEnter", first);
        host.boombox.isPlayingMusic = true;
        trigger.SendMessage("OnTriggerExit", first);
        Assert.Equal(0, sentinel.boomboxInRange);
    }

    [Fact]
    public void FrightensThePlayer()
    {
        Host host = new Host();
        SentinelAI sentinel = host.spawn();
        PlayerControllerB player = host.player;
        // Looking at the back of a roaming Sentinel
        player.transform.position = new Vector3(0f, 0f, -10f);
        host.run(1f);
        Assert.Equal(0.01f, player.fearLevel);

        // Seen from 20 units at the side, where the first shots miss: no beep fear that far
        player.fearLevel = 0f;
        player.transform.position = new Vector3(14f, 0f, 14f);
        host.run(0.6f);
        Assert.Equal(1, sentinel.currentBehaviourStateIndex);
        Assert.Equal(0f, player.fearLevel);
        // Looking at a chasing one: fear rises past the roaming cap
        player.transform.eulerAngles = new Vector3(0f, 225f, 0f);
        host.run(1f);
        Assert.Equal(0.1f, player.fearLevel, 0.01f);

        // A chase that starts within 15 units beeps fear up to 0.2
        sentinel.SwitchToBehaviourState(0);
        player.fearLevel = 0f;
        player.transform.eulerAngles = Vector3.zero;
        player.transform.position = new Vector3(7f, 0f, 7f);
        host.run(0.6f);
        Assert.Equal(1, sentinel.currentBehaviourStateIndex);
        Assert.Equal(0.2f, player.fearLevel);
    }

    [Fact]
    public void TurnStatesMirrorTheRollAndWeighTheNextLayer()
    {
        Host host = new Host();
        SentinelAI sentinel = host.spawn();
        host.run(0.1f);
        Animator animator = sentinel.creatureAnimator;
        animator.avatarRoot.eulerAngles = new Vector3(0f, 90f, 30f);
        animator.SetBool("turn_around", true);
        ScriptableObject.CreateInstance<SentinelTurn>().OnStateEnter(animator, default, 0);
        Assert.Equal(90f, animator.avatarRoot.eulerAngles.y, 0.01f);
        Assert.Equal(330f, animator.avatarRoot.eulerAngles.z, 0.01f);
        Assert.False(animator.GetBool("turn_around"));

        animator.SetFloat("turn", -0.4f);
        ScriptableObject.CreateInstance<SentinelTurnWeights>().OnStateUpdate(animator, default, 1);
        Assert.Equal(0.4f, animator.GetLayerWeight(2));
    }
}
