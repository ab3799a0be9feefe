// The start: builds the scene, spawns the enemy on the server and runs frames.
using System.Reflection;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using State = EnemyAI.EnemyState;

// Spawn sets isServer and calls OnStartServer on each NetworkBehaviour in the enemy's tree. It
// must follow Build, which adds them all.
var (enemy, player) = Scene.Build();
NetworkServer.Spawn(enemy.gameObject);
// Holds the last state printed. Starting at Idle means a first state other than Idle prints on
// frame 0.
State state = State.Idle;
// 1101 frames of 0.02 s each, about 22 s of game time.
for (int frame = 0; frame <= 1100; frame++)
{
    // Frame 250 is at 5 s. Six units along the enemy's forward is inside the 15-unit view radius
    // and straight ahead.
    if (frame == 250) player.transform.position = enemy.transform.position + enemy.transform.forward * 6; // walks into view
    // PlayerStart is 30 units from the origin, far beyond the view radius of an enemy near the
    // destinations.
    if (frame == 450) player.transform.position = Scene.PlayerStart; // runs off
    if (frame == 525) enemy.GetComponent<EnemyNoiseListener>().HearNoise(new(-3, 0, 3));
    if (frame == 800) enemy.TriggerRagdoll();
    if (frame == 900) enemy.StandUpFromRagdoll();
    // The assignment inside the interpolation updates state, so each change prints once.
    if (enemy.CurrentState != state)
        Console.WriteLine($"{Time.time:F2}s {state = enemy.CurrentState} at {enemy.transform.position}");
    World.Step();
}

public static class Scene
{
    public static readonly Vector3 PlayerStart = new(0, 0, -30);
    public static readonly Vector3[] Destinations = { new(4, 0, 0), new(0, 0, 4), new(-4, 0, 0), new(0, 0, -4) };

    // Builds what the prefabs hold; the enemy wakes as a whole
    public static (EnemyAI enemy, PlayerMovement player) Build()
    {
        // Clear empties the object and coroutine lists but leaves Time.time running. Each Build
        // starts a fresh scene at the current time.
        World.Clear();
        FMODEvents events = new GameObject("Audio").AddComponent<FMODEvents>();
        events.gameObject.AddComponent<AudioManager>();
        events.enemyChaseStarted = new EventReference("event:/Enemy/ChaseStarted");
        events.enemyNoiseHeard = new EventReference("event:/Enemy/NoiseHeard");
        events.enemyFootsteps = new EventReference("event:/Enemy/Footsteps");
        // Layer 6 matches destinationLayerMask below.
        foreach (Vector3 point in Destinations) Place("Destination", 6, point);

        GameObject enemy = new GameObject("Enemy");
        // The enemy stays inactive, so no Awake runs until SetActive(true). EnemyAttack.Awake
        // looks up the weapon child, which is only added just before that call.
        enemy.SetActive(false);
        enemy.AddComponent<NavMeshAgent>();
        enemy.AddComponent<EnemyRagdoll>();
        // Set finds only private instance fields declared on the component's own type. A misspelt
        // name makes GetField return null, and SetValue then throws.
        Set(enemy.AddComponent<EnemyFOV>(), "targetLayerMask", (LayerMask)(1 << 7));
        enemy.AddComponent<EnemyAttack>();
        enemy.AddComponent<EnemyNoiseListener>();
        EnemyAI ai = enemy.AddComponent<EnemyAI>();
        Set(ai, "patrolSpeed", 2f);
        Set(ai, "chaseSpeed", 3.5f);
        Set(ai, "destinationLayerMask", (LayerMask)(1 << 6));
        Set(ai, "isWalkingStates", new List<State> { State.Patrol, State.Chase, State.Investigate });
        Set(ai, "isAttackingStates", new List<State> { State.Attack });
        Set(ai, "isStandingUpStates", new List<State> { State.StandUp });

        GameObject model = Child("Model", enemy);
        // The clips last 1 s and 2 s, and the tests expect Attack and StandUp to last about that
        // long.
        model.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
        {
            animationClips = new[] { new AnimationClip { name = "enemySwingMelee", length = 1 }, new AnimationClip { name = "enemyStandUpB", length = 2 } },
        };
        model.AddComponent<EnemyAnimationEvents>();
        Child("Limb", model).AddComponent<Rigidbody>();
        Child("Weapon", enemy).AddComponent<EnemyWeapon>().gameObject.AddComponent<Collider>().enabled = false;
        enemy.SetActive(true);
        // Layer 7 matches the FOV's targetLayerMask, and PlayerStart keeps the player out of view
        // at first.
        return (ai, Place("Player", 7, PlayerStart).AddComponent<PlayerMovement>());
    }

    // Fills a serialized field by name, as Unity does from the prefab
    private static void Set(object component, string field, object value) =>
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);

    public static GameObject Place(string name, int layer, Vector3 position)
    {
        // A layer and an enabled Collider make the object findable by Physics.OverlapSphere.
        GameObject placed = new GameObject(name) { layer = layer };
        placed.transform.position = position;
        placed.AddComponent<Collider>();
        return placed;
    }

    private static GameObject Child(string name, GameObject parent)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }
}
