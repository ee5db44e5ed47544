// The start, in the Unity player's place: builds the scene and prefabs, runs frames, turns typed lines into what the devices give.
using System.Diagnostics;
using System.Globalization;
using Photon.Pun;
using Photon.Voice.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Windows.Speech;
using Object = UnityEngine.Object;

/// <summary>
/// Builds the scene the scripts expect and registers the two prefab builders in
/// PhotonNetwork.prefabs, where Instantiate and incoming "inst" messages look them up by name.
/// </summary>
public static class Scene
{
    // Inspector setting of WordSender on the PlayerNode prefab.
    public static string wordServerUrl = Environment.GetEnvironmentVariable("WORD_SERVER_URL") ?? "http://127.0.0.1:5000/position";

    public static void Build()
    {
        GameObject camera = new("Main Camera");
        camera.AddComponent<CameraController>();
        camera.AddComponent<AudioListener>();
        GameObject infoArea = new("InfoArea", typeof(RectTransform));
        // The boards are spread across this width: with two players the tests expect them at x =
        // -800 + 1600/3 and -800 + 3200/3, and a lone board at 0.
        infoArea.GetComponent<RectTransform>().rect.width = 1600f;
        infoArea.transform.SetParent(new GameObject("Canvas").transform, false);
        GameObject manager = new("NetworkManager");
        manager.AddComponent<Parameter>();
        manager.AddComponent<PlayerNodeGenerator>();
        // Marker_1 at (0, 5, 0) gets hue 0.25 and saturation 0.5 in the tests, which is the colour
        // (0.75, 1, 0.5).
        Vector3[] markers = { new Vector3(5f, 0f, 0f), new Vector3(0f, 5f, 0f), new Vector3(-3f, -4f, 0f) };
        for (int i = 0; i < markers.Length; i++)
        {
            GameObject marker = new("Marker_" + i);
            marker.transform.position = markers[i];
            marker.AddComponent<Renderer>();
            marker.AddComponent<AngleHueColorizer>();
        }
        // These builders must be registered before the first frame runs, because queued room
        // messages spawn prefabs by name and an unknown name throws in the dictionary lookup.
        PhotonNetwork.prefabs["InfoBoard"] = InfoBoard;
        PhotonNetwork.prefabs["PlayerNode"] = PlayerNode;
    }

    /// <summary>
    /// Built inactive so that no script on it gets Awake until PhotonNetwork has set the view's ID
    /// and owner and activated it; the children added below wait as well.
    /// </summary>
    static GameObject InfoBoard()
    {
        GameObject root = new("InfoBoard");
        root.SetActive(false);
        root.AddComponent<PhotonView>();
        InfoBoardController board = root.AddComponent<InfoBoardController>();
        board.label = Child<TextMeshProUGUI>(root, "Label");
        board.rText = Child<TextMeshProUGUI>(root, "R");
        board.thetaText = Child<TextMeshProUGUI>(root, "Theta");
        board.xText = Child<TextMeshProUGUI>(root, "X");
        board.yText = Child<TextMeshProUGUI>(root, "Y");
        board.textText = Child<TextMeshProUGUI>(root, "Text");
        board.image = Child<Image>(root, "Image");
        // The toggle's label sits on the toggle's own object; it starts at OFF and the tests see
        // ON after a click and OFF after a second one.
        InfoBoardAudioController toggle = Child<InfoBoardAudioController>(root, "AudioToggle");
        toggle.text = toggle.gameObject.AddComponent<TextMeshProUGUI>();
        toggle.text.text = "OFF";
        return root;
    }

    static GameObject PlayerNode()
    {
        GameObject root = new("PlayerNode");
        root.SetActive(false);
        root.AddComponent<PhotonView>();
        root.AddComponent<Renderer>();
        PlayerNodeController node = root.AddComponent<PlayerNodeController>();
        PlayerNodeAudioController audio = root.AddComponent<PlayerNodeAudioController>();
        audio.speaker = root.AddComponent<Speaker>();
        audio.recorder = root.AddComponent<Recorder>();
        audio.audioSource = root.AddComponent<AudioSource>();
        root.AddComponent<SpeechRecorder>();
        WordSender sender = root.AddComponent<WordSender>();
        sender.playerNodeController = node;
        sender.serverUrl = wordServerUrl;
        // The label must be the first child: it takes sibling index 0, which leaves Edge_1 to
        // Edge_9 at indices 1 to 9.
        node.textDisplay = Child<TextMeshPro>(root, "Label");
        // an edge's sibling index is the actor number it points at
        for (int i = 1; i <= 9; i++)
        {
            Child<LineRenderer>(root, "Edge_" + i).gameObject.AddComponent<EdgeController>().playerNodeController = node;
        }
        return root;
    }

    /// <summary>
    /// Adds a named child under parent, keeping its local position, then puts T on it; under an
    /// inactive prefab root the new component is not awoken yet.
    /// </summary>
    static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject child = new(name);
        child.transform.SetParent(parent.transform, false);
        return child.AddComponent<T>();
    }
}

/// <summary>
/// A background thread reads commands from the console, and the main thread runs frames until quit
/// is set.
/// </summary>
public static class Program
{
    static float releaseKeysAt;
    static bool quit;

    public static void Main()
    {
        Scene.Build();
        new Thread(() =>
        {
            for (string line = Console.ReadLine(); line != null; line = Console.ReadLine())
            {
                // A copy is made on each pass because the lambda would otherwise capture line,
                // which the loop reassigns before the posted action runs on the frame thread.
                string command = line;
                Engine.Post(() => Command(command));
            }
        }) { IsBackground = true }.Start();
        Stopwatch clock = Stopwatch.StartNew();
        while (!quit)
        {
            // Each frame's deltaTime is the stopwatch time since the last restart, so the sleep
            // and the time spent handling commands both count as game time.
            Thread.Sleep(30);
            Engine.RunFrame((float)clock.Elapsed.TotalSeconds);
            clock.Restart();
            // With no duration, releaseKeysAt equals the current time, so the keys last exactly
            // one frame: GetKeyDown fires in that frame's Update, then the keys are cleared.
            if (Time.time >= releaseKeysAt) Input.held.Clear();
        }
        // Destroys every object so OnDestroy runs, then raises quitting, to which PhotonNetwork
        // subscribes its disconnect.
        Engine.Quit();
    }

    static void Command(string line)
    {
        // Splits only at the first space, so "say" keeps the spaces inside the sentence.
        string[] words = line.Trim().Split(' ', 2);
        switch (words[0])
        {
            case "say":
                DictationRecognizer.Hear(words[1]);
                break;
            case "click":
                // A missing or inactive board yields null or an empty array; either way button is
                // false and nothing happens.
                InfoBoardAudioController button = GameObject.Find("InfoBoard_" + words[1])?.GetComponentsInChildren<InfoBoardAudioController>().FirstOrDefault();
                if (button) button.OnClick();
                break;
            case "key":
                string[] args = words[1].Split(' ');
                // "key LeftShift+UpArrow 1.5" holds both keys for 1.5 seconds of game time; names
                // must match KeyCode exactly.
                Input.held.UnionWith(args[0].Split('+').Select(Enum.Parse<KeyCode>));
                // Invariant culture makes "1.5" parse the same way in every locale.
                releaseKeysAt = Time.time + (args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 0f);
                break;
            case "show":
                foreach (GameObject gameObject in Object.FindObjectsOfType<GameObject>())
                {
                    Console.WriteLine(gameObject.name + " " + gameObject.transform.position + string.Concat(gameObject.GetComponents<Component>().Select(Shows)));
                }
                break;
            case "quit":
                quit = true;
                break;
        }
    }

    /// <summary>
    /// LineRenderer must be matched before Renderer, from which it derives, or lines would print
    /// only a colour; TMP_Text covers both text classes.
    /// </summary>
    static string Shows(Component component) => component switch
    {
        TMP_Text text => $" text=\"{text.text}\"",
        Image image => " color=" + image.color,
        LineRenderer line => $" width={line.startWidth} from {line.GetPosition(0)} to {line.GetPosition(1)}",
        Renderer renderer => " color=" + renderer.material.color,
        AudioSource source => " volume=" + source.volume,
        Recorder recorder => " recorder=" + (recorder.enabled ? "on" : "off"),
        Speaker speaker => " speaker=" + (speaker.enabled ? "on" : "off"),
        CameraController camera => " rotation=" + camera.transform.rotation,
        _ => ""
    };
}
