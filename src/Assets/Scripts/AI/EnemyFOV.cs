/*
 * Finds the nearest target in a view cone: colliders on the target layers within viewRadius, kept
 * only when within half of viewAngle of forward, sorted by distance.
 */
using UnityEngine;

public class EnemyFOV : MonoBehaviour
{
    [SerializeField] private float viewRadius = 15f;
    /// <summary>
    /// The angle is split evenly, so 90 allows 45° either side. The strict comparison leaves out a
    /// target at exactly 45°.
    /// </summary>
    [SerializeField] private float viewAngle = 90f;
    [SerializeField] private LayerMask targetLayerMask;

    // The nearest target in view, or null
    public Transform closestTarget => Physics.OverlapSphere(transform.position, viewRadius, targetLayerMask)
        .Select(target => target.transform)
        .Where(target => Vector3.Angle(transform.forward, target.position - transform.position) < viewAngle / 2)
        .OrderBy(target => Vector3.Distance(transform.position, target.position))
        .FirstOrDefault();
}
