using Mirror;
using UnityEngine;

public class EnemyRagdoll : NetworkBehaviour
{
    // Disable the ragdoll on the server and sync it to all clients
    [Command(requiresAuthority = false)]
    public void CmdDisableRagdoll()
    {
        DisableRagdoll();
        RpcDisableRagdoll();
    }

    [ClientRpc]
    private void RpcDisableRagdoll()
    {
        // A host is also a client, and the Command already disabled the ragdoll there.
        if (isServer) return;

        DisableRagdoll();
    }

    private void DisableRagdoll()
    {
        foreach (Rigidbody limb in GetComponentsInChildren<Rigidbody>())
            limb.isKinematic = true;
    }
}
