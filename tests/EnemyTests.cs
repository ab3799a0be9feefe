/*
 * Drives the enemy through its states frame by frame in the scene Scene.Build makes, asserting
 * states, agent speed, animator values and console output. xUnit makes a new instance for each
 * test, so every test rebuilds the scene. Console is redirected first, so the lines printed for
 * FMOD events, Animator plays, warnings and gizmos can be searched with Printed. Time.time carries
 * on between tests, so Run measures from the current time.
 */
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using State = EnemyAI.EnemyState;

// Each test runs the enemy in the example's scene
public class EnemyTests
{
    private readonly StringWriter _output = new();
    private readonly EnemyAI _enemy;
    private readonly PlayerMovement _player;
    private readonly NavMeshAgent _agent;
    private readonly Animator _anim;
    private readonly EnemyNoiseListener _listener;

    public EnemyTests()
    {
        Console.SetOut(_output);
        (_enemy, _player) = Scene.Build();
        _agent = _enemy.GetComponent<NavMeshAgent>();
        _anim = _enemy.GetComponentInChildren<Animator>();
        _listener = _enemy.GetComponent<EnemyNoiseListener>();
        // Spawn comes last, after every component has woken, as in the example.
        NetworkServer.Spawn(_enemy.gameObject);
    }

    // Runs frames for some seconds, or until the enemy leaves whileIn, then expects a state
    private void Run(float seconds, State expected, State? whileIn = null)
    {
        // Steps until end, or until the state differs from whileIn. With no whileIn, the state is
        // compared with itself, so the full time runs. Run(0, …) steps no frame and only asserts.
        // Run(Time.deltaTime, …) steps exactly one frame, since end and the stepped time are the
        // same float sum.
        for (float end = Time.time + seconds; Time.time < end && (whileIn ?? _enemy.CurrentState) == _enemy.CurrentState;) World.Step();
        Assert.Equal(expected, _enemy.CurrentState);
    }

    private void Printed(string text) => Assert.Contains(text, _output.ToString());

    /// <summary>
    /// Six units along forward is inside the 15-unit radius at 0° to the view direction.
    /// </summary>
    private void PlacePlayerInView() => _player.transform.position = _enemy.transform.position + _enemy.transform.forward * 6;

    [Fact]
    public void PatrolsFromPointToPoint()
    {
        // Before any frame runs, the agent already has patrolSpeed and the animator is walking.
        Assert.Equal(2f, _agent.speed);
        Assert.True(_anim.GetBool("isWalking"));
        HashSet<Vector3> reached = new();
        // 500 frames is 10 s. Each check runs before its step, so the start position is checked
        // too.
        for (int frame = 0; frame < 500; frame++, World.Step())
            reached.UnionWith(Scene.Destinations.Where(point => Vector3.Distance(point, _enemy.transform.position) < 0.5f));
        Assert.True(reached.Count > 1);
    }

    [Fact]
    public void ChasesAttacksThenIdlesAndPatrolsAgain()
    {
        PlacePlayerInView();
        Run(Time.deltaTime, State.Chase);
        _player.transform.position = Scene.PlayerStart;
        Run(Time.deltaTime, State.Patrol);
        PlacePlayerInView();
        Run(Time.deltaTime, State.Chase);
        Assert.Equal(3.5f, _agent.speed);
        Printed("ChaseStarted");
        // The enemy chases for up to 3 s, stopping at the first frame that leaves Chase.
        Run(3, State.Attack, State.Chase);
        Assert.Equal(1f, _anim.GetLayerWeight(1));
        Printed("plays enemySwingMelee on layer 1");
        // Attack lasts about the 1 s swing clip: still Attack after 0.9 s, Idle within another 0.2
        // s.
        Run(0.9f, State.Attack);
        Run(0.2f, State.Idle);
        // After the attack, the agent has no distance left to its destination.
        Assert.Equal(0f, _agent.remainingDistance);
        _player.transform.position = Scene.PlayerStart;
        // With the player gone, idling lasts at least 3.5 s, and patrol resumes within a further
        // 4.6 s.
        Run(3.5f, State.Idle);
        Run(4.6f, State.Patrol);
    }

    [Theory]
    [InlineData(PlayerMovement.PlayerState.Ragdoll)]
    [InlineData(PlayerMovement.PlayerState.Death)]
    public void IgnoresADownedPlayer(PlayerMovement.PlayerState state)
    {
        PlacePlayerInView();
        Run(Time.deltaTime, State.Chase);
        _player.CurrentState = state;
        // Within half a second of the player going down, the chase gives way to patrol.
        Run(0.5f, State.Patrol);
    }

    [Fact]
    public void InvestigatesANoiseInRangeUnlessChasing()
    {
        // The enemy is still at the origin, 16 units from this noise, beyond the 15-unit range, so
        // the state stays Patrol.
        _listener.HearNoise(new(0, 0, 16));
        Run(0, State.Patrol);
        // This noise is about 8.5 units away, so it is heard; speed switches to chaseSpeed and
        // NoiseHeard plays at once.
        _listener.HearNoise(new(6, 0, 6));
        Assert.Equal(3.5f, _agent.speed);
        Printed("NoiseHeard");
        Run(2.2f, State.Investigate);
        // Once Investigate ends, the enemy returns to Patrol.
        Run(0.3f, State.Patrol, State.Investigate);

        _listener.HearNoise(new(0, 0, 0));
        PlacePlayerInView();
        Run(Time.deltaTime, State.Chase);
        // While chasing, a heard noise leaves the state at Chase.
        _listener.HearNoise(_enemy.transform.position);
        Run(0, State.Chase);
    }

    [Fact]
    public void RagdollsAndStandsUp()
    {
        Rigidbody limb = _enemy.GetComponentInChildren<Rigidbody>();
        _enemy.TriggerRagdoll();
        // Making the limb non-kinematic lets the later assertion show that standing up makes it
        // kinematic again.
        limb.isKinematic = false;
        // A noise during ragdoll leaves the state at Ragdoll.
        _listener.HearNoise(_enemy.transform.position);
        Assert.False(_agent.enabled || _anim.enabled);
        Run(0, State.Ragdoll);

        _enemy.StandUpFromRagdoll();
        _listener.HearNoise(_enemy.transform.position);
        Assert.True(limb.isKinematic && _agent.enabled && _anim.enabled);
        Printed("plays enemyStandUpB on layer 0");
        // StandUp lasts about the 2 s stand-up clip.
        Run(1.9f, State.StandUp);
        Run(0.2f, State.Idle);
    }

    [Fact]
    public void AnswersTheMessagesUnitySends()
    {
        // The animation messages go to the model, which holds the Animator and
        // EnemyAnimationEvents.
        GameObject model = _anim.gameObject;
        Collider weapon = _enemy.GetComponentInChildren<EnemyWeapon>().GetComponent<Collider>();
        model.SendMessage("EnableWeaponCollider");
        Assert.True(weapon.enabled);
        model.SendMessage("DisableWeaponCollider");
        Assert.False(weapon.enabled);
        // An unknown clip name gives 0 and a warning.
        Assert.Equal(0f, _anim.GetComponent<EnemyAnimationEvents>().GetAnimationClipLength("enemyDance"));
        Printed("Warning: Animation clip enemyDance not found");
        _enemy.gameObject.SendMessage("OnDrawGizmos");
        // No frame has run, so the gizmo sphere is still at the origin.
        Printed("Color { r = 0, g = 1, b = 0, a = 1 } wire sphere at (0.0, 0.0, 0.0), radius 10");
        model.SendMessage("PlayFootstepSound");
        // The model has no local offset, so the footsteps play at the enemy's position.
        Printed($"Footsteps at {_enemy.transform.position}");
    }

    [Fact]
    public void SeesTheNearestTargetInFrontWithinItsRadius()
    {
        EnemyFOV fov = _enemy.GetComponent<EnemyFOV>();
        // Directly behind the enemy, 180° from forward, so the target is not seen.
        _player.transform.position = new(0, 0, -5);
        Assert.Null(fov.closestTarget);
        // Ahead of the enemy but 16 units away, beyond the 15-unit radius.
        _player.transform.position = new(0, 0, 16);
        Assert.Null(fov.closestTarget);

        // Other is about 4.1 units away at about 14° off forward, nearer than the player at 8.
        GameObject other = Scene.Place("Other", 7, new(1, 0, 4));
        _player.transform.position = new(0, 0, 8);
        Assert.Same(other.transform, fov.closestTarget);
        // At 2 units, the player is now nearer than Other.
        _player.transform.position = new(0, 0, 2);
        Assert.Same(_player.transform, fov.closestTarget);
    }
}
