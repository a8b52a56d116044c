using System;
using System.IO;
using SentinelMod;
using UnityEngine;
using Xunit;

// The stand-in's scene and clock are static, so tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LoadingTests
{
    public static string log(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter writer = new StringWriter();
        Console.SetOut(writer);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return writer.ToString();
    }

    [Fact]
    public void LoadingRegistersEachThingOnce()
    {
        Host host = new Host();
        host.run(0.1f);
        // Loading again and waking the game again puts nothing in twice.
        host.load();
        host.round.gameObject.SendMessage("Awake");
        host.terminal.gameObject.SendMessage("Awake");
        host.boombox.gameObject.SendMessage("Start");

        SpawnableEnemyWithRarity enemy = Assert.Single(host.round.levels[0].Enemies);
        Assert.Equal("Sentinel", enemy.enemyType.enemyName);
        Assert.Equal(80, enemy.rarity);
        Assert.Equal("SentinelTerminal", Assert.Single(host.terminal.enemyFiles).name);
        Assert.Equal("BoomboxMusicMammoth", Assert.Single(host.boombox.musicAudios).name);
        Assert.Equal("bullet_tracer", AubPiggyback.getPrefabRegistry("SentinelBulletTracer").name);
        Assert.Equal("sentinel_engine", AubPiggyback.getSFXRegistry("SentinelEngine").name);
    }

    [Fact]
    public void MissingBundleRegistersNothing()
    {
        string bundle = Path.Combine(AppContext.BaseDirectory, "sentinelbundle");
        File.Move(bundle, bundle + ".away");
        try
        {
            // As in a fresh process: nothing registered yet.
            AubPiggyback.prep();
            Host host = null;
            Assert.Contains("Failed to load custom assets.", log(() => host = new Host()));
            host.run(0.1f);
            Assert.Empty(host.round.levels[0].Enemies);
            Assert.Empty(host.terminal.enemyFiles);
            Assert.Empty(host.boombox.musicAudios);
            Assert.Null(AubPiggyback.getPrefabRegistry("SentinelBulletTracer"));
        }
        finally
        {
            File.Move(bundle + ".away", bundle);
        }
    }
}
