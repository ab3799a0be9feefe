// Stand-in for FMOD for Unity: prints the event it would play and where.
using UnityEngine;
namespace FMODUnity;

public record struct EventReference(string Path);

public static class RuntimeManager
{
    public static void PlayOneShot(EventReference eventReference, Vector3 position) => Console.WriteLine($"FMOD: plays {eventReference.Path} at {position}");
}
