using System;

/// <summary>
/// The host's part: plays the engine's role to start the game (its commands come with the start issue).
/// </summary>
public static class Program
{
    public static int Main(string[] iArgs)
    {
        Console.WriteLine("usage: dotnet run --project example -- [flags]");
        return 0;
    }
}
