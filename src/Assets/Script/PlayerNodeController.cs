/*
 * Drives one player's node: names it Player_<actor number>, places it at a corner and links it to
 * that player's InfoBoard, which must exist under its final name when Start runs. When the
 * master's data arrive, ManualUpdatePosition turns this player's coordinates into a target
 * relative to slot 0. It then runs a moveDuration-long coroutine that moves the node, blends its
 * color and feeds position, color and sentence to the board every frame.
 */
using UnityEngine;
using TMPro;
using Photon.Pun;
using System.Collections;

public class PlayerNodeController : MonoBehaviourPun
{
    public TextMeshPro textDisplay;
    private int playerID;
    public int localPlayerID;
    private Vector3 lastPosition = Vector3.zero;
    private InfoBoardController infoBoardController;
    private Vector3 moveStartPos;
    private Vector3 moveTargetPos;

    void Awake()
    {
        localPlayerID = PhotonNetwork.LocalPlayer.ActorNumber;
        playerID = photonView.OwnerActorNr;
    }

    void Start()
    {
        gameObject.name = "Player_" + playerID;

        if (textDisplay != null)
        {
            textDisplay.text = playerID.ToString();
        }

        // Actor numbers start at 1, so players 1 to 4 get corners 0 to 3 and player 5 wraps back
        // to corner 0.
        int index = (playerID - 1) % 4;
        Vector3 startPos = GetStartPosition(index);

        transform.position = startPos;
        lastPosition = startPos;

        GameObject infoBoardObj = GameObject.Find("InfoBoard_" + playerID);
        infoBoardController = infoBoardObj.GetComponent<InfoBoardController>();

        infoBoardController.UpdateInfo();

    }

    void Update()
    {
        // Restores the name if it changes, because edges find their target by this name.
        if(gameObject.name != "Player_" + playerID)
        {
            gameObject.name = "Player_" + playerID;
        }

    }

    public void ManualUpdatePosition()
    {
        // Slot 0 is the reference: with slot 0 at (1,0,2), this player at (2,0,1) and scale 10,
        // the delta is (1,0,-1) and the target is (10,0,-10).
        if (playerID >= Parameter.slotCount) return;
        Vector3 masterPos = Parameter.masterPosition[0];
        Vector3 newPos = Parameter.masterPosition[playerID];

        // masterと差分を取る（相対的な違い）
        Vector3 deltaFromMaster = newPos - masterPos;

        // スケーリングして、自分の中心を移動
        Vector3 scaledTarget = deltaFromMaster * Parameter.positionScale;

        StartCoroutine(AnimateTransition(scaledTarget, Parameter.masterSentence[playerID]));
    }

    private IEnumerator AnimateTransition(Vector3 targetPosition, string newText)
    {
        Vector3 startPos = transform.position;
        float elapsed = 0f;

        // 色変化用
        Renderer rend = GetComponent<Renderer>();
        Color startColor = rend != null ? rend.material.color : Color.white;
        Color targetColor = ComputeColorFromPosition(targetPosition);

        while (elapsed < moveDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / moveDuration);

            // 位置補間
            if (PhotonNetwork.IsMasterClient)
            {
                // Only the master client moves the node during the blend, while the color and
                // board values update on every client.
                transform.position = Vector3.Lerp(startPos, targetPosition, t);
            }

            if (rend != null)
            {
                Color lerpedColor = Color.Lerp(startColor, targetColor, t);
                rend.material.color = lerpedColor;
                infoBoardController.color = lerpedColor;
            }

            //テキスト情報の補間
            infoBoardController.text = newText;

            // The board shows the ground-plane position, with world x as x and world z as y, theta
            // in 0 to 2π, and r as the distance from the origin.
            Vector2 pos2D = new Vector2(transform.position.x, transform.position.z);
            float theta = Mathf.Atan2(pos2D.y, pos2D.x);
            if (theta < 0) theta += 2 * Mathf.PI;
            infoBoardController.theta = theta;
            infoBoardController.r = pos2D.magnitude;
            infoBoardController.x = transform.position.x;
            infoBoardController.y = transform.position.z;
            infoBoardController.UpdateInfo();

            yield return null; // 1フレーム待機
        }

        // After the loop, every value is set exactly to the target, so a last frame with t just
        // below 1 cannot leave it short.
        transform.position = targetPosition;
        if (rend != null) rend.material.color = targetColor;
        infoBoardController.text = newText;
        infoBoardController.color = targetColor;

        Vector2 finalPos2D = new Vector2(targetPosition.x, targetPosition.z);
        float finalTheta = Mathf.Atan2(finalPos2D.y, finalPos2D.x);
        if (finalTheta < 0) finalTheta += 2 * Mathf.PI;
        infoBoardController.theta = finalTheta;
        infoBoardController.r = finalPos2D.magnitude;
        infoBoardController.x = targetPosition.x;
        infoBoardController.y = targetPosition.z;
        infoBoardController.UpdateInfo();
    }

    Color ComputeColorFromPosition(Vector3 pos)
    {
        Vector2 basePos = new Vector2(pos.x, pos.z);
        float angle = Mathf.Atan2(basePos.y, basePos.x);
        if (angle < 0) angle += 2 * Mathf.PI;
        float hue = (angle / (2 * Mathf.PI)) % 1f;
        // This uses the XZ plane and clamps saturation, so any distance of 10 or more gives full
        // saturation.
        float saturation = Mathf.Clamp01(basePos.magnitude / 10f);
        return Color.HSVToRGB(hue, saturation, 1f);
    }

    private Vector3 GetStartPosition(int index)
    {
        switch (index)
        {
            case 0: 
                return new Vector3(10, 0,10);
            case 1: 
                return new Vector3(-10, 0, 10);
            case 2: 
                return new Vector3(-10, 0, -10);
            case 3: 
                return new Vector3(10, 0, -10);
            default: return Vector3.zero;
        }
    }

    public float moveDuration = 1f;
}
