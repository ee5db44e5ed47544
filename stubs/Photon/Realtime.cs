// Stand-in for PUN 2's Photon.Realtime types and Photon Voice's components, with the members the scripts call.
namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber { get; }
        public string NickName { get; } = "";

        internal Player(int actorNumber) => ActorNumber = actorNumber;
    }

    public class RoomOptions
    {
        public int MaxPlayers;
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new();
    }
}

namespace Photon.Voice.Unity
{
    // The speaker and the recorder are devices here: components with enabled.
    public class Speaker : UnityEngine.MonoBehaviour { }

    public class Recorder : UnityEngine.MonoBehaviour { }
}
