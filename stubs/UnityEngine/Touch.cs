// Stand-in for the Unity engine: Touch and TouchPhase, one finger on the screen during a frame.
namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    /// <summary>Positions are screen pixels, origin at the bottom left.</summary>
    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        /// <summary>The move since this finger's previous frame.</summary>
        public Vector2 deltaPosition { get; set; }

        /// <summary>Seconds since this finger's previous change.</summary>
        public float deltaTime { get; set; }

        public int tapCount { get; set; }

        public TouchPhase phase { get; set; }
    }
}
