using BepInEx.Logging;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using System;
using Random = UnityEngine.Random;

namespace SentinelMod
{
    /// <summary>
    /// Counts music-playing boomboxes entering this trigger on the parent SentinelAI; the count
    /// drives dancing.
    /// </summary>
    public class SentinelBoomboxTrigger: MonoBehaviour
    {
        void OnTriggerEnter(Collider collider)
        {
            if(collider.gameObject.GetComponent<BoomboxItem>() == null) return;
            // Enter and exit check isPlayingMusic at that moment, so a boombox whose music starts
            // or stops while inside shifts the count.
            if (collider.gameObject.GetComponent<BoomboxItem>().isPlayingMusic)
            {
                transform.parent.gameObject.GetComponent<SentinelAI>().boomboxInRange++;
                Debug.Log("Sentinel started dancing to boombox audio :D");
            }
        }

        void OnTriggerExit(Collider collider)
        {
            if (collider.gameObject.GetComponent<BoomboxItem>() == null) return;
            if (collider.gameObject.GetComponent<BoomboxItem>().isPlayingMusic)
            {
                transform.parent.gameObject.GetComponent<SentinelAI>().boomboxInRange--;
                Debug.Log("Sentinel stopped dancing to boombox audio :(");
            }
        }
    }
}
