/// <summary>
/// The project's named object layers; the GUI cameras cull to 1 &lt;&lt; GUI.
/// </summary>
public enum Layers
{
    GUI = 5
}
