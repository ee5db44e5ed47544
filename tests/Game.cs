using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using TMPro;
using UnityEngine;

// This process is one player of the example's scene, with a room server of its own on loopback.
public class Game : IDisposable
{
    protected readonly StringWriter log = new();
    protected readonly int port;

    /// <summary>
    /// Output goes to log so tests can assert on what scripts print; Parameter's statics are reset
    /// because they outlive each test.
    /// </summary>
    public Game()
    {
        Console.SetOut(log);
        port = Start("PhotonServer");
        // Frames run while the room server starts, until it accepts a connection.
        RunUntil(() => { try { new TcpClient("127.0.0.1", port).Dispose(); return true; } catch (SocketException) { return false; } });
        // Nothing listens on this port, so word requests fail unless a test starts
        // WordPositionServer.
        Scene.wordServerUrl = $"http://127.0.0.1:{FreePort()}/position";
        Parameter.word = new string[6];
        Parameter.masterPosition = new Vector3[10];
        Parameter.voiceConnection = new bool[10, 10];
    }

    // Runs that server's program in this process, on a free port.
    protected static int Start(string project)
    {
        int free = FreePort();
        // Set before the thread starts, so the scene's ConnectUsingSettings dials this server.
        if (project == "PhotonServer") Environment.SetEnvironmentVariable("PHOTON_SERVER", "127.0.0.1:" + free);
        new Thread(() => Assembly.Load(project).EntryPoint.Invoke(null, [new[] { "--urls", $"http://127.0.0.1:{free}" }])) { IsBackground = true }.Start();
        return free;
    }

    static int FreePort()
    {
        TcpListener listener = new(IPAddress.Loopback, 0);
        listener.Start();
        int free = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return free;
    }

    protected static void Play(int actor)
    {
        Scene.Build();
        RunUntil(() => GameObject.Find("Player_" + actor));
    }

    /// <summary>
    /// Gives up after 30 s of wall time; each frame is 0.05 s of game time, and the sleep lets
    /// socket threads post their messages.
    /// </summary>
    public static void RunUntil(Func<bool> done)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed.TotalSeconds < 30, "timed out");
            Engine.RunFrame(0.05f);
            Thread.Sleep(5);
        }
    }

    // Runs frames over that much game time, without waiting for it.
    protected static void Step(float seconds)
    {
        // Posted messages are still handled each frame, but no frame waits for the sockets.
        for (float time = 0f; time < seconds; time += 0.1f) Engine.RunFrame(0.1f);
    }

    protected static string Text(string name, string child) =>
        GameObject.Find(name).GetComponentsInChildren<TMP_Text>(true).First(t => t.gameObject.name == child).text;

    /// <summary>
    /// Destroys the scene and leaves the room; held keys are static and would otherwise stay
    /// pressed in the next test.
    /// </summary>
    public void Dispose()
    {
        Engine.Quit();
        Input.held.Clear();
    }
}

// Another player, over the room server's protocol; its board and node are views N001, N002.
public class Peer : IDisposable
{
    readonly TcpClient tcp;
    readonly ConcurrentQueue<JsonNode> received = new();

    public Peer(int port)
    {
        tcp = new TcpClient("127.0.0.1", port);
        StreamReader reader = new(tcp.GetStream());
        Task.Run(() =>
        {
            for (string line = reader.ReadLine(); line != null; line = reader.ReadLine()) received.Enqueue(JsonNode.Parse(line));
        });
        // Board first, then node, in the numbering PhotonNetwork.Instantiate uses, so the player
        // finds these views.
        Send(new { op = "join" });
        int actor = (int)Read("joined")["actor"];
        Send(new { op = "inst", name = "InfoBoard", view = actor * 1000 + 1 });
        Send(new { op = "inst", name = "PlayerNode", view = actor * 1000 + 2 });
    }

    public void Send(object message) => tcp.GetStream().Write(JsonSerializer.SerializeToUtf8Bytes(message).Append((byte)'\n').ToArray());

    // Runs frames until a message of that op or RPC name reaches this player.
    public JsonNode Read(string what)
    {
        JsonNode found = null;
        // Messages of any other op or name are dequeued and dropped.
        Game.RunUntil(() => received.TryDequeue(out JsonNode m) && ((string)m["op"] == what || (string)m["name"] == what) && (found = m) != null);
        return found;
    }

    public void Dispose() => tcp.Dispose();
}
