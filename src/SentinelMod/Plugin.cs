/*
 * At plugin load, reports the load stage and opens the sentinelbundle asset bundle from the
 * plugin's own folder. It then passes the sentinel enemy type, terminal entry, boombox clip,
 * tracer prefab and engine sound to AubPiggyback and calls execute last. prep runs before any add
 * or registry call. The keys SentinelBulletTracer and SentinelEngine are the ones SentinelAI reads
 * back when it spawns tracers and starts its engine loop.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using BepInEx;
using BepInEx.Logging;
using GameNetcodeStuff;

namespace SentinelMod
{
    [BepInPlugin(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
    public class Plugin : BaseUnityPlugin
    {

        // ============= AWAKE()
        private void Awake()
        {
            AubPiggyback.ModLoadStage(PluginInfo.PLUGIN_NAME);

            // * custom assets start

            string assemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            AubPiggyback.assetBundle = AssetBundle.LoadFromFile(Path.Combine(assemblyLocation, "sentinelbundle"));
            // Returning here skips every later registration and execute, so no enemy, terminal
            // entry or registry item is added when the bundle is missing.
            if (AubPiggyback.assetBundle == null)
            {
                Logger.LogError("Failed to load custom assets.");
                return;
            }
            Debug.Log($"Mod ({AubPiggyback.modName}) Loaded custom assets :)");

            SpawnableEnemyWithRarity newEnemy = new SpawnableEnemyWithRarity();
            newEnemy.enemyType = AubPiggyback.assetBundle.LoadAsset<EnemyType>("Assets/LethalCompany/Mods/SentinelMod/Sentinel.asset");
            // Spawn weight handed on with the enemy type.
            newEnemy.rarity = 80;
            
            AubPiggyback.prep();

            AubPiggyback.addEnemy(newEnemy, 82267);
            AubPiggyback.addTerminalNode(AubPiggyback.assetBundle.LoadAsset<TerminalNode>("Assets/LethalCompany/Mods/SentinelMod/SentinelTerminal.asset"));


            AubPiggyback.addBoomboxAudio(AubPiggyback.assetBundle.LoadAsset<AudioClip>("Assets/LethalCompany/Mods/SentinelMod/sfx/BoomboxMusicMammoth.ogg"));
            AubPiggyback.setPrefabRegistry("SentinelBulletTracer", AubPiggyback.assetBundle.LoadAsset<GameObject>("Assets/LethalCompany/Mods/SentinelMod/bullet_tracer.prefab"));
            AubPiggyback.setSFXRegistry("SentinelEngine", AubPiggyback.assetBundle.LoadAsset<AudioClip>("Assets/LethalCompany/Mods/SentinelMod/sfx/sentinel_engine.wav"));
            // * custom assets end

            // ✅ execute like usual :)
            AubPiggyback.execute();
        }
    }
}
