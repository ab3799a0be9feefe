// Stand-in for Mirror: no network; the server is its own only client, so Commands and ClientRpcs run here.
using UnityEngine;
namespace Mirror;

public class NetworkBehaviour : MonoBehaviour
{
    public bool isServer { get; internal set; }
    public virtual void OnStartServer() { }
}

public static class NetworkServer
{
    public static void Spawn(GameObject obj)
    {
        foreach (NetworkBehaviour behaviour in obj.transform.GetComponentsInChildren<NetworkBehaviour>())
        {
            behaviour.isServer = true;
            behaviour.OnStartServer();
        }
    }
}

public class SyncVarAttribute : Attribute { public string hook; }
/// <summary>
/// Inert here; Mirror's weaver acts on these attributes.
/// </summary>
public class ServerAttribute : Attribute;
public class ClientRpcAttribute : Attribute;
public class CommandAttribute : Attribute { public bool requiresAuthority; }
