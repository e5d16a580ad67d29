// Stand-in for the Unity engine: Screen, the size of the screen in pixels (set by the host).
namespace UnityEngine
{
    public class Screen
    {
        public static int width
        {
            get { return Host.screenWidth; }
        }

        public static int height
        {
            get { return Host.screenHeight; }
        }
    }
}
