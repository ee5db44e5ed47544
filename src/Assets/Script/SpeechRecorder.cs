/*
 * Runs continuous dictation on the owner's client and commits what it heard every recordInterval
 * seconds. Recognized phrases collect in a buffer. The timer shifts the buffer into the shared
 * six-entry history, joins the history into one sentence and either stores it directly on the
 * master or sends it there by RPC. Dictation restarts whenever it stops.
 */
using UnityEngine;
using Photon.Pun;
using UnityEngine.Windows.Speech;

public class SpeechRecorder : MonoBehaviourPun
{
    DictationRecognizer dictationRecognizer;
    string sentence = "";
    int playerID = 0;

    void Start()
    {
        this.playerID = photonView.OwnerActorNr;
        Debug.Log($"📌 Start(): playerID = {playerID}, IsMine = {photonView.IsMine}");

        // Remote copies skip recognition and the timer, so only the owner commits sentences.
        if (!photonView.IsMine)
        {
            Debug.Log("⚠ このSpeechRecorderは自分のものではないため、録音処理を実行しません");
            return;
        }

        try
        {
            dictationRecognizer = new DictationRecognizer();
            Debug.Log("✅ DictationRecognizer インスタンス作成成功");

            dictationRecognizer.DictationResult += OnDictationResult;
            dictationRecognizer.DictationError += OnDictationError;
            dictationRecognizer.DictationComplete += OnDictationComplete;

            dictationRecognizer.Start();  
            Debug.Log($"🎙 音声認識開始要求 → Status: {dictationRecognizer.Status}");
        }
        catch (System.Exception e)
        {
            Debug.LogError("❌ DictationRecognizer 初期化失敗: " + e.Message);
        }

        // The timer starts even if the recognizer failed, in which case each commit returns early
        // because the buffer stays empty.
        InvokeRepeating(nameof(CommitSentence), Parameter.recordInterval, Parameter.recordInterval);
        Debug.Log($"🔁 文確定タイマー開始: Interval = {Parameter.recordInterval}秒");
    }

    void OnDictationResult(string text, ConfidenceLevel confidence)
    {
        Debug.Log($"🗣 OnDictationResult: {text}（信頼度: {confidence}）");
        // Each result gets a full stop, so the phrases A and B give the buffer A。B。.
        sentence += text + "。";
    }

    void OnDictationError(string error, int hresult)
    {
        Debug.LogError($"❌ OnDictationError: {error}（HRESULT: {hresult}）");
    }

    void OnDictationComplete(DictationCompletionCause cause)
    {
        Debug.Log($"🔚 OnDictationComplete: 理由 = {cause}");

        // 録音が終了したら再開（無限録音のため）
        if (dictationRecognizer.Status == SpeechSystemStatus.Stopped)
        {
            // Restarting only when the status is Stopped keeps dictation going across timeouts
            // without calling Start on a running recognizer.
            try
            {
                dictationRecognizer.Start();
                Debug.Log($"🔄 完了後の音声認識再開 → Status: " + dictationRecognizer.Status.ToString());
            }
            catch (System.Exception e)
            {
                Debug.LogError("❌ 再開失敗: " + e.Message);
            }
        }
    }

    void CommitSentence()
    {
        if (string.IsNullOrEmpty(sentence))
        {
            Debug.Log("🕓 CommitSentence: 現在の文は空のため処理なし");
            return;
        }

        Debug.Log("📝 CommitSentence: 認識された文 = " + sentence);

        // Drops the oldest of the six entries and puts the new buffer last, so the array holds the
        // latest commits, oldest first.
        for (int i = 0; i < Parameter.word.Length - 1; i++)
        {
            Parameter.word[i] = Parameter.word[i + 1];
        }
        Parameter.word[Parameter.word.Length - 1] = sentence;

        string newSentence = "";

        for(int i = 0; i< Parameter.word.Length; i++)
        {
            // Unfilled entries are null and join as empty text, so early results begin with bare
            // full stops.
            newSentence += Parameter.word[i] + "。";
        }

        if (PhotonNetwork.IsMasterClient)
        {
            if (playerID < Parameter.slotCount) Parameter.masterSentence[playerID] = newSentence;
            Debug.Log($"👑 MasterClientとしてmasterSentenceを更新: ID={playerID} → {newSentence}");
        }
        else
        {
            Debug.Log($"📡 MasterClientへRPC送信: ID={playerID} → {newSentence}");
            photonView.RPC(nameof(AssignSentence), RpcTarget.MasterClient, playerID, newSentence);
        }
        sentence = ""; // 次の発言に備えてリセット
    }

    [PunRPC]
    void AssignSentence(int senderID, string receivedSentence)
    {
        // Only the master stores sentences, and a senderID of slotCount or more is ignored.
        if (!PhotonNetwork.IsMasterClient || senderID >= Parameter.slotCount) return;

        Parameter.masterSentence[senderID] = receivedSentence;

        Debug.Log($"📥 RPC受信: senderID = {senderID}, sentence = {receivedSentence}");
    }

    void OnDestroy()
    {
        CancelInvoke();
        Debug.Log("🧹 OnDestroy: 録音とタイマーを停止");

        if (dictationRecognizer != null)
        {
            dictationRecognizer.Stop();
            dictationRecognizer.Dispose();
            Debug.Log("🛑 DictationRecognizer 停止・破棄完了");
        }
    }
}
