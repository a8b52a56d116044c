/*
 * Turns its own object off on the first fixed step after disableTime; callers set that field to a
 * later Time.fixedTime value.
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
    public class DelayedDisable: MonoBehaviour
    {
        /// <summary>
        /// Starts at zero, so unless a later time is set the object switches off at its next fixed
        /// step.
        /// </summary>
        public float disableTime = 0f;
        
        private void FixedUpdate()
        {
            if (Time.fixedTime > disableTime)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
