/*
 * Routes Photon Voice for a player node: the owner's copy records and remote copies play. Each
 * frame, the local volume is set to 1 or 0 depending on whether the shared table links the node's
 * owner to the local player.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Voice.Unity;

public class PlayerNodeAudioController : MonoBehaviourPun
{
    AudioListener audioListener;
    public Speaker speaker;
    public Recorder recorder;
    public AudioSource audioSource;
    private int ownerPlayerID = 0;
    private int localPlayerID = 0;
    void Awake()
    {
        ownerPlayerID = photonView.Owner.ActorNumber;
        localPlayerID = PhotonNetwork.LocalPlayer.ActorNumber;
    }
    
    void Start()
    {
        GameObject mainCameraObj = GameObject.Find("Main Camera");
        if (mainCameraObj)
        {
            audioListener = mainCameraObj.GetComponent<AudioListener>();
        }

        audioListener.enabled = true;
        audioSource.enabled = true;
        audioSource.volume = 0f;

        recorder.enabled = photonView.IsMine;
        speaker.enabled = !photonView.IsMine;

        // A spatial blend of 0 makes playback fully 2D, so loudness does not depend on distance to
        // the listener.
        audioSource.spatialBlend = 0f;
    }

    void Update()
    {
        if(ownerPlayerID < Parameter.slotCount && localPlayerID < Parameter.slotCount && Parameter.voiceConnection[ownerPlayerID, localPlayerID])
        {
            audioSource.volume = 1f;
        }
        else
        {
            audioSource.volume = 0f;
        }
    }
}
