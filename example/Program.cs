// The engine's part: builds the scene "Main" and the player prefab as Unity would load them, runs the frames,
// takes typed commands for the keyboard, mouse and buttons, and prints what the screen shows. One program per player.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using MLAPI;
using MLAPI.Prototyping;
using MLAPI.Transports.UNET;
using NATUPNPLib;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>
    /// BuildScene fills these in when the scene is built, and Field and Show read them afterwards;
    /// until then they are null.
    /// </summary>
    static MLAPIUI ui;
    static Buttons buttons;
    static RawImage preview;
    static Outline outline;

    public static void Main(string[] args)
    {
        // The invariant culture makes float.Parse in the axis and wait commands, and the numbers
        // Show prints, use a dot as the decimal mark on every machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        if (args.Contains("-nographics"))
            SystemInfo.graphicsDeviceType = GraphicsDeviceType.Null;
        // BuildScene is registered as the builder before the load, so "Main" is built by it.
        SceneManager.Builder = BuildScene;
        SceneManager.LoadScene("Main");
        // Standard input is read on its own thread so that a blocking ReadLine never stalls the
        // frame loop; this collection hands the lines over to the loop.
        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;)
                commands.Add(line);
            // Marking the end of input lets the loop stop once every queued command has run.
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();
        // This counts the frames still to run before the next command is taken; a negative value
        // means quit.
        int waitFrames = 0;
        var clock = Stopwatch.StartNew();
        // Each pass is one frame, paced at 20 ms, which gives the 50 frames per second that the
        // wait command converts with.
        for (long frame = 1; !Application.HasQuit; frame++)
        {
            Engine.Frame();
            // Commands run back to back within one frame until one asks for a wait. For example,
            // "key Space" then "wait 1" run in the same frame, and the line after them runs 50
            // frames later.
            while (waitFrames == 0 && commands.TryTake(out var line))
                waitFrames = Run(line.Trim().Split(' '));
            // The loop ends on quit, or when input has ended and no wait is pending, so a final
            // wait still runs out its frames first.
            if (waitFrames < 0 || waitFrames == 0 && commands.IsCompleted)
                return;
            // Counts down one frame and never goes below zero.
            waitFrames = Math.Max(0, waitFrames - 1);
            // Sleeps until frame × 20 ms after the start rather than for a fixed 20 ms, so a slow
            // frame is made up later instead of shifting all the rest. For example, frame 10 at
            // 185 ms elapsed sleeps 15 ms, and at 230 ms it sleeps 0.
            Thread.Sleep((int)Math.Max(0, frame * 20 - clock.ElapsedMilliseconds));
        }
    }

    /// <summary>
    /// Runs one command and returns how many frames to wait before the next one: 0 for none, -1 to
    /// quit. An unknown or empty command does nothing. Any exception, such as a missing argument or
    /// no matching object, is printed and counts as 0; InnerException unwraps the error thrown
    /// inside a method called by reflection.
    /// </summary>
    static int Run(string[] words)
    {
        try
        {
            switch (words[0])
            {
                case "type":
                    // The text is every word after the field name, joined with spaces, so "type
                    // name Ann Lee" sets "Ann Lee"; with no words after the field name it sets an
                    // empty text.
                    Field(words[1]).text = string.Join(" ", words.Skip(2));
                    break;
                case "click":
                    // Takes the first MonoBehaviour found whose own type declares a public,
                    // parameterless instance method of that name, then calls it with no arguments.
                    // Inherited methods don't count, and when several objects match, the first one
                    // found wins.
                    var target = Object.FindObjectsOfType<MonoBehaviour>()
                        .Select(b => (b, m: b.GetType().GetMethod(words[1], BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, Type.EmptyTypes)))
                        .First(p => p.m != null);
                    target.m.Invoke(target.b, null);
                    break;
                case "toggle":
                    // Acts only on the local player's controller; with no local player, First
                    // throws and the error is printed.
                    Object.FindObjectsOfType<MultipleController>().First(c => c.IsLocalPlayer).ChangeMode(true);
                    break;
                case "key":
                    Input.Press(words[1]);
                    break;
                case "axis":
                    // The axis name is every word between the command and the last word, and the
                    // last word is the value: "axis Mouse X 0.5" sets "Mouse X" to 0.5.
                    Input.SetAxis(string.Join(" ", words[1..^1]), float.Parse(words[^1]));
                    break;
                case "wait":
                    // Seconds become frames at 50 per second, truncated. "wait 0.5" gives 25, and
                    // "wait 0.01" gives 0, which waits for nothing. A negative time gives a
                    // negative count, which Main treats as quit.
                    return (int)(float.Parse(words[1]) * 50);
                case "show":
                    Show();
                    break;
                case "quit":
                    return -1;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.InnerException ?? e);
        }
        return 0;
    }

    /// <summary>
    /// Maps "ip" to the input field under the menu panel and "name" to the settings name field; any
    /// other name maps to the in-app menu's name field.
    /// </summary>
    static InputField Field(string name) => name == "ip" ? ui.menuPanel.GetComponentInChildren<InputField>() : name == "name" ? buttons.nameField : buttons.nameField2;
    /// <summary>
    /// Uses the object's own active flag, so a child of an inactive panel can still print as on.
    /// </summary>
    static string On(GameObject g) => g == null ? "none" : g.activeSelf ? "on" : "off";
    static string Tex(Texture t) => t == null ? "none" : $"{t.GetType().Name}:{t.width}x{t.height}";
    /// <summary>
    /// Each channel is scaled to 0–255 and rounded to the nearest value, and alpha is dropped: r =
    /// 0.5 gives 127.5 + 0.5 = 128, written as 80.
    /// </summary>
    static string Hex(Color c) => $"{(int)(c.r * 255 + 0.5f):X2}{(int)(c.g * 255 + 0.5f):X2}{(int)(c.b * 255 + 0.5f):X2}";

    /// <summary>
    /// Searches direct children only and gives null when none has the name; On accepts that null,
    /// but the other uses in Show would throw.
    /// </summary>
    static GameObject Child(GameObject g, string name) =>
        Enumerable.Range(0, g.transform.childCount).Select(i => g.transform.GetChild(i).gameObject).FirstOrDefault(c => c.name == name);

    static void Show()
    {
        Console.WriteLine("== show");
        if (buttons != null)
        {
            var ip = Field("ip");
            // Reads the static non-public field called name on Buttons by reflection.
            string name = (string)typeof(Buttons).GetField("name", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Console.WriteLine($"ui menu={On(buttons.menuPanel)} inApp={On(buttons.inApp)} settings={On(buttons.settings)} roomMenu={On(buttons.menu)} popup={(buttons.popup != null ? "yes" : "no")} name={name}");
            Console.WriteLine($"ip text='{ip.text}' placeholder='{((Text)ip.placeholder).text}' preview={Tex(preview.texture)}");
        }
        else
        {
            Console.WriteLine("ui none");
        }
        Console.WriteLine($"cursor visible={Cursor.visible} lock={Cursor.lockState} outline={(outline.enabled ? "on" : "off")} gamemanagers={Object.FindObjectsOfType<GameManager>().Length}");
        // Prints every mapping as internal port/protocol after the word upnp; with no mappings,
        // only "upnp" is printed.
        Console.WriteLine("upnp" + string.Concat(new UPnPNATClass().StaticPortMappingCollection.Cast<IStaticPortMapping>().Select(m => $" {m.InternalPort}/{m.Protocol}")));
        // Players are printed in network id order, and every connected program shares those ids,
        // so the outputs of different programs line up.
        foreach (var player in Object.FindObjectsOfType<NetworkedObject>().OrderBy(o => o.NetworkId))
        {
            var g = player.gameObject;
            var voice = g.GetComponentInChildren<AudioSource>();
            // With no clip, the sample buffer is empty and GetData is skipped; DefaultIfEmpty then
            // makes the peak 0 instead of letting Max throw.
            var samples = new float[voice.clip?.samples ?? 0];
            voice.clip?.GetData(samples, 0);
            // Yaw comes from the root's rotation and pitch from CamParent's, both rounded to whole
            // degrees; walk is the animator's WalkVelocity integer.
            Console.WriteLine($"player id={player.NetworkId} owner={player.OwnerClientId} local={player.IsLocalPlayer} pos={g.transform.position} " +
                $"yaw={MathF.Round(g.transform.eulerAngles.y)} pitch={MathF.Round(Child(g, "CamParent").transform.eulerAngles.x)} " +
                $"walk={g.GetComponentInChildren<Animator>().GetInteger("WalkVelocity")} body={Hex(g.GetComponent<SkinnedMeshRenderer>().material.color)} " +
                $"head={Hex(Child(g, "Head").GetComponent<MeshRenderer>().material.color)} hand={On(Child(g, "RaisedHand"))} mute={On(Child(g, "MuteIcon"))} " +
                $"volume={voice.volume} muted={voice.mute} playing={voice.isPlaying} samples={samples.Length} peak={samples.Select(MathF.Abs).DefaultIfEmpty().Max():F2} " +
                $"webcam={Tex(Child(g, "WebcamScreen").GetComponent<MeshRenderer>().material.mainTexture)}");
        }
    }

    /// <summary>
    /// Makes a named, tagged object. The position is local, so it is relative to the parent, or a
    /// world position when there is no parent.
    /// </summary>
    static GameObject Go(string name, GameObject parent = null, string tag = "Untagged", float x = 0, float y = 0, float z = 0)
    {
        var g = new GameObject(name) { tag = tag };
        g.transform.parent = parent?.transform;
        g.transform.localPosition = new Vector3(x, y, z);
        return g;
    }

    /// <summary>
    /// Assigns a field by name through reflection, private fields included, standing in for values
    /// the Unity inspector would set. GetField gives null for a wrong name, and SetValue then
    /// throws.
    /// </summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

    static InputField NewField(string name, GameObject parent)
    {
        var field = Go(name, parent).AddComponent<InputField>();
        // The placeholder is a Text, which is the type Show casts it to.
        field.placeholder = Go("Placeholder", field.gameObject).AddComponent<Text>();
        return field;
    }

    static Button NewButton(string name, GameObject parent)
    {
        var button = Go(name, parent);
        button.AddComponent<Image>();
        return button.AddComponent<Button>();
    }

    /// <summary>
    /// Builds the same objects for any scene name. The player prefab is BuildPlayer itself, so each
    /// spawned player is built fresh by it. The INNOVATION_ADDRESS environment variable replaces
    /// the default address only when it is set.
    /// </summary>
    static void BuildScene(string scene)
    {
        var network = Go("NetworkManager");
        network.AddComponent<UnetTransport>();
        network.AddComponent<UpnpNetworkManager>().PlayerPrefab = BuildPlayer;
        ui = network.AddComponent<MLAPIUI>();
        ui.innovationAddress = Environment.GetEnvironmentVariable("INNOVATION_ADDRESS") ?? ui.innovationAddress;
        Go("GameManager").AddComponent<GameManager>();

        var canvas = Go("Canvas");
        ui.menuPanel = Go("MenuPanel", canvas);
        NewField("IPInput", ui.menuPanel);
        ui.inApp = Go("InAppPanel", canvas);
        preview = Go("LocalCamera", ui.inApp, "LocalCamera").AddComponent<RawImage>();
        buttons = canvas.AddComponent<Buttons>();
        buttons.menuPanel = ui.menuPanel;
        buttons.inApp = ui.inApp;
        buttons.MuteButton = NewButton("Mute", ui.inApp);
        buttons.raiseHandButton = NewButton("RaiseHand", ui.inApp);
        buttons.settings = Go("SettingsPanel", canvas);
        buttons.nameField = NewField("NameField", buttons.settings);
        buttons.menu = Go("InAppMenuPanel", canvas);
        buttons.nameField2 = NewField("NameField2", buttons.menu);
        buttons.popup = Go("ControlsPopup", canvas);
        // Only the menu panel starts active; the in-app, settings and in-app menu panels start
        // hidden.
        ui.inApp.SetActive(false);
        buttons.settings.SetActive(false);
        buttons.menu.SetActive(false);
        canvas.AddComponent<Minimovement>();
        canvas.AddComponent<Manager>();
        canvas.AddComponent<DeleteForServer>();

        // A 6 × 4 × 6 trigger box centred at (-4, 0, 27) marks out the room.
        var room = Go("BreakoutRoom", null, "Untagged", -4, 0, 27);
        var walls = room.AddComponent<Collider>();
        walls.size = new Vector3(6, 4, 6);
        walls.isTrigger = true;
        room.AddComponent<BreakoutRoom>();

        // A 0.5 cube at (0, 1.6, 3), with a rigidbody and the outline that Show reports.
        var item = Go("Item", null, "Untagged", 0, 1.6f, 3);
        item.AddComponent<Collider>().size = new Vector3(0.5f, 0.5f, 0.5f);
        item.AddComponent<Rigidbody>();
        outline = item.AddComponent<Outline>();
        item.AddComponent<PickableItem>();
    }

    static SpriteRenderer Icon(string name, GameObject player)
    {
        // Icons sit 2.5 above the player's origin and start hidden, so Show prints them as off
        // until they are shown.
        var icon = Go(name, player, "Untagged", 0, 2.5f, 0);
        icon.AddComponent<Billboard>();
        icon.SetActive(false);
        var sprite = icon.AddComponent<SpriteRenderer>();
        icon.AddComponent<DeleteForServer>();
        return sprite;
    }

    /// <summary>
    /// Builds one player with its root at height 1, tagged Player, and a CamParent at 1.6 holding
    /// the MainCamera. The head and webcam screen sit at 1.8, with the screen 0.3 along z. A Model
    /// child carries the Animator that Show reads.
    /// </summary>
    static GameObject BuildPlayer()
    {
        var player = Go("Player", null, "Player", 0, 1, 0);
        player.AddComponent<NetworkedObject>();
        player.AddComponent<NetworkedTransform>();
        player.AddComponent<CharacterController>().size = new Vector3(1, 2, 1);
        player.AddComponent<SkinnedMeshRenderer>();
        var camParent = Go("CamParent", player, "Untagged", 0, 1.6f, 0);
        var camera = Go("Camera", camParent, "MainCamera").AddComponent<Camera>();
        var voice = Go("Voice", player).AddComponent<AudioSource>();
        var head = Go("Head", player, "Untagged", 0, 1.8f, 0).AddComponent<MeshRenderer>();
        var screen = Go("WebcamScreen", player, "WebcamTarget", 0, 1.8f, 0.3f).AddComponent<MeshRenderer>();
        var hand = Icon("RaisedHand", player);
        var mute = Icon("MuteIcon", player);
        Go("Model", player).AddComponent<Animator>();
        var controller = player.AddComponent<MultipleController>();
        // The private fields get the parts built above by name; a field name that doesn't exist
        // makes Set throw.
        Set(controller, "raisedHand", hand);
        Set(controller, "muteIcon", mute);
        Set(controller, "camParent", camParent.transform);
        player.AddComponent<MicrophoneHandler>()._audioSource = voice;
        Set(player.AddComponent<WebcamHandler>(), "webcamTargetMesh", screen);
        Set(player.AddComponent<ColorAvatar>(), "headMesh", head);
        player.AddComponent<HighlightObject>().characterCamera = camera;
        return player;
    }
}
