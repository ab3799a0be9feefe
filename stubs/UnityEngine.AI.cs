// Stand-in for Unity's NavMeshAgent: finds each path at once and walks it straight, no NavMesh is built.
namespace UnityEngine.AI;

public class NavMeshAgent : Behaviour
{
    public float speed;
    public bool hasPath { get; private set; }
    public bool pathPending => false;
    private Vector3 _destination;

    // Switching the agent clears its path, as in Unity
    public new bool enabled { get => base.enabled; set => (base.enabled, _destination) = (value, transform.position); }

    public float remainingDistance => Vector3.Distance(transform.position, _destination);

    /// <summary>
    /// Unlike Unity, also accepts a disabled agent without error.
    /// </summary>
    public bool SetDestination(Vector3 target)
    {
        _destination = target;
        return hasPath = true;
    }

    internal void Move()
    {
        Vector3 way = _destination - transform.position;
        bool arrives = way.magnitude <= speed * Time.deltaTime;
        if (!arrives) transform.forward = way.normalized;
        transform.position = arrives ? _destination : transform.position + way.normalized * speed * Time.deltaTime;
    }
}
