/*
 * Sets up the host from the command-line options, starts the game with one frame, then reads
 * commands from standard input until it ends or meets `quit`. Each command is turned into input
 * calls on Host and a number of fixed 1/60 s frames, so the same input script gives the same
 * frames each run. Parse and argument errors from a command are printed after "? " and reading
 * goes on, so one bad line does not end the session.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.ExceptionServices;
using UnityEngine;

/// <summary>
/// The host's part: plays the engine's role. It sets up the engine stand-in, creates the one
/// object holding RootGameScript, as the game's scene would, then runs frames and feeds input
/// from the commands on standard input, one a line. Screen positions are pixels from the bottom
/// left, as Unity's Input gives them, for every command and for what `look` prints.
/// </summary>
public static class Program
{
    /// <summary>
    /// Seconds per frame; `wait` and `hold` divide by it and round, so 0.5 s gives 30 frames.
    /// </summary>
    private const float FrameTime = 1f / 60f;

    public static int Main(string[] iArgs)
    {
        // Cleared before parsing, so only the flag turns it on.
        Host.developmentBuild = false;
        for (int i = 0; i < iArgs.Length; i++)
        {
            switch (iArgs[i])
            {
                case "--development":
                    Host.developmentBuild = true;
                    break;
                case "--platform":
                    // `++i` consumes the next argument as the option's value; names match
                    // case-insensitively.
                    Host.platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), iArgs[++i], true);
                    break;
                case "--data":
                    Host.persistentDataPath = Path.GetFullPath(iArgs[++i]);
                    break;
                case "--screen":
                    // "800x600" splits into width 800 and height 600.
                    string[] lSize = iArgs[++i].Split('x');
                    Host.screenWidth = int.Parse(lSize[0]);
                    Host.screenHeight = int.Parse(lSize[1]);
                    break;
                case "--language":
                    Host.systemLanguage = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), iArgs[++i], true);
                    break;
                default:
                    Console.Error.WriteLine("usage: example [--development] [--platform NAME] [--data DIR] [--screen WxH] [--language NAME]");
                    return 2;
            }
        }
        // Creates the data folder, and any missing parents, before the game can write there.
        Directory.CreateDirectory(Host.persistentDataPath);
        // As Unity does, an exception left on a thread the game started is printed and the game
        // goes on; not through the log callbacks, which would report it again (ExceptionTracker).
        ExceptionHandling.SetUnhandledExceptionHandler(iException =>
        {
            Console.Out.WriteLine("[Exception] " + iException.GetType().Name + ": " + iException.Message);
            return true;
        });

        // The first frame runs before any command is read, so the component has started when input
        // begins.
        new GameObject("Root").AddComponent<RootGameScript>();
        Frames(1);

        string lLine;
        while ((lLine = Console.In.ReadLine()) != null)
        {
            // Empty entries are dropped, so runs of spaces are harmless; blank lines and lines
            // starting with '#' are skipped without being echoed.
            string[] lWords = lLine.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (lWords.Length == 0 || lWords[0].StartsWith("#"))
            {
                continue;
            }
            // Each command is echoed first, so its output follows it in the transcript.
            Console.WriteLine("> " + lLine.Trim());
            if (lWords[0] == "quit")
            {
                break;
            }
            try
            {
                Run(lWords);
            }
            catch (Exception lException) when (lException is FormatException || lException is IndexOutOfRangeException || lException is ArgumentException)
            {
                Console.WriteLine("? " + lException.Message);
            }
        }
        return 0;
    }

    private static void Run(string[] iWords)
    {
        switch (iWords[0])
        {
            case "wait":
                // `wait 1` runs round(1 / (1/60)) = 60 frames.
                Frames((int)Math.Round(Number(iWords[1]) / FrameTime));
                break;
            case "stall":
                // One frame S seconds long, as the first frame after the application was suspended.
                Host.Frame(Number(iWords[1]));
                break;
            case "tap":
                Touch(new Vector2(Number(iWords[1]), Number(iWords[2])), Vector2.zero, 0f);
                break;
            case "hold":
                Touch(new Vector2(Number(iWords[1]), Number(iWords[2])), Vector2.zero, Number(iWords[3]));
                break;
            case "swipe":
                // Without X Y the swipe starts at the screen centre; its length is a quarter of
                // the screen height, 150 px on a 600-pixel-high screen.
                Vector2 lCentre = iWords.Length > 3 ? new Vector2(Number(iWords[2]), Number(iWords[3])) : new Vector2(Screen.width / 2f, Screen.height / 2f);
                float lLength = Screen.height / 4f;
                // An unknown direction throws ArgumentException, which Main reports with "? ".
                Vector2 lMove = iWords[1] == "up" ? new Vector2(0f, lLength) : iWords[1] == "down" ? new Vector2(0f, -lLength)
                    : iWords[1] == "left" ? new Vector2(-lLength, 0f) : iWords[1] == "right" ? new Vector2(lLength, 0f)
                    : throw new ArgumentException("swipe up|down|left|right");
                Touch(lCentre, lMove, 0f);
                break;
            case "key":
                // The key is down for exactly one frame, then up for one.
                KeyCode lKey = (KeyCode)Enum.Parse(typeof(KeyCode), iWords[1], true);
                Host.SetKey(lKey, true);
                Frames(1);
                Host.SetKey(lKey, false);
                Frames(1);
                break;
            case "tilt":
                Host.acceleration = new Vector3(Number(iWords[1]), 0f, 0f);
                Frames(1);
                break;
            case "click":
                // Commands count y from the bottom; Host.Click is given y from the top, so on a
                // 600-pixel-high screen y 100 becomes 500.
                Host.Click(Number(iWords[1]), Screen.height - Number(iWords[2]));
                Frames(1);
                break;
            case "look":
                Look();
                break;
            default:
                throw new ArgumentException("commands: wait S, stall S, tap X Y, hold X Y S, swipe up|down|left|right [X Y], key NAME, tilt X, click X Y, look, quit");
        }
    }

    /// <summary>A finger down at iFrom, moved by iMove over a few frames (a swipe) or held iHold seconds, then up.</summary>
    private static void Touch(Vector2 iFrom, Vector2 iMove, float iHold)
    {
        const int SwipeFrames = 6;
        Host.AddTouch(0, iFrom, TouchPhase.Began);
        Frames(1);
        Vector2 lAt = iFrom;
        // Runs only for swipes; the finger moves 1/6 of iMove per frame and reaches iFrom + iMove
        // on the sixth.
        for (int i = 1; iMove != Vector2.zero && i <= SwipeFrames; i++)
        {
            lAt = iFrom + iMove * (i / (float)SwipeFrames);
            Host.AddTouch(0, lAt, TouchPhase.Moved);
            Frames(1);
        }
        // `hold X Y 0.5` adds 30 stationary frames and a tap adds none; the Began and Ended frames
        // come on top.
        for (int i = (int)Math.Round(iHold / FrameTime); i > 0; i--)
        {
            Host.AddTouch(0, lAt, TouchPhase.Stationary);
            Frames(1);
        }
        Host.AddTouch(0, lAt, TouchPhase.Ended);
        Frames(1);
    }

    /// <summary>Stands in for the renderer: what each active camera shows, and the IMGUI controls.</summary>
    private static void Look()
    {
        foreach (Camera lCamera in Camera.allCameras)
        {
            Console.WriteLine("camera \"" + lCamera.name + "\" depth " + Format(lCamera.depth));
            foreach (Host.SceneElement lElement in Host.SceneElements(lCamera))
            {
                // Text elements print their text with newlines escaped; other elements print their
                // kind and name.
                Console.WriteLine("  " + (lElement.text != null ? "text \"" + lElement.text.Replace("\n", "\\n") + "\"" : lElement.kind + " " + lElement.name) + " " + Format(lElement.rect));
            }
        }
        foreach (Host.GuiElement lElement in Host.guiElements)
        {
            Rect lRect = lElement.rect;
            // GUI rects count y from the top and are flipped to bottom-left: on a 600-pixel-high
            // screen, y 10 with h 20 becomes 570.
            Console.WriteLine("gui " + lElement.kind + " \"" + lElement.text + "\" " + Format(new Rect(lRect.x, Screen.height - lRect.y - lRect.height, lRect.width, lRect.height)));
        }
    }

    private static void Frames(int iCount)
    {
        for (int i = 0; i < iCount; i++)
        {
            Host.Frame(FrameTime);
        }
    }

    private static float Number(string iText)
    {
        return float.Parse(iText, CultureInfo.InvariantCulture);
    }

    private static string Format(float iValue)
    {
        // Math.Round rounds midpoints to even, so 2.5 prints as 2.
        return Math.Round(iValue).ToString(CultureInfo.InvariantCulture);
    }

    private static string Format(Rect iRect)
    {
        // The centre comes first: x 10 and w 20 give "at 20".
        return "at " + Format(iRect.x + iRect.width / 2f) + " " + Format(iRect.y + iRect.height / 2f) + " [x " + Format(iRect.x) + " y " + Format(iRect.y) + " w " + Format(iRect.width) + " h " + Format(iRect.height) + "]";
    }
}
