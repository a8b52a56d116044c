// Stand-in for Unity's physics (UnityEngine): axis-aligned boxes around their object's position,
// rotation ignored. Triggers are not simulated; the host sends OnTriggerEnter/Exit itself.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1f, 1f, 1f);
        internal Vector3 min => transform.position + center - size / 2f;
        internal Vector3 max => transform.position + center + size / 2f;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public Collider collider;
        public float distance;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public static class Physics
    {
        /// <summary>
        /// Only active objects on a masked layer with non-trigger BoxColliders are tested, so rays
        /// never hit triggers here, where Unity's default settings let them.
        /// </summary>
        static IEnumerable<BoxCollider> boxes(int layerMask) => Engine.scene.Where(g => g.activeInHierarchy && (layerMask & 1 << g.layer) != 0).SelectMany(g => g.components.OfType<BoxCollider>()).Where(b => !b.isTrigger);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            foreach (BoxCollider box in boxes(layerMask))
            {
                // Slab test; a ray that starts inside the box has no entry face and does not hit it
                Vector3 lo = box.min, hi = box.max;
                float near = 0f, far = maxDistance;
                int face = -1;
                for (int i = 0; i < 3 && near <= far; i++)
                {
                    if (d[i] == 0f)
                    {
                        if (origin[i] < lo[i] || origin[i] > hi[i]) far = -1f;
                        continue;
                    }
                    float t1 = (lo[i] - origin[i]) / d[i], t2 = (hi[i] - origin[i]) / d[i];
                    if (Math.Min(t1, t2) > near)
                    {
                        near = Math.Min(t1, t2);
                        face = i;
                    }
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (face < 0 || near > far || (hitInfo.collider != null && near >= hitInfo.distance)) continue;
                hitInfo.point = origin + d * near;
                hitInfo.normal = new Vector3(face == 0 ? -Math.Sign(d.x) : 0f, face == 1 ? -Math.Sign(d.y) : 0f, face == 2 ? -Math.Sign(d.z) : 0f);
                hitInfo.collider = box;
                hitInfo.distance = near;
            }
            return hitInfo.collider != null;
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask) => Raycast(start, end - start, out _, (end - start).magnitude, layerMask);

        /// <summary>
        /// queryTriggerInteraction is ignored and trigger boxes are always left out; Unity includes
        /// triggers when it is Collide.
        /// </summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            int count = 0;
            foreach (BoxCollider box in boxes(layerMask).Where(b => count < results.Length))
            {
                Vector3 lo = box.min, hi = box.max;
                Vector3 closest = new Vector3(Math.Clamp(position.x, lo.x, hi.x), Math.Clamp(position.y, lo.y, hi.y), Math.Clamp(position.z, lo.z, hi.z));
                if (Vector3.Distance(position, closest) <= radius) results[count++] = box;
            }
            return count;
        }
    }
}
