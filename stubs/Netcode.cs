// Stand-in for Unity Netcode (Unity.Netcode): this one process is the host and its only client, so
// an RPC call runs in place.
using System;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsServer => true;
        public bool IsOwner { get; internal set; } = true;
        public virtual void OnNetworkSpawn() { }
    }

    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    public class ClientRpcAttribute : Attribute { }
}
