/*
 * Toggle on another player's info board: a click flips, on every client, whether the clicker hears
 * the board's owner, and shows ON or OFF. On the owner's own client the object is hidden.
 */
using UnityEngine;
using TMPro;
using Photon.Pun;

public class InfoBoardAudioController : MonoBehaviourPun
{
    public TextMeshProUGUI text;
    private int ownerPlayerID = 0;
    private int localPlayerID = 0;
    private bool isOn = false;

    void Awake()
    {
        ownerPlayerID = photonView.Owner.ActorNumber;
        localPlayerID = PhotonNetwork.LocalPlayer.ActorNumber;
    }

    void Start()
    {
        if(ownerPlayerID == localPlayerID)
        {
            gameObject.SetActive(false);
        }   
    }

    public void OnClick()
    {
        // AllBuffered replays each toggle for late joiners, so the shared table matches
        // everywhere; the label tracks only this client's clicks.
        photonView.RPC("UpdateVoiceConnectionStatus", RpcTarget.AllBuffered, localPlayerID, ownerPlayerID);
        isOn = !isOn;
        if(isOn)
        {
            text.text = "ON";
        }
        else
        {
            text.text = "OFF";
        }
    }

    [PunRPC] 
    void UpdateVoiceConnectionStatus(int from, int to)
    {
        if (from < Parameter.slotCount && to < Parameter.slotCount) Parameter.voiceConnection[from, to] = !Parameter.voiceConnection[from, to];
    }
}
