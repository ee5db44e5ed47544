/*
 * On the master client, sends the shared sentence table to a web service every sendInterval
 * seconds and receives a 2D position for each entry. The positions are stored as XZ points and
 * broadcast with the sentences to all clients, and each client then animates its node. Sending
 * starts in Start or when this client becomes master.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using Photon.Pun;
using Photon.Realtime;

[System.Serializable]
public class WordRequest
{
    /// <summary>
    /// JsonUtility serializes this as {"words":[...]}.
    /// </summary>
    public string[] words;
}

[System.Serializable]
public class WordPosition
{
    public string word;
    public float x;
    public float y;
}

[System.Serializable]
public class WordResponse
{
    public WordPosition[] positions;
}

public class WordSender : MonoBehaviourPunCallbacks
{
    public string serverUrl = "https://word-position-server.example/position";//サーバーのURL
    private Coroutine sendingCoroutine;
    public PlayerNodeController playerNodeController;

    void Start()
    {
        TryStartSending();
    }

    private void TryStartSending()
    {
        Debug.Log("⚙️ TryStartSending(): IsMasterClient = " + PhotonNetwork.IsMasterClient);

        // The null check stops a later master switch from starting a second loop on this client.
        if (PhotonNetwork.IsMasterClient && sendingCoroutine == null)
        {
            Debug.Log("📡 WordSender 起動（MasterClient）");
            sendingCoroutine = StartCoroutine(LoopSendWordsCoroutine());
        }
    }

    public override void OnMasterClientSwitched(Player newMasterClient)
    {
        Debug.Log("🔁 MasterClientが切り替わりました → 新しいMaster: " + newMasterClient.NickName);
        TryStartSending();
    }

    //サーバー送信ループ処理
    IEnumerator LoopSendWordsCoroutine()
    {
        while (true)
        {
            Debug.Log("🔄 SendWordsCoroutine 開始");

            // The send finishes before the wait starts, so each period is the request time plus
            // sendInterval.
            yield return StartCoroutine(SendWordsCoroutine(Parameter.masterSentence));

            Debug.Log($"⏳ 次の送信まで {Parameter.sendInterval} 秒待機");
            yield return new WaitForSeconds(Parameter.sendInterval);
        }
    }

    //サーバー送信処理
    IEnumerator SendWordsCoroutine(string[] wordsToSend)
    {
        // masterSentence always has slotCount entries, so this branch is reached only when another
        // caller passes a null or empty array.
        if (wordsToSend == null || wordsToSend.Length == 0)
        {
            Debug.Log("⚠ 送信する語が空です。送信スキップ。");
            yield break;
        }

        Debug.Log($"🚀 サーバー送信開始：語数 {wordsToSend.Length}");
        Debug.Log("🔤 送信語句: " + string.Join(", ", wordsToSend));

        WordRequest request = new WordRequest
        {
            words = wordsToSend
        };

        string json = JsonUtility.ToJson(request);

        using (UnityWebRequest www = new UnityWebRequest(serverUrl, "POST"))
        {
            byte[] jsonBytes = System.Text.Encoding.UTF8.GetBytes(json);
            www.uploadHandler = new UploadHandlerRaw(jsonBytes);
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SetRequestHeader("Content-Type", "application/json");

            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                string responseText = www.downloadHandler.text;
                WordResponse response = JsonUtility.FromJson<WordResponse>(responseText);

                Debug.Log($"✅ 応答受信：座標語数 {response.positions.Length}");

                // Extra positions are ignored, and missing ones leave older entries in place; if
                // 12 come back, only slots 0 to 9 are written.
                int count = Mathf.Min(response.positions.Length, Parameter.masterPosition.Length);
                for (int i = 0; i < count; i++)
                {
                    WordPosition pos = response.positions[i];
                    // The server's y becomes world z, matching the ground-plane reading in
                    // PlayerNodeController.
                    Parameter.masterPosition[i] = new Vector3(pos.x, 0f, pos.y);
                    Debug.Log($"📍 {pos.word} → x: {pos.x:F2}, z: {pos.y:F2}");
                }
                
                // Parameter.masterSentence を null-safe にコピー
                string[] cleanedSentence = new string[Parameter.masterSentence.Length];
                for (int i = 0; i < Parameter.masterSentence.Length; i++)
                {
                    // Nulls become empty strings only in the copy that is sent, and the shared
                    // table is left as it is.
                    cleanedSentence[i] = Parameter.masterSentence[i] ?? "";
                }

                // Photon送信
                photonView.RPC(nameof(SyncMasterParameter), RpcTarget.All, cleanedSentence, Parameter.masterPosition);
            }
            else
            {
                Debug.LogError("❌ サーバー送信失敗: " + www.error + "\n" + www.downloadHandler.text);
            }
        }
    }

    [PunRPC]
    void SyncMasterParameter(string[] receivedSentence, Vector3[] receivedPosition)
    {
        // Copying uses the local table's length, so the received arrays must have at least
        // slotCount entries.
        System.Array.Copy(receivedSentence, Parameter.masterSentence, Parameter.masterSentence.Length);
        System.Array.Copy(receivedPosition, Parameter.masterPosition, Parameter.masterPosition.Length);
        // Every client animates the node assigned here, so this field must be set in the scene.
        playerNodeController.ManualUpdatePosition();
    }
}
