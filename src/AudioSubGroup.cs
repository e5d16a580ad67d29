/// <summary>
/// A named list of clip names inside an AudioGroup, found by AudioGroup.GetSubGroup.
/// </summary>
public class AudioSubGroup {
    public string name = null;

    public string[] clipNames = null;



    public AudioSubGroup() {
    }
}
