/*
 * Scripts one run against the host scene: spawns the Sentinel, puts the player in front of it for
 * up to 60 frames of shooting, feeds its boombox trigger a playing boombox for one second, then
 * lands ten hits and waits two seconds, printing the state after each phase.
 */
using System;
using SentinelMod;
using UnityEngine;

/// <summary>
/// Starts the game with the mod loaded, spawns the Sentinel with the player ahead of it, and prints
/// what happens.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Host host = new Host();
        SentinelAI sentinel = host.spawn();
        // Host.run turns seconds into round(seconds × 60) frames, so 1/60 s is one frame and 0.1 s
        // is six.
        host.run(1f / 60f);
        Console.WriteLine($"Spawned the {host.round.levels[0].Enemies[0].enemyType.enemyName}: HP {sentinel.enemyHP}");
        host.player.transform.position = new Vector3(0f, 0f, 10f);
        int health = host.player.health;
        for (int frame = 0; frame < 60 && !host.player.isPlayerDead; frame++)
        {
            host.run(1f / 60f);
            if (host.player.health == health) continue;
            health = host.player.health;
            Console.WriteLine($"Shot: player health {health}, state {sentinel.currentBehaviourStateIndex}");
        }

        host.boombox.isPlayingMusic = true;
        GameObject trigger = sentinel.transform.Find("BoomboxTrigger").gameObject;
        // Triggers are not simulated, so the enter and exit messages are sent by hand with the
        // boombox's own collider.
        trigger.SendMessage("OnTriggerEnter", host.boombox.GetComponent<Collider>());
        host.run(1f);
        Console.WriteLine($"Dancing: {sentinel.creatureAnimator.GetBool("dancing")}, agent speed {sentinel.agent.speed}, player health {host.player.health}");
        trigger.SendMessage("OnTriggerExit", host.boombox.GetComponent<Collider>());

        for (int hit = 0; hit < 10; hit++)
        {
            sentinel.HitEnemy(1);
            host.run(0.1f);
            Console.WriteLine($"Hit: HP {sentinel.enemyHP}, dead {sentinel.isEnemyDead}");
        }
        host.run(2f);
        Console.WriteLine($"Death animation: {sentinel.creatureAnimator.GetBool("death")}, engine playing {sentinel.creatureSFX.isPlaying}");
    }
}
