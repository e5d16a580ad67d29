// Stand-in for the Unity engine: AudioListener, the scene's ears (no device, so nothing to hear).
namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
    }
}
