/*
 * Collects the mod's enemies, terminal nodes, boombox clips, prefabs and sound effects in static
 * collections, and puts the first three into the game through postfixes on StartOfRound.Awake,
 * Terminal.Awake and BoomboxItem.Start. execute names its Harmony instance after modName, so
 * ModLoadStage is called before it; prep empties every collection, so registrations follow it.
 * Because the postfixes read the collections only when a patched object wakes, anything registered
 * after execute still reaches objects that wake later. The prefab and SFX registries are only read
 * back through their getters and are never placed into the game by these hooks.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace SentinelMod
{
    /// <summary>
    /// Keeps this mod's registrations and puts them into the game through Harmony postfixes on the
    /// objects that hold them.
    /// </summary>
    public static class AubPiggyback
    {
        public static string modName;
        public static AssetBundle assetBundle;

        /// <summary>
        /// Only the values reach the game; the int key serves just to let a caller replace its own
        /// entry.
        /// </summary>
        private static Dictionary<int, SpawnableEnemyWithRarity> enemies = new Dictionary<int, SpawnableEnemyWithRarity>();
        private static List<TerminalNode> terminalNodes = new List<TerminalNode>();
        private static List<AudioClip> boomboxAudios = new List<AudioClip>();
        private static Dictionary<string, GameObject> prefabRegistry = new Dictionary<string, GameObject>();
        private static Dictionary<string, AudioClip> sfxRegistry = new Dictionary<string, AudioClip>();
        /// <summary>
        /// Null until execute first runs; once set it is what keeps a second call from patching
        /// again.
        /// </summary>
        private static Harmony harmony;

        public static void ModLoadStage(string name)
        {
            modName = name;
            Debug.Log($"Mod ({modName}) Load stage");
        }

        /// <summary>
        /// Drops everything registered so far by replacing all five collections; the Harmony hooks,
        /// if already made, stay in place and read the new ones.
        /// </summary>
        public static void prep()
        {
            enemies = new Dictionary<int, SpawnableEnemyWithRarity>();
            terminalNodes = new List<TerminalNode>();
            boomboxAudios = new List<AudioClip>();
            prefabRegistry = new Dictionary<string, GameObject>();
            sfxRegistry = new Dictionary<string, AudioClip>();
        }

        // The same id again replaces the enemy kept under it.
        public static void addEnemy(SpawnableEnemyWithRarity enemy, int id)
        {
            enemies[id] = enemy;
        }

        public static void addTerminalNode(TerminalNode node)
        {
            terminalNodes.Add(node);
        }

        public static void addBoomboxAudio(AudioClip clip)
        {
            boomboxAudios.Add(clip);
        }

        public static void setPrefabRegistry(string key, GameObject prefab)
        {
            prefabRegistry[key] = prefab;
        }

        public static GameObject getPrefabRegistry(string key)
        {
            // An unknown key leaves prefab at its default, so the getter returns null instead of
            // throwing; the SFX getter below works the same way.
            prefabRegistry.TryGetValue(key, out GameObject prefab);
            return prefab;
        }

        public static void setSFXRegistry(string key, AudioClip clip)
        {
            sfxRegistry[key] = clip;
        }

        public static AudioClip getSFXRegistry(string key)
        {
            sfxRegistry.TryGetValue(key, out AudioClip clip);
            return clip;
        }

        public static void execute()
        {
            // The game is hooked once; a later load only changes what the hooks put in.
            if (harmony != null) return;
            harmony = new Harmony(modName);
            // Each postfix runs after the patched method returns and receives the patched object
            // through the parameter named __instance, the name Harmony uses to pass it.
            harmony.Patch(AccessTools.Method(typeof(StartOfRound), "Awake"), postfix: new HarmonyMethod(typeof(AubPiggyback), nameof(StartOfRoundAwake)));
            harmony.Patch(AccessTools.Method(typeof(Terminal), "Awake"), postfix: new HarmonyMethod(typeof(AubPiggyback), nameof(TerminalAwake)));
            harmony.Patch(AccessTools.Method(typeof(BoomboxItem), "Start"), postfix: new HarmonyMethod(typeof(AubPiggyback), nameof(BoomboxItemStart)));
            Debug.Log($"Mod ({modName}) Hooked the game");
        }

        // Each postfix first takes out what a name already holds, so every registration lands once
        // however often the game wakes or the mod loads.
        private static void StartOfRoundAwake(StartOfRound __instance)
        {
            foreach (SelectableLevel level in __instance.levels)
            {
                foreach (SpawnableEnemyWithRarity enemy in enemies.Values)
                {
                    // Example: a level already listing an enemy whose type has this name loses
                    // that entry and gets this one at the end, so two wakes still leave one entry;
                    // every level gets the same SpawnableEnemyWithRarity object.
                    level.Enemies.RemoveAll(e => e.enemyType.name == enemy.enemyType.name);
                    level.Enemies.Add(enemy);
                    Debug.Log($"Mod ({modName}) Registered enemy {enemy.enemyType.enemyName} with rarity {enemy.rarity}");
                }
            }
        }

        private static void TerminalAwake(Terminal __instance)
        {
            foreach (TerminalNode node in terminalNodes)
            {
                __instance.enemyFiles.RemoveAll(n => n.name == node.name);
                __instance.enemyFiles.Add(node);
                Debug.Log($"Mod ({modName}) Registered terminal node {node.name}");
            }
        }

        private static void BoomboxItemStart(BoomboxItem __instance)
        {
            foreach (AudioClip clip in boomboxAudios)
            {
                // The array is rebuilt per clip: same-named clips are dropped and this one
                // appended, so [a, b] with a new b registered becomes [a, b'], with the new b
                // last.
                __instance.musicAudios = __instance.musicAudios.Where(c => c.name != clip.name).Append(clip).ToArray();
                Debug.Log($"Mod ({modName}) Registered boombox audio {clip.name}");
            }
        }
    }
}
