/*
 * Holds the FMOD event references for enemy sounds, reached through Instance, which the last one
 * to wake sets.
 */
using FMODUnity;
using UnityEngine;

public class FMODEvents : MonoBehaviour
{
    public static FMODEvents Instance { get; private set; }

    public EventReference enemyChaseStarted;
    public EventReference enemyNoiseHeard;
    public EventReference enemyFootsteps;

    private void Awake()
    {
        Instance = this;
    }
}
