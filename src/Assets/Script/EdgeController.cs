/*
 * Draws a line from the parent node to another player's node, and shows it only while the shared
 * voice-connection table links the local player to that target. The target is chosen by this
 * object's sibling index and found by name. The width changes only when the link state flips, and
 * each end point is rewritten only after its node moves.
 */
using UnityEngine;

public class EdgeController : MonoBehaviour
{
    private int senderID;
    private int receiverID;
    private LineRenderer lr;
    public Material dotlineMaterial;
    public PlayerNodeController playerNodeController;

    private bool prevVoiceConnection;
    private GameObject targetPlayerNode;

    void Start()
    {
        if (playerNodeController == null)
        {
            Debug.LogError("⚠ PlayerNodeController が設定されていません！");
            enabled = false;
            return;
        }

        // The sender is the local player's ID and the receiver is this edge's index among its
        // siblings, so child 3 pairs with the object named Player_3.
        senderID = playerNodeController.localPlayerID;
        receiverID = transform.GetSiblingIndex();

        lr = GetComponent<LineRenderer>();
        if (lr == null)
        {
            Debug.LogError("⚠ LineRenderer がこのオブジェクトに存在しません！");
            enabled = false;
            return;
        }

        if (dotlineMaterial != null)
        {
             lr.material = dotlineMaterial;
        }

        // スタイル設定
        lr.useWorldSpace = true;
        lr.positionCount = 2;
        // Zero width hides the line until Update sees a connection.
        lr.startWidth = 0f;
        lr.endWidth = 0f;
    }

    void Update()
    {
        if (playerNodeController == null || lr == null) return;

        //通信状態の変化を検知
        bool curVoiceConnection = senderID < Parameter.slotCount && Parameter.voiceConnection[senderID, receiverID];
        if(prevVoiceConnection != curVoiceConnection)
        {
            // The target is looked up only on a state change and kept once found, so a missing
            // node is looked up again at the next change.
            if (targetPlayerNode == null)
            {
                string targetName = "Player_" + receiverID;
                targetPlayerNode = GameObject.Find(targetName);
                if (targetPlayerNode != null)
                {
                    Debug.Log("🎯 ターゲット見つけました → " + targetPlayerNode.name);
                }
                else
                {
                    Debug.LogWarning("⚠ " + targetName + " が見つかりませんでした");
                }
            }
            
            //エッジの幅制御
            lr.startWidth = curVoiceConnection ? Parameter.edgeWidth : 0f;
            lr.endWidth = curVoiceConnection ? Parameter.edgeWidth : 0f;
            prevVoiceConnection = curVoiceConnection;
        }

        //エッジの位置制御
        if (targetPlayerNode != null && transform.parent != null)
        {
            Vector3 curTargetPlayerNodePos = targetPlayerNode.transform.position;
            Vector3 curLocalPlayerNodePos = transform.parent.position;
            if (prevTargetPlayerNodePos != curTargetPlayerNodePos)
            {
                lr.SetPosition(1, curTargetPlayerNodePos);
                prevTargetPlayerNodePos = curTargetPlayerNodePos;
            }
            if (prevLocalPlayerNodePos != curLocalPlayerNodePos)
            {
                lr.SetPosition(0, curLocalPlayerNodePos);
                prevLocalPlayerNodePos = curLocalPlayerNodePos;
            }
        }
    }

    private Vector3 prevLocalPlayerNodePos = Vector3.zero;
    private Vector3 prevTargetPlayerNodePos = Vector3.zero;
}
