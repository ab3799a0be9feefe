/*
 * Drops noises beyond hearingRange and passes the rest to EnemyAI, recording the last position
 * heard.
 */
using UnityEngine;

public class EnemyNoiseListener : MonoBehaviour
{
    [SerializeField] private float hearingRange = 15f;

    public Vector3 lastHeardPosition;
    private EnemyAI _enemyAI;

    private void Awake()
    {
        _enemyAI = GetComponent<EnemyAI>();
    }

    // Called by whatever makes a noise
    public void HearNoise(Vector3 noisePosition)
    {
        // A noise at exactly hearingRange still counts. A noise at (0,0,16) is 16 units from an
        // enemy at the origin and is dropped.
        if (Vector3.Distance(transform.position, noisePosition) > hearingRange) return;

        lastHeardPosition = noisePosition;
        _enemyAI.HandleNoiseDetected(noisePosition);
    }
}
