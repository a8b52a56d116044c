using BepInEx.Logging;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

namespace SentinelMod
{
    /// <summary>
    /// Counts music-playing boomboxes entering this trigger on the parent SentinelAI; the count
    /// drives dancing.
    /// </summary>
    public class SentinelBoomboxTrigger: MonoBehaviour
    {
        // The boomboxes counted on entering, so each leaves the count as it came in.
        private HashSet<BoomboxItem> countedBoomboxes = new HashSet<BoomboxItem>();

        void OnTriggerEnter(Collider collider)
        {
            if(collider.gameObject.GetComponent<BoomboxItem>() == null) return;
            // A boombox counts if playing as it enters, until it leaves; music that starts or
            // stops while inside changes nothing.
            if (collider.gameObject.GetComponent<BoomboxItem>().isPlayingMusic && countedBoomboxes.Add(collider.gameObject.GetComponent<BoomboxItem>()))
            {
                transform.parent.gameObject.GetComponent<SentinelAI>().boomboxInRange++;
                Debug.Log("Sentinel started dancing to boombox audio :D");
            }
        }

        void OnTriggerExit(Collider collider)
        {
            if (collider.gameObject.GetComponent<BoomboxItem>() == null) return;
            if (countedBoomboxes.Remove(collider.gameObject.GetComponent<BoomboxItem>()))
            {
                transform.parent.gameObject.GetComponent<SentinelAI>().boomboxInRange--;
                Debug.Log("Sentinel stopped dancing to boombox audio :(");
            }
        }
    }
}
