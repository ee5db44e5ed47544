/*
 * xUnit tests that run this process as one player of the example scene against a room server on
 * loopback, with Peer objects joining as the other players over the wire protocol. Each test
 * drives frames itself with RunUntil or Step, then checks objects found by name, the static arrays
 * in Parameter and the console output captured in log. Join order sets actor numbers, and whoever
 * joins first is actor 1 and master, so calling Play before or after creating a Peer chooses this
 * player's role.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Photon.Pun;
using Photon.Voice.Unity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Windows.Speech;

// One test a job, then the branches they rest on.
public class Jobs : Game
{
    static GameObject Find(string name) => GameObject.Find(name);

    /// <summary>
    /// Throws when the board has no active toggle, since it takes index 0.
    /// </summary>
    static void Click(int board) => Find("InfoBoard_" + board).GetComponentsInChildren<InfoBoardAudioController>()[0].OnClick();

    // This player, then another: both boards and nodes stand.
    Peer Join()
    {
        // Playing first makes this process actor 1 and master; the peer becomes actor 2, and its
        // inst messages spawn board 2 and node 2 here.
        Play(1);
        Peer peer = new(port);
        RunUntil(() => Find("InfoBoard_2") && Find("Player_2"));
        return peer;
    }

    [Fact]
    public void JoinSpawnsBoardAndNodeForEveryone()
    {
        using Peer peer = Join();
        Assert.True(PhotonNetwork.IsMasterClient);
        peer.Read("inst");
    }

    [Fact]
    public void NodeStartsAtItsCornerWithItsNumber()
    {
        using Peer peer = new(port);
        Play(2);
        Assert.Equal(new Vector3(-10f, 0f, 10f), Find("Player_2").transform.position);
        Assert.Equal("2", Text("Player_2", "Label"));
        Assert.Equal("0.00", Text("InfoBoard_2", "R"));
    }

    [Fact]
    public void BoardsSpreadAcrossInfoAreaAgainOnEnterAndLeave()
    {
        Peer peer = Join();
        // The boards sit at thirds of the 1600-wide area starting at -800, about -266.7 and 266.7;
        // once the peer leaves, the lone board moves to the middle, 0.
        Assert.Equal(-800f + 1600f / 3f, Find("InfoBoard_1").transform.localPosition.x, 3);
        Assert.Equal(-800f + 3200f / 3f, Find("InfoBoard_2").transform.localPosition.x, 3);
        Assert.Equal("2", Text("InfoBoard_2", "Label"));
        Assert.Equal("太陽に向かって走る少年", Parameter.masterSentence[9]);
        peer.Dispose();
        RunUntil(() => Find("InfoBoard_1").transform.localPosition.x == 0f);
    }

    [Fact]
    public void SpeechIsCommittedEachPeriodEmptyOnesSkippedAndDictationRestarts()
    {
        Play(1);
        DictationRecognizer.Hear("こんにちは");
        // Game time passes in 0.1-second frames with no real waiting; the heard text appears in
        // slot 1 after about 10.5 seconds.
        Step(10.5f);
        Assert.Equal("。。。。。こんにちは。。", Parameter.masterSentence[1]);
        Step(25f);
        Assert.Contains("現在の文は空のため処理なし", log.ToString());
        DictationRecognizer.Hear("また");
        Step(10f);
        Assert.Equal(new[] { "こんにちは。", "また。" }, Parameter.word[4..]);
    }

    [Fact]
    public void MasterPostsSlotsAndSharesPositions()
    {
        // The URL must be set before Play, because each PlayerNode copies Scene.wordServerUrl when
        // it is built.
        Scene.wordServerUrl = $"http://127.0.0.1:{Start("WordPositionServer")}/position";
        Play(1);
        using Peer peer = new(port);
        JsonNode shared = peer.Read("SyncMasterParameter");
        // PhotonNetwork sends each RPC argument as its own JSON string, so args[0] is decoded
        // again before the sentences are compared.
        Assert.Equal(Parameter.masterSentence, JsonSerializer.Deserialize<string[]>((string)shared["args"][0]));
        Assert.Contains($"太陽に向かって走る少年 → x: {Parameter.masterPosition[9].x:F2}, z: {Parameter.masterPosition[9].z:F2}", log.ToString());
    }

    [Fact]
    public void SharedPositionMovesNodeAndFillsBoard()
    {
        Play(1);
        Vector3[] positions = new Vector3[10];
        positions[0] = new Vector3(1f, 0f, 1f);
        positions[1] = new Vector3(1.375f, 0f, 1.5f);
        Find("Player_1").GetComponent<PhotonView>().RPC("SyncMasterParameter", RpcTarget.All, Enumerable.Repeat("hello", 10).ToArray(), positions);
        // Node 1 lands at (3.75, 0, 5), so R = √(3.75² + 5²) = 6.25 and Theta = atan2(5, 3.75) ≈
        // 0.93; the colour uses that angle as hue and 0.625 as saturation.
        RunUntil(() => Find("Player_1").transform.position == new Vector3(3.75f, 0f, 5f));
        Assert.Equal(new[] { "6.25", "0.93", "3.75", "5.00", "hello" }, new[] { "R", "Theta", "X", "Y", "Text" }.Select(t => Text("InfoBoard_1", t)));
        string color = Color.HSVToRGB(Mathf.Atan2(5f, 3.75f) / (2f * Mathf.PI), 0.625f, 1f).ToString();
        Assert.Equal(color, Find("InfoBoard_1").GetComponentsInChildren<Image>()[0].color.ToString());
        Assert.Equal(color, Find("Player_1").GetComponent<Renderer>().material.color.ToString());
    }

    [Fact]
    public void ToggleSwitchesLinkOnEveryClientAndLaterJoiners()
    {
        using Peer peer = Join();
        Assert.Empty(Find("InfoBoard_1").GetComponentsInChildren<InfoBoardAudioController>());
        Click(2);
        Assert.True(Parameter.voiceConnection[1, 2]);
        Assert.Equal("ON", Text("InfoBoard_2", "AudioToggle"));
        // Each int argument arrives as its own JSON string, and a peer that joins later still
        // receives the call.
        Assert.Equal("[\"1\",\"2\"]", peer.Read("UpdateVoiceConnectionStatus")["args"].ToJsonString());
        using Peer late = new(port);
        late.Read("UpdateVoiceConnectionStatus");
    }

    [Fact]
    public void VoiceIsHeardOnlyOverAnOpenLink()
    {
        using Peer peer = Join();
        Assert.True(Find("Player_1").GetComponent<Recorder>().enabled && Find("Player_2").GetComponent<Speaker>().enabled);
        AudioSource voice = Find("Player_2").GetComponent<AudioSource>();
        Assert.Equal(0f, voice.volume);
        Parameter.voiceConnection[2, 1] = true;
        Step(0.1f);
        Assert.Equal(1f, voice.volume);
        Assert.Equal(0f, Find("Player_1").GetComponent<AudioSource>().volume);
    }

    [Fact]
    public void OpenLinkDrawsEdgeThatFollowsTheOtherNodeSecondClickClosesIt()
    {
        using Peer peer = Join();
        // The node's children are Label, then Edge_1 to Edge_9; the root's Renderer is not a
        // LineRenderer, so index 1 is Edge_2, the edge toward actor 2.
        LineRenderer edge = Find("Player_1").GetComponentsInChildren<LineRenderer>()[1];
        Click(2);
        Step(0.1f);
        Assert.Equal(5f, edge.startWidth);
        Assert.Equal(new Vector3(10f, 0f, 10f), edge.GetPosition(0));
        Find("Player_2").transform.position = new Vector3(1f, 2f, 3f);
        Step(0.1f);
        Assert.Equal(new Vector3(1f, 2f, 3f), edge.GetPosition(1));
        Click(2);
        Step(0.1f);
        Assert.Equal(0f, edge.endWidth);
        Assert.Equal("OFF", Text("InfoBoard_2", "AudioToggle"));
    }

    [Fact]
    public void ArrowsMoveAndTiltTheCameraAndBackspaceResetsIt()
    {
        Scene.Build();
        Step(0.1f);
        Transform camera = Find("Main Camera").transform;
        Vector3 start = camera.position;
        Input.held.Add(KeyCode.LeftArrow);
        Step(1f);
        // The left arrow moves the camera 5 units a second; after a second with shift and up held,
        // the rotation's x component is -sin 25°, a 50° turn about x.
        Assert.Equal(start.x - 5f, camera.position.x, 3);
        Input.held.UnionWith([KeyCode.LeftShift, KeyCode.UpArrow]);
        Step(1f);
        Assert.Equal(-MathF.Sin(25f * MathF.PI / 180f), camera.rotation.x, 3);
        Input.held.Add(KeyCode.Backspace);
        Step(0.1f);
        Assert.Equal(start, camera.position);
        Assert.Equal(Quaternion.identity.ToString(), camera.rotation.ToString());
    }

    [Fact]
    public void MarkerTakesTheHueOfItsAngleAndSaturationOfItsDistance()
    {
        Scene.Build();
        Step(0.1f);
        // Marker_1 at (0, 5, 0) lies at 90°, which is hue 0.25; with saturation 0.5 this gives RGB
        // (0.75, 1, 0.5).
        Assert.Equal(new Color(0.75f, 1f, 0.5f).ToString(), Find("Marker_1").GetComponent<Renderer>().material.color.ToString());
        Assert.Contains("Marker_1 0.25 0.5", log.ToString());
    }

    [Fact]
    public void NewMasterSendsSentencesAndLaysOutBoards()
    {
        Scene.wordServerUrl = $"http://127.0.0.1:{Start("WordPositionServer")}/position";
        Peer master = new(port);
        // The peer joins first and is master; when it leaves, this player takes over, posts to the
        // word server and places its board alone at 0.
        Play(2);
        master.Dispose();
        RunUntil(() => log.ToString().Contains("応答受信"));
        Assert.Equal(0f, Find("InfoBoard_2").transform.localPosition.x);
        Assert.Equal("日本の首都は東京です", Parameter.masterSentence[0]);
    }

    [Fact]
    public void ThirdBoardEmptiesTheReferenceSlots()
    {
        using Peer second = Join(), third = new(port);
        RunUntil(() => Find("InfoBoard_3"));
        Assert.Equal("", Parameter.masterSentence[0] + Parameter.masterSentence[9]);
    }

    [Fact]
    public void FailedRequestMovesNothing()
    {
        // Nothing listens at the URL the Game constructor chose, so the request fails, node 1
        // stays at its corner and masterPosition[0] stays zero.
        Play(1);
        RunUntil(() => log.ToString().Contains("サーバー送信失敗"));
        Step(2f);
        Assert.Equal(new Vector3(10f, 0f, 10f), Find("Player_1").transform.position);
        Assert.Equal(Vector3.zero, Parameter.masterPosition[0]);
    }

    [Fact]
    public void SentenceOfANonMasterReachesOnlyTheMastersSlot()
    {
        using Peer master = new(port);
        Play(2);
        DictationRecognizer.Hear("やあ");
        Step(10.5f);
        // A non-master's sentence reaches the master as AssignSentence with the sentence in
        // args[1], while the local slot 2 stays empty.
        Assert.EndsWith("やあ。。", JsonSerializer.Deserialize<string>((string)master.Read("AssignSentence")["args"][1]));
        Assert.Equal("", Parameter.masterSentence[2]);
    }

    [Fact]
    public void JoinerNumberedTenAfterOthersLeftRaisesNoErrors()
    {
        using Peer first = new(port);
        // Target 2 is RpcTarget.AllBuffered and view 1001 is this peer's board; the eight peers
        // that then join and leave make this player actor 10.
        first.Send(new { op = "rpc", view = 1001, name = "RequestReposition", target = 2, args = new string[0] });
        for (int actor = 2; actor < 10; actor++) new Peer(port).Dispose();
        Play(10);
        RunUntil(() => Find("InfoBoard_1"));
        Find("Player_10").GetComponent<PlayerNodeController>().ManualUpdatePosition();
        Click(1);
        first.Dispose();
        RunUntil(() => PhotonNetwork.IsMasterClient);
        DictationRecognizer.Hear("a");
        Step(10.5f);
        // Engine.Try logs a script exception under its type name, so a thrown exception would
        // normally leave "Exception" in the log.
        Assert.DoesNotContain("Exception", log.ToString());
    }
}
