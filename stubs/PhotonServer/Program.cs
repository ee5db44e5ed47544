// Stand-in for Photon's cloud: relays one room's players on loopback at PHOTON_SERVER (host:port), one JSON line a message.
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;

// Relays JSON lines among TCP clients, each served on its own task, sharing one room, buffer and
// actor counter under a lock on the room. A join gets its actor number and the buffered messages;
// other messages go to the master or every other member.
string[] setting = (Environment.GetEnvironmentVariable("PHOTON_SERVER") ?? "127.0.0.1:5055").Split(':');
TcpListener listener = new(IPAddress.Parse(setting[0]), int.Parse(setting[1]));
listener.Start();
Console.WriteLine("Room server listening on " + listener.LocalEndpoint);
Dictionary<int, StreamWriter> room = new();
List<JsonNode> buffered = new(); // instantiations and buffered RPCs, in order
int lastActor = 0, master = 0;
while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Serve(new StreamReader(client.GetStream()), new StreamWriter(client.GetStream()) { AutoFlush = true }));
}

async Task Serve(StreamReader reader, StreamWriter writer)
{
    int actor = 0;
    try
    {
        for (string line = await reader.ReadLineAsync(); line != null; line = await reader.ReadLineAsync())
        {
            JsonNode message = JsonNode.Parse(line);
            lock (room)
            {
                if ((string)message["op"] == "join")
                {
                    // an empty room is closed: the next join creates it anew
                    if (room.Count == 0)
                    {
                        (lastActor, master) = (0, 1);
                        buffered.Clear();
                    }
                    actor = ++lastActor;
                    Send(writer, new JsonObject { ["op"] = "joined", ["actor"] = actor, ["master"] = master });
                    buffered.ForEach(b => Send(writer, b));
                    Broadcast(new JsonObject { ["op"] = "enter", ["actor"] = actor });
                    room[actor] = writer;
                    continue;
                }
                message["actor"] = actor;
                int target = (int?)message["target"] ?? 0; // RpcTarget: 0 All, 1 MasterClient, 2 AllBuffered
                if ((string)message["op"] == "inst" || target == 2) buffered.Add(message);
                foreach ((int other, StreamWriter to) in room)
                {
                    if (target == 1 ? other == master : other != actor) Send(to, message);
                }
            }
        }
    }
    catch (IOException)
    {
    }
    lock (room)
    {
        if (!room.Remove(actor)) return;
        // the leaver's objects go, and what was buffered for them
        buffered.RemoveAll(b => (int)b["view"] / 1000 == actor);
        if (master == actor) master = room.Keys.DefaultIfEmpty().Min();
        Broadcast(new JsonObject { ["op"] = "left", ["actor"] = actor, ["master"] = master });
    }
}

void Broadcast(JsonNode message) => room.Values.ToList().ForEach(to => Send(to, message));

void Send(StreamWriter to, JsonNode message)
{
    try
    {
        to.WriteLine(message.ToJsonString());
    }
    catch (IOException)
    {
    }
}
