/*
 * Drives a networked enemy through a state machine that runs only on the server. Every state
 * except Ragdoll is a coroutine that loops or waits until CurrentState changes, and
 * TransitionToState is the one place that stops the old coroutine and starts the next. Targets
 * come from the FOV component's closest target, which leads to Chase, and from
 * HandleNoiseDetected, which leads to Investigate. The state is a SyncVar, and animator flags and
 * one-shot sounds reach clients through ClientRpcs that the host skips.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.AI;

public class EnemyAI : NetworkBehaviour
{
    //Movement settings
    [Header("Movement Settings")]
    [SerializeField] private float patrolSpeed;
    [SerializeField] private float chaseSpeed;
    /// <summary>
    /// Radius of the OverlapSphere in FindNewDestination; only colliders on destinationLayerMask
    /// count as patrol points, and the editor gizmo draws this same radius.
    /// </summary>
    [SerializeField] private float destinationSearchRadius = 10f;
    [SerializeField] private LayerMask destinationLayerMask;

    
    //Animation settings
    [Header("Animation States")]
    [SerializeField] private List<EnemyState> isWalkingStates;
    [SerializeField] private List<EnemyState> isAttackingStates;
    [SerializeField] private List<EnemyState> isStandingUpStates;
    
    //Components
    private NavMeshAgent _agent;
    private Animator _anim;
    private EnemyRagdoll _enemyRagdoll;
    private EnemyFOV _enemyFOV;
    private EnemyAttack _enemyAttack;
    private EnemyNoiseListener _noiseListener;
    private EnemyAnimationEvents _enemyAnimationEvents;
    
    //Variables
    private Vector3 _lastKnownTargetPosition;
    /// <summary>
    /// Refreshed from the FOV on every CheckForTarget call; null when nothing is seen.
    /// </summary>
    private Transform _currentTarget;
    /// <summary>
    /// Handle of the running state coroutine, so the next transition can stop it; Ragdoll starts
    /// none.
    /// </summary>
    private Coroutine _stateCoroutine;

    /// <summary>
    /// Written only inside TransitionToState; the state loops poll it to know when to exit.
    /// </summary>
    [SyncVar(hook = nameof(OnStateChanged))] public EnemyState CurrentState; // Server-controlled state

    public enum EnemyState
    {
        Idle,
        Patrol,
        Chase,
        Investigate,
        Attack,
        Ragdoll,
        StandUp,
    }

    private void Awake()
    {
        _agent = GetComponent<NavMeshAgent>();
        _anim = GetComponentInChildren<Animator>();
        _enemyRagdoll = GetComponent<EnemyRagdoll>();
        _enemyFOV = GetComponent<EnemyFOV>();
        _enemyAttack = GetComponent<EnemyAttack>();
        _noiseListener = GetComponent<EnemyNoiseListener>();
        _enemyAnimationEvents = GetComponentInChildren<EnemyAnimationEvents>();
    }

    #region Server Logic

    public override void OnStartServer()
    {
        base.OnStartServer();
        TransitionToState(EnemyState.Patrol);
    }

    [Server]
    private void TransitionToState(EnemyState newState)
    {
        // Re-entering the current state does nothing, so CheckForTarget calls during Chase don't
        // restart the chase loop or replay its sound.
        if (CurrentState == newState) return;

        // Stopping the old loop first means only one state coroutine steers the agent afterwards.
        if (_stateCoroutine != null)
            StopCoroutine(_stateCoroutine);

        // Set before the coroutine starts because each state loop tests CurrentState on entry.
        CurrentState = newState; // Assigning the SyncVar syncs the state
        OnStateChanged(CurrentState, newState);

        switch (newState)
        {
            case EnemyState.Idle:
                _stateCoroutine = StartCoroutine(IdleState());
                break;

            case EnemyState.Patrol:
                _stateCoroutine = StartCoroutine(PatrolState());
                break;

            case EnemyState.Chase:
                _stateCoroutine = StartCoroutine(ChaseState());
                break;

            case EnemyState.Investigate:
                _stateCoroutine = StartCoroutine(InvestigateState());
                break;

            case EnemyState.Attack:
                _stateCoroutine = StartCoroutine(AttackState());
                break;

            // Ragdoll starts no coroutine; it only switches off the agent and animator until
            // StandUpFromRagdoll is called.
            case EnemyState.Ragdoll:
                RagdollState();
                break;
            
            case EnemyState.StandUp:
                _stateCoroutine = StartCoroutine(StandUpState());
                break;
            
        }
    }

    // Sync state changes across clients
    private void OnStateChanged(EnemyState oldState, EnemyState newState)
    {
        UpdateAnimations(newState); // Update animations on all clients
        if (isServer)
        {
            RpcUpdateVisualState(newState); // Notify all clients
        }
    }

    // Notify clients of state change for animations and visuals
    [ClientRpc]
    private void RpcUpdateVisualState(EnemyState state)
    {
        // The host already updated its animator in OnStateChanged, so only remote clients apply it
        // here.
        if (isServer) return;

        UpdateAnimations(state); // Update animations on remote clients
    }

    
    
    // Update animator states
    private void UpdateAnimations(EnemyState state)
    {
        // Example: if Patrol is only in isWalkingStates, Patrol sets isWalking true and the other
        // two false. Layer 1 gets full weight only in Attack, the layer AttackState plays its
        // swing on.
        _anim.SetBool("isWalking", isWalkingStates.Contains(state));
        _anim.SetBool("isAttacking", isAttackingStates.Contains(state));
        _anim.SetBool("isStandingUp", isStandingUpStates.Contains(state));
        _anim.SetLayerWeight(1, state == EnemyState.Attack ? 1 : 0);
    }

    [Server]
    private IEnumerator IdleState()
    {
        // Using its own position as the destination halts the agent while keeping it enabled.
        _agent.SetDestination(transform.position); // Stop moving
        ChangeSpeed(patrolSpeed);

        // Idle duration
        float idleDuration = Random.Range(4f, 8f);
        yield return new WaitForSeconds(idleDuration);

        // Transition to Patrol state
        if (CurrentState == EnemyState.Idle)
        {
            TransitionToState(EnemyState.Patrol);
        }
    }

    [Server]
    private IEnumerator PatrolState()
    {
        ChangeSpeed(patrolSpeed);

        while (CurrentState == EnemyState.Patrol)
        {
            // A new random point is picked when there is no path or the agent is within 0.5 units
            // of it; if none is found, the next frame tries again.
            if (!_agent.hasPath || _agent.remainingDistance < 0.5f)
                FindNewDestination();

            // Check for visual or sound detection
            CheckForTarget();

            yield return null;
        }
    }

    [Server]
    private IEnumerator ChaseState()
    {
        ChangeSpeed(chaseSpeed);
        PlayGlobalSound(FMODEvents.Instance.enemyChaseStarted, transform.position);

        while (CurrentState == EnemyState.Chase)
        {
            CheckForTarget();
            // A null target, or a player who is ragdolled or dead, ends the chase; yield break
            // leaves the loop at once.
            if (_currentTarget == null || IsTargetDeadOrRagdoll(_currentTarget))
            {
                // Lose the target and switch state.
                TransitionToState(EnemyState.Patrol);
                yield break;
            }

            _lastKnownTargetPosition = _currentTarget.position;
            _agent.SetDestination(_lastKnownTargetPosition);

            // Switch to attack when close.
            if (_agent.remainingDistance < 2f)
            {
                TransitionToState(EnemyState.Attack);
            }

            yield return null;
        }
    }

    [Server]
    private IEnumerator InvestigateState()
    {
        ChangeSpeed(chaseSpeed);
        PlayGlobalSound(FMODEvents.Instance.enemyNoiseHeard, transform.position);
        // Aimed once at the last heard position; a second noise during Investigate is dropped by
        // TransitionToState, so the destination isn't renewed.
        _agent.SetDestination(_noiseListener.lastHeardPosition);

        while (CurrentState == EnemyState.Investigate)
        {
            // pathPending is checked so a path still being computed is not taken for arrival.
            if (!_agent.pathPending && _agent.remainingDistance < 0.5f)
            {
                TransitionToState(EnemyState.Patrol);
            }

            CheckForTarget();
            yield return null;
        }
    }

    [Server]
    private IEnumerator AttackState()
    {
        // Plays the swing on layer 1 from time 0, so each attack restarts the clip.
        _anim.Play("enemySwingMelee", 1, 0f); // Restart attack animation
        float attackDuration = _enemyAnimationEvents.GetAnimationClipLength("enemySwingMelee");
        float attackTimer = 0f;

        // Frame times add up until the clip length is reached, e.g. a 1.2 s clip at 60 fps lasts
        // about 72 frames; a clip that isn't found gives length 0 and the enemy goes straight to
        // Idle.
        while (attackTimer < attackDuration)
        {
            // The agent follows the target during the swing; if it goes null, it keeps heading to
            // the last seen position.
            if (_currentTarget != null)
            {
                _lastKnownTargetPosition = _currentTarget.position;
            }

            _agent.SetDestination(_lastKnownTargetPosition);

            attackTimer += Time.deltaTime; // Track elapsed time
            yield return null;
        }

        // After attack completes, transition to Idle
        TransitionToState(EnemyState.Idle);
    }

    [Server]
    private void RagdollState()
    {
        _agent.enabled = false;
        _anim.enabled = false;
    }

    [Server]
    private IEnumerator StandUpState()
    {
        // Disable ragdoll and sync it to all clients.
        _enemyRagdoll.CmdDisableRagdoll();
        
        // Enable NavMeshAgent and Animator for server logic and transition to Idle state after stand-up animation.
        _agent.enabled = true;
        _anim.enabled = true;
        // Layer 0 restarts from time 0 so the stand-up plays from its beginning.
        _anim.Play("enemyStandUpB", 0, 0f);

        // The wait equals the clip length, so a clip name that isn't found adds no timed delay
        // before Idle.
        float standUpDuration = _enemyAnimationEvents.GetAnimationClipLength("enemyStandUpB");
        yield return new WaitForSeconds(standUpDuration);

        // Transition to Idle after stand-up
        TransitionToState(EnemyState.Idle);
    }

    [Server]
    private void FindNewDestination()
    {
        // Detect nearby valid destinations
        Collider[] nearbyDestinations = Physics.OverlapSphere(transform.position, destinationSearchRadius, destinationLayerMask);

        // An empty result keeps the current path; PatrolState retries on later frames.
        if (nearbyDestinations.Length > 0)
        {
            // Integer Random.Range excludes the upper bound, so every index from 0 to Length-1 can
            // be chosen.
            Transform newDestination = nearbyDestinations[Random.Range(0, nearbyDestinations.Length)].transform;
            _agent.SetDestination(newDestination.position);
        }
    }

    [Server]
    private void CheckForTarget()
    {
        // Chase starts only if the closest target isn't a ragdolled or dead player.
        _currentTarget = _enemyFOV.closestTarget;

        // Validate the state of the target.
        if (_currentTarget != null && !IsTargetDeadOrRagdoll(_currentTarget))
        {
            TransitionToState(EnemyState.Chase);
        }
    }

    [Server]
    private bool IsTargetDeadOrRagdoll(Transform target)
    {
        // Targets with no PlayerMovement in their parents count as alive.
        PlayerMovement playerMovement = target.GetComponentInParent<PlayerMovement>();
        return playerMovement != null &&
               (playerMovement.CurrentState == PlayerMovement.PlayerState.Ragdoll ||
                playerMovement.CurrentState == PlayerMovement.PlayerState.Death);
    }
    
    [Server]
    private void ChangeSpeed(float newSpeed)
    {
        _agent.speed = newSpeed;
    }

    /// <summary>
    /// Plays on the server first, then asks clients; the RPC returns early on the host so it isn't
    /// heard twice there.
    /// </summary>
    [Server]
    private void PlayGlobalSound(EventReference soundEvent, Vector3 position)
    {
        // Play sound on server-side listeners
        AudioManager.Instance.PlayOneShot(soundEvent, position);

        // Rpc sound to all clients.
        RpcPlayGlobalSound(soundEvent, position);
    }

    [ClientRpc]
    private void RpcPlayGlobalSound(EventReference soundEvent, Vector3 position)
    {
        if (isServer) return;

        // Play sound locally on each remote client
        AudioManager.Instance.PlayOneShot(soundEvent, position);
    }


    //PUBLIC
    [Server]
    public void HandleNoiseDetected(Vector3 noisePosition)
    {
        // Ignore if in Ragdoll or StandUp states
        if (CurrentState == EnemyState.Ragdoll || CurrentState == EnemyState.StandUp)
            return;
        
        // Chase and Attack outrank noises; from Idle or Patrol the enemy moves to Investigate, and
        // from Investigate the call changes nothing.
        if (CurrentState == EnemyState.Chase || CurrentState == EnemyState.Attack)
            return;

        TransitionToState(EnemyState.Investigate);
    }
    
    [Server]
    public void TriggerRagdoll()
    {
        TransitionToState(EnemyState.Ragdoll);
    }
    
    /// <summary>
    /// Ragdoll runs no loop and HandleNoiseDetected ignores it, so this call is the way out of it.
    /// </summary>
    [Server]
    public void StandUpFromRagdoll()
    {
        // Stand back up after ragdoll ends
        TransitionToState(EnemyState.StandUp);
    }
    
    
    //DEBUG
    //Debug Gizmo.
    private void OnDrawGizmos()
    {
        
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, destinationSearchRadius);
        
    }

    #endregion
}
