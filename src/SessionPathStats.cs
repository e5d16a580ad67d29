using System.Collections.Generic;

/// <summary>
/// What the path designer has planned in a session: distances and milestones, and how many times
/// each tile set has been entered.
/// </summary>
public class SessionPathStats
{
    private readonly Dictionary<string, int> mSetLoops = new Dictionary<string, int>();
    private string mActiveTileSet;

    public int totalMaileStones;

    /// <summary>
    /// Length of every tile recorded.
    /// </summary>
    public float totalDistance { get; private set; }

    /// <summary>
    /// Length of the tiles recorded since the active set last changed.
    /// </summary>
    public float tilesetDistance { get; private set; }

    /// <summary>
    /// Changing the set counts one more loop of the new set and starts its distance again.
    /// </summary>
    public string activeTileSet
    {
        get { return mActiveTileSet; }
        set
        {
            if (value == mActiveTileSet)
            {
                return;
            }

            mActiveTileSet = value;
            tilesetDistance = 0f;
            mSetLoops[value] = GetSetLoopCount(value) + 1;
        }
    }

    /// <summary>
    /// How many times the set has been entered in the session: 1 during the first visit, 0 before.
    /// </summary>
    public int GetSetLoopCount(string iLocation)
    {
        int lLoops;
        return mSetLoops.TryGetValue(iLocation, out lLoops) ? lLoops : 0;
    }

    public void RecordTile(Tile iTile)
    {
        totalDistance += iTile.length;
        tilesetDistance += iTile.length;
    }
}
