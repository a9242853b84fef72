// Stand-in for the Unity player: starts the game through ApplicationStart, then plays screen, mouse and keyboard from stdin.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// Runs the game from a command line instead of as a Unity player. Main reads option pairs: a lone
/// trailing argument is ignored, and an unknown option prints the usage and returns 2. It then
/// builds the game through PlayerHost.Start and reads stdin line by line. Blank lines and lines
/// starting with # are skipped, and every other line is echoed and passed to PlayerHost.Execute. It
/// stops at end of input, at "quit", or once the game requests quitting. PlayerHost keeps the mouse
/// position and the buttons numbered by the last Show, so "show" must come before a numbered
/// "press". Guard prints exceptions instead of letting them end the loop.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string platform = "mobile", url = null, prefs = null;
        int w = 1024, h = 768;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--platform": platform = args[i + 1]; break;
                case "--url": url = args[i + 1]; break;
                case "--prefs": prefs = args[i + 1]; break;
                case "--screen":
                    string[] size = args[i + 1].ToLowerInvariant().Split('x');
                    w = int.Parse(size[0]);
                    h = int.Parse(size[1]);
                    break;
                default:
                    Console.Error.WriteLine("usage: Player [--platform web|mobile] [--url URL] [--prefs FILE] [--screen WxH]");
                    return 2;
            }
        }

        PlayerHost.Guard(() => PlayerHost.Start(platform, url, prefs, w, h));

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            bool goOn = true;
            PlayerHost.Guard(() => goOn = PlayerHost.Execute(line));
            if (!goOn)
            {
                break;
            }
            if (StandIn.QuitRequested)
            {
                Console.WriteLine("Quit");
                break;
            }
        }
        return 0;
    }
}

/// The pieces of the player that Program's command loop and the tests share.
public static class PlayerHost
{
    /*****************************************************************************************************/
    // vars

    public const float kFrame = 1f / 60f;

    public static ApplicationController controller { get; private set; }

    private static List<GameObject> _lastButtons = new List<GameObject>();
    private static Vector2 _mouse;
    private static bool _mouseHeld;

    /*****************************************************************************************************/
    // start

    /// Resets the stand-in, applies the player's options, builds the start-up scene and runs 0.5 s of frames.
    public static ApplicationController Start(string platform = "mobile", string url = null, string prefs = null, int w = 1024, int h = 768)
    {
        StandIn.Reset();
        _lastButtons.Clear();
        _mouse = Vector2.zero;
        _mouseHeld = false;
        StandIn.IsWebPlayer = platform == "web";
        // A web player always has its page's address
        StandIn.AbsoluteURL = url ?? (StandIn.IsWebPlayer ? "http://localhost/transmission.html" : "");
        if (prefs != null)
        {
            StandIn.PrefsFile = prefs;
        }
        StandIn.SetScreen(w, h);
        controller = null;
        controller = ApplicationStart.Build();
        StandIn.Run(0.5f);
        return controller;
    }

    /// Runs one command line; false when the player should end.
    public static bool Execute(string line)
    {
        string[] a = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0)
        {
            return true;
        }
        if (Array.IndexOf(new[] { "session", "replay", "encode" }, a[0].ToLowerInvariant()) >= 0 && UnityEngine.Object.FindObjectOfType<GameEngine>() == null)
        {
            Console.WriteLine("no level");
            return true;
        }
        switch (a[0].ToLowerInvariant())
        {
            // Unlike the Unity player, where frames keep running in real time, no frame runs
            // between commands here. Game time moves only when a command runs frames: wait runs
            // its seconds, and the input commands run two frames or 0.1 s after acting.
            case "wait": Wait(F(a, 1)); break;
            case "show": Console.Write(Show()); break;
            case "press":
                if (a.Length < 2 || !Press(string.Join(" ", a, 1, a.Length - 1)))
                {
                    Console.WriteLine("no such button");
                }
                break;
            case "tap": Tap(F(a, 1), F(a, 2)); break;
            case "drag": Drag(F(a, 1), F(a, 2), F(a, 3), F(a, 4)); break;
            case "down": Down(F(a, 1), F(a, 2)); break;
            case "move": Move(F(a, 1), F(a, 2)); break;
            case "up": Up(); break;
            case "key":
                if (a.Length < 2 || !Key(a[1]))
                {
                    Console.WriteLine("no such key");
                }
                break;
            case "send":
                if (a.Length < 3 || !Send(a[1], a[2], a.Length > 3 ? string.Join(" ", a, 3, a.Length - 3) : null))
                {
                    Console.WriteLine("no such object");
                }
                break;
            case "resize": Resize((int)F(a, 1), (int)F(a, 2)); break;
            case "session": SaveSession(a[1]); break;
            case "replay": Replay(a[1]); break;
            case "encode": Console.WriteLine(Encode()); break;
            case "quit": return false;
            default: Console.WriteLine("unknown command"); break;
        }
        return true;
    }

    /// Runs an action, printing instead of throwing what the game throws.
    public static void Guard(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            string stack = (e.StackTrace ?? "").Split('\n').Select(s => s.Trim()).FirstOrDefault(s => s.Length > 0) ?? "";
            Console.WriteLine("[Exception] " + e.GetType().Name + ": " + e.Message);
            if (stack.Length > 0)
            {
                Console.WriteLine("  " + stack);
            }
        }
    }

    private static float F(string[] a, int i)
    {
        if (i >= a.Length)
        {
            throw new ArgumentException("missing argument " + i + " of " + a[0]);
        }
        return float.Parse(a[i], CultureInfo.InvariantCulture);
    }

    /*****************************************************************************************************/
    // commands

    public static void Wait(float seconds)
    {
        StandIn.Run(seconds);
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            // Every frame advances exactly kFrame (1/60 s), so a script's timing repeats exactly.
            // In the Unity player, frame times follow the real clock and vary.
            StandIn.Frame(kFrame);
        }
    }

    /// Presses every enabled tk2dButton of the button numbered in the last Show, or of the first active one of that name.
    public static bool Press(string nameOrNumber)
    {
        GameObject target = null;
        int number;
        if (int.TryParse(nameOrNumber, out number))
        {
            if (number >= 1 && number <= _lastButtons.Count && IsButton(_lastButtons[number - 1]))
            {
                target = _lastButtons[number - 1];
            }
        }
        else
        {
            target = Buttons().FirstOrDefault(go => go.name == nameOrNumber);
        }
        if (target == null)
        {
            return false;
        }
        foreach (tk2dButton button in ButtonsOf(target))
        {
            button.SimulatePress();
        }
        StandIn.Run(0.1f);
        return true;
    }

    public static void Tap(float x, float y)
    {
        Down(x, y);
        // The button is released without running frames of its own. Down has already run two
        // frames with the button held, and the 0.1 s that follows covers the release.
        Up(false);
        StandIn.Run(0.1f);
    }

    public static void Drag(float x1, float y1, float x2, float y2)
    {
        Down(x1, y1);
        for (int i = 1; i <= 20; i++)
        {
            _mouse = Vector2.Lerp(new Vector2(x1, y1), new Vector2(x2, y2), i / 20f);
            StandIn.SetMouse(_mouse.x, _mouse.y, true);
            Frames(1);
        }
        Up(false);
        StandIn.Run(0.1f);
    }

    public static void Down(float x, float y)
    {
        _mouse = new Vector2(x, y);
        _mouseHeld = true;
        StandIn.SetMouse(x, y, true);
        Frames(2);
    }

    public static void Move(float x, float y)
    {
        _mouse = new Vector2(x, y);
        StandIn.SetMouse(x, y, _mouseHeld);
        Frames(2);
    }

    public static void Up(bool frames = true)
    {
        _mouseHeld = false;
        StandIn.SetMouse(_mouse.x, _mouse.y, false);
        if (frames)
        {
            Frames(2);
        }
    }

    /// A key by its KeyCode name ("escape"), down and up in the next frame, then 0.1 s.
    public static bool Key(string name)
    {
        KeyCode code;
        if (!Enum.TryParse(name, true, out code))
        {
            return false;
        }
        StandIn.PressKey(code);
        StandIn.Run(0.1f);
        return true;
    }

    /// What the web page does: GameObject.Find(objectName).SendMessage(method[, arg]).
    public static bool Send(string objectName, string method, string arg = null)
    {
        GameObject go = GameObject.Find(objectName);
        if (go == null)
        {
            return false;
        }
        if (arg == null)
        {
            go.SendMessage(method);
        }
        else
        {
            go.SendMessage(method, arg);
        }
        StandIn.Run(0.1f);
        return true;
    }

    public static void Resize(int w, int h)
    {
        StandIn.SetScreen(w, h);
        StandIn.Run(0.1f);
    }

    /*****************************************************************************************************/
    // show

    /// The screen as text: location, overlays, numbered buttons, other texts, the level, sounds since the last Show, the sources playing aloud and their volume.
    public static string Show()
    {
        StringBuilder sb = new StringBuilder();
        ViewController views = controller != null ? controller : UnityEngine.Object.FindObjectOfType<ViewController>();
        AbstractLocationView location = views != null ? views.currentLocation : null;
        sb.AppendLine("location: " + (location != null ? location.viewName : "none"));
        sb.AppendLine("overlays: " + (views != null ? string.Join(", ", views.showingOverlays.Select(o => o.viewName)) : ""));

        _lastButtons = Buttons();
        for (int i = 0; i < _lastButtons.Count; i++)
        {
            GameObject go = _lastButtons[i];
            string text = string.Join(" | ", go.transform.GetComponentsInChildren<tk2dTextMesh>()
                .Where(t => t.gameObject.activeInHierarchy && !string.IsNullOrEmpty(t.text)).Select(t => t.text));
            tk2dBaseSprite sprite = go.GetComponent<tk2dBaseSprite>();
            if (sprite == null)
            {
                sprite = go.transform.GetComponentsInChildren<tk2dBaseSprite>().FirstOrDefault();
            }
            sb.AppendLine("[" + (i + 1) + "] " + go.name + " \"" + text + "\" sprite=" + SpriteName(sprite));
        }

        sb.AppendLine("texts:");
        HashSet<GameObject> listed = new HashSet<GameObject>(_lastButtons);
        foreach (tk2dTextMesh mesh in UnityEngine.Object.FindObjectsOfType<tk2dTextMesh>()
            .Where(t => t.gameObject.activeInHierarchy && !string.IsNullOrEmpty(t.text) && !UnderAny(t.transform, listed))
            .OrderBy(t => Path(t.transform), StringComparer.Ordinal))
        {
            sb.AppendLine("  " + mesh.gameObject.name + ": \"" + mesh.text + "\"");
        }

        ShowLevel(sb);

        sb.AppendLine("sounds: " + string.Join(", ", StandIn.SoundsStarted));
        StandIn.SoundsStarted.Clear();
        sb.AppendLine("playing: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<AudioSource>()
            .Where(s => s.isPlaying && s.volume > 0f).Select(s => s.clip.name + string.Format(CultureInfo.InvariantCulture, " {0:0.00}", s.volume))));
        return sb.ToString();
    }

    /*****************************************************************************************************/
    // the level editor's part: the recorded session to a file, a session replayed into the level, the level as XML

    public static void SaveSession(string file)
    {
        GameEngine engine = UnityEngine.Object.FindObjectOfType<GameEngine>();
        System.IO.File.WriteAllText(file, string.Join(";", engine.actions.Select(action => action.Encode())));
    }

    public static void Replay(string file)
    {
        GameEngine engine = UnityEngine.Object.FindObjectOfType<GameEngine>();
        SessionReplayer replayer = new GameObject("SessionReplayer").AddComponent<SessionReplayer>();
        replayer.transform.parent = engine.transform;
        replayer.Setup(new SessionVO(System.IO.File.ReadAllText(file)));
    }

    public static string Encode()
    {
        GameEngine engine = UnityEngine.Object.FindObjectOfType<GameEngine>();
        return LevelSerialiser.Encode(engine.sessionId, engine.GetComponent<GameDisplay>().cameraGame.transform.position.z);
    }

    /*****************************************************************************************************/
    // the level: each element, each signal, the HUD signal icons and whether the network is complete

    private static void ShowLevel(StringBuilder sb)
    {
        GameEngine engine = UnityEngine.Object.FindObjectOfType<GameEngine>();
        if (engine == null || !engine.IsSetup)
        {
            return;
        }

        Camera camera = engine.GetComponent<GameDisplay>().cameraGame;
        sb.AppendLine("level: " + engine.level.name + (engine.IsComplete ? " COMPLETE" : ""));
        foreach (AbstractElement e in engine.elements)
        {
            Vector3 p = camera.WorldToScreenPoint(e.transform.position);
            ITransmitter t = e as ITransmitter;
            IReceiver r = e as IReceiver;
            ISignalBlock b = e as ISignalBlock;
            ElementGroup group = t != null ? t.transmitterGroup : r != null ? r.receiverGroup : b.signalBlockGroup;
            sb.AppendFormat(CultureInfo.InvariantCulture, "  {0} #{1} {2} at {3:0} {4:0}", e.GetType().Name, e.creationID, group, p.x, p.y);
            if (r != null)
            {
                sb.Append(" received " + r.informationRecieved + "/" + r.informationTarget);
            }
            sb.AppendLine(" packets " + engine.GetNumOfPacketsAtElement(e));
        }
        foreach (Signal s in engine.signals)
        {
            sb.AppendLine("  signal #" + ((AbstractElement)s.from).creationID + " -> #" + ((AbstractElement)s.to).creationID + " " + s.type + " amount " + s.informationAmount);
        }
        sb.AppendLine("  HUD signal icons " + UnityEngine.Object.FindObjectsOfType<ComponentSignalIcon>().Length);

        // the tutorials: the game locked, the darkened overlay with its spotlights (screen x y), the hints (lone texts and sprites on a tutorial) that show
        if (engine.GetComponent<GameDisplay>().IsLocked)
        {
            sb.AppendLine("  game LOCKED");
        }
        foreach (TutorialOverlayRenderer overlay in UnityEngine.Object.FindObjectsOfType<TutorialOverlayRenderer>().Where(o => o.overlayQuad.gameObject.activeInHierarchy && o.materialAlpha > 0))
        {
            sb.AppendLine("  darkened" + string.Concat(overlay.masks.Where(m => m.gameObject.activeInHierarchy && m.color.a > 0)
                .Select(m => Spotlight(overlay.overlayCamera, m.transform))));
        }
        foreach (AbstractTutorialDisplay tutorial in UnityEngine.Object.FindObjectsOfType<AbstractTutorialDisplay>())
        {
            sb.AppendLine("  " + tutorial.GetType().Name + " hints: " + string.Join(", ", tutorial.transform.Cast<Transform>()
                .Where(t => t.gameObject.activeInHierarchy && t.childCount == 0 && Visible(t)).Select(t => t.name)));
        }
    }

    /*****************************************************************************************************/
    // helpers

    /// Active-in-hierarchy GameObjects holding an enabled tk2dButton, one each, ordered by hierarchy path.
    public static List<GameObject> Buttons()
    {
        return UnityEngine.Object.FindObjectsOfType<tk2dButton>()
            .Where(b => b.enabled && b.gameObject.activeInHierarchy)
            .Select(b => b.gameObject).Distinct()
            .OrderBy(go => Path(go.transform), StringComparer.Ordinal)
            .ToList();
    }

    private static IEnumerable<tk2dButton> ButtonsOf(GameObject go)
    {
        return UnityEngine.Object.FindObjectsOfType<tk2dButton>().Where(b => b.enabled && b.gameObject == go).ToList();
    }

    private static bool IsButton(GameObject go)
    {
        return go != null && go.activeInHierarchy && ButtonsOf(go).Any();
    }

    private static bool UnderAny(Transform t, HashSet<GameObject> objects)
    {
        for (; t != null; t = t.parent)
        {
            if (objects.Contains(t.gameObject))
            {
                return true;
            }
        }
        return false;
    }

    public static string Path(Transform t)
    {
        string path = t.name;
        for (t = t.parent; t != null; t = t.parent)
        {
            path = t.name + "/" + path;
        }
        return path;
    }

    /// A mask of the overlay at its place on the screen (the overlay's camera draws into a smaller texture spread over the screen)
    private static string Spotlight(Camera overlayCamera, Transform mask)
    {
        Vector3 at = overlayCamera.WorldToScreenPoint(mask.position) * (Screen.height / overlayCamera.pixelHeight);
        return string.Format(CultureInfo.InvariantCulture, ", spotlight {0} at {1:0} {2:0}", mask.name, at.x, at.y);
    }

    /// A lone hint of a tutorial: its text (or, without one, its sprite) is not faded out
    private static bool Visible(Transform hint)
    {
        tk2dTextMesh[] texts = hint.GetComponentsInChildren<tk2dTextMesh>();
        tk2dSprite[] sprites = hint.GetComponentsInChildren<tk2dSprite>();
        return texts.Length > 0 ? texts[0].text.Length > 0 && texts[0].color.a > 0 : sprites.Length > 0 && sprites[0].color.a > 0;
    }

    private static string SpriteName(tk2dBaseSprite sprite)
    {
        return sprite != null && sprite.CurrentSprite != null ? sprite.CurrentSprite.name : "none";
    }
}
