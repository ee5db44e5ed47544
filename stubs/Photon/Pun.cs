// Stand-in for the PUN 2 client (Photon.Pun): plays in the room of stubs/PhotonServer at PHOTON_SERVER (host:port).
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using Photon.Realtime;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Photon.Pun;

public enum RpcTarget { All, MasterClient, AllBuffered }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class MonoBehaviourPun : MonoBehaviour
{
    public PhotonView photonView => GetComponentInParent<PhotonView>();
}

public class MonoBehaviourPunCallbacks : MonoBehaviourPun
{
    public virtual void OnConnectedToMaster() { }
    public virtual void OnJoinedRoom() { }
    public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
    public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
    public virtual void OnMasterClientSwitched(Player newMasterClient) { }
}

public class PhotonView : MonoBehaviour
{
    public int ViewID { get; internal set; }
    public Player Owner { get; internal set; }
    public int OwnerActorNr => Owner.ActorNumber;
    public bool IsMine => Owner == PhotonNetwork.LocalPlayer;

    public void RPC(string methodName, RpcTarget target, params object[] parameters) => PhotonNetwork.Rpc(this, methodName, target, parameters);
}

public static class PhotonNetwork
{
    // One JSON line a message, between client and room server.
    class Message
    {
        public string op, name;
        public int actor, master, view, target;
        public string[] types, args;
    }

    // The host's prefab builders by name; each builds its object inactive.
    public static readonly Dictionary<string, Func<GameObject>> prefabs = new();
    static readonly JsonSerializerOptions options = new() { IncludeFields = true };
    static readonly Dictionary<int, PhotonView> views = new();
    static TcpClient client;
    static StreamWriter writer;
    static int master, lastViewID;

    public static bool IsConnected => writer != null;
    public static Player LocalPlayer { get; private set; }
    public static bool IsMasterClient => LocalPlayer != null && LocalPlayer.ActorNumber == master;

    static PhotonNetwork() => Engine.quitting += Disconnect;

    public static bool ConnectUsingSettings()
    {
        string[] server = (Environment.GetEnvironmentVariable("PHOTON_SERVER") ?? "127.0.0.1:5055").Split(':');
        TcpClient tcp = client = new();
        Task.Run(async () =>
        {
            try
            {
                await tcp.ConnectAsync(server[0], int.Parse(server[1]));
                Engine.Post(() =>
                {
                    writer = new(tcp.GetStream()) { AutoFlush = true };
                    Callback(c => c.OnConnectedToMaster());
                });
                StreamReader reader = new(tcp.GetStream());
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    Message message = JsonSerializer.Deserialize<Message>(line, options);
                    Engine.Post(() => { if (client == tcp) Receive(message); });
                }
            }
            catch (Exception e) when (client == tcp)
            {
                Debug.LogError("Photon: " + e.Message);
            }
        });
        return true;
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        // roomOptions and typedLobby are ignored, so MaxPlayers limits nothing here, unlike PUN;
        // this also returns true when not connected, where PUN returns false, and the message is
        // simply dropped.
        Send(new Message { op = "join", name = roomName });
        return true;
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation)
    {
        Message message = new() { op = "inst", name = prefabName, view = LocalPlayer.ActorNumber * 1000 + ++lastViewID };
        Send(message);
        return Spawn(message, LocalPlayer);
    }

    static GameObject Spawn(Message message, Player owner)
    {
        GameObject gameObject = prefabs[message.name]();
        PhotonView view = views[message.view] = gameObject.GetComponent<PhotonView>();
        view.ViewID = message.view;
        view.Owner = owner;
        gameObject.SetActive(true);
        return gameObject;
    }

    internal static void Rpc(PhotonView view, string method, RpcTarget target, object[] args)
    {
        if (target != RpcTarget.MasterClient || IsMasterClient) Run(view, method, args);
        if (target != RpcTarget.MasterClient || !IsMasterClient) Send(new Message
        {
            op = "rpc", view = view.ViewID, name = method, target = (int)target,
            types = args.Select(a => a.GetType().AssemblyQualifiedName).ToArray(),
            args = args.Select(a => JsonSerializer.Serialize(a, a.GetType(), options)).ToArray()
        });
    }

    // Runs the [PunRPC] method on the view's object and its children, inactive ones included.
    static void Run(PhotonView view, string method, object[] args)
    {
        // Unlike PUN, which looks for RPC methods only among the MonoBehaviours on the
        // PhotonView's own object, this search includes its children.
        foreach (MonoBehaviour behaviour in view.gameObject.GetComponentsInChildren<MonoBehaviour>(true))
        {
            MethodInfo info = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // A name that matches no [PunRPC] method is skipped silently, where PUN logs an error.
            if (info?.IsDefined(typeof(PunRPC)) == true) Engine.Try(() => info.Invoke(behaviour, args));
        }
    }

    static void Receive(Message message)
    {
        switch (message.op)
        {
            case "joined":
                LocalPlayer = new Player(message.actor);
                master = message.master;
                Callback(c => c.OnJoinedRoom());
                break;
            case "enter":
                Callback(c => c.OnPlayerEnteredRoom(new Player(message.actor)));
                break;
            case "left":
                foreach (PhotonView view in views.Values.Where(v => v.OwnerActorNr == message.actor).ToArray())
                {
                    views.Remove(view.ViewID);
                    Object.Destroy(view.gameObject);
                }
                if (master != message.master)
                {
                    master = message.master;
                    Callback(c => c.OnMasterClientSwitched(new Player(master)));
                }
                Callback(c => c.OnPlayerLeftRoom(new Player(message.actor)));
                break;
            case "inst":
                Spawn(message, new Player(message.actor));
                break;
            case "rpc":
                if (views.TryGetValue(message.view, out PhotonView target))
                {
                    Run(target, message.name, message.args.Select((a, i) => JsonSerializer.Deserialize(a, Type.GetType(message.types[i]), options)).ToArray());
                }
                break;
        }
    }

    static void Callback(Action<MonoBehaviourPunCallbacks> callback)
    {
        foreach (MonoBehaviourPunCallbacks target in Object.FindObjectsOfType<MonoBehaviourPunCallbacks>()) Engine.Try(() => callback(target));
    }

    static void Send(Message message) => writer?.WriteLine(JsonSerializer.Serialize(message, options));

    // Quitting leaves the room, as PUN does when the application quits.
    static void Disconnect()
    {
        client?.Dispose();
        client = null;
        writer = null;
        LocalPlayer = null;
        master = lastViewID = 0;
        views.Clear();
    }
}
