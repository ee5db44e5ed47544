/*
 * Connects to Photon if needed, joins or creates Room1 with up to 10 players once the master
 * server is reached, and then spawns this client's InfoBoard followed by its PlayerNode at
 * spawnPosition.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class PlayerNodeGenerator : MonoBehaviourPunCallbacks
{
    public Vector3 spawnPosition = Vector3.zero;

    private void Start()
    {
        if (!PhotonNetwork.IsConnected)
        {
            PhotonNetwork.ConnectUsingSettings();
        }
    }

    public override void OnConnectedToMaster()
    {
        RoomOptions roomOptions = new RoomOptions();
        roomOptions.MaxPlayers = 10;
        PhotonNetwork.JoinOrCreateRoom("Room1", roomOptions, TypedLobby.Default);
    }

    public override void OnJoinedRoom()
    {
        PhotonNetwork.Instantiate("InfoBoard", spawnPosition, Quaternion.identity);
        PhotonNetwork.Instantiate("PlayerNode", spawnPosition, Quaternion.identity);
    }
}
