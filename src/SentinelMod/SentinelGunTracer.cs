/*
 * Moves a spawned bullet tracer from its start to the shot's end point, plays an impact effect and
 * sound there, and destroys it once deleteTime passes. TryShoot fills StartPos, EndHitPos,
 * deleteTime and creator right after spawning it.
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
    public class SentinelGunTracer: MonoBehaviour
    {
        public Vector3 StartPos;
        public Vector3 EndHitPos;
        public float deleteTime = 0f;
        public SentinelAI creator;
        public bool firing = false;
        private bool fired = false;
        
        private void FixedUpdate()
        {
            // Destroy takes effect at the end of the frame, so the impact code below can still run
            // on the final step.
            if (Time.fixedTime > deleteTime)
            {
                Destroy(gameObject);
            }
            // The first fixed step only sets firing, so the tracer sits at its spawn point for one
            // step. The second jumps to EndHitPos and plays the impact once, guarded by fired.
            if (firing)
            {
                if (fired) return;
                fired = true;
                transform.position = EndHitPos;
                transform.Find("bullet_impact").position = EndHitPos;
                transform.Find("bullet_impact").gameObject.SetActive(true);
                transform.Find("bullet_impact").gameObject.GetComponent<ParticleSystem>().Play();
                gameObject.GetComponent<AudioSource>().volume = 0.25f;
                gameObject.GetComponent<AudioSource>().PlayOneShot(creator.gunBulletImpactSFX);
            }
            else
            {
                firing = true;
            }
        }
    }
}
