/*
 * Holds only the player's state, which Mirror syncs from the server as a SyncVar.
 */
using Mirror;

public class PlayerMovement : NetworkBehaviour
{
    [SyncVar] public PlayerState CurrentState;

    public enum PlayerState
    {
        Normal,
        Ragdoll,
        Death,
    }
}
