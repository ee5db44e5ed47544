/*
 * Puts each player's info board under the InfoArea panel, spaces all boards evenly across it, and
 * shows values that other scripts write into its public fields. Joins and leaves trigger a
 * buffered reposition RPC. The master client also fills or clears two entries of the shared
 * sentence table, depending on how many boards exist.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;

public class InfoBoardController : MonoBehaviourPunCallbacks
{
    public TextMeshProUGUI label;
    private int playerID = 0;

    private Transform infoArea;
    private RectTransform infoAreaRect;

    public TextMeshProUGUI rText;
    public TextMeshProUGUI thetaText;
    public TextMeshProUGUI xText;
    public TextMeshProUGUI yText;
    public Image image;
    public TextMeshProUGUI textText;

    // 他のスクリプトと共有する変数
    public float r;
    public float theta;
    public float x;
    public float y;
    public Color color;
    public string text;

    void Start()
    {
        playerID = photonView.OwnerActorNr;
        gameObject.name = "InfoBoard_" + playerID;
        image.color = Color.white;
        // ラベルに番号を表示
        if(label != null) label.text = photonView.OwnerActorNr.ToString();

        // InfoArea を見つける
        GameObject infoAreaObj = GameObject.Find("InfoArea");
        if (infoAreaObj == null)
        {
            Debug.LogError("InfoArea が見つかりません");
            return;
        }

        infoArea = infoAreaObj.transform;
        infoAreaRect = infoAreaObj.GetComponent<RectTransform>();
        // Passing false keeps the board's local layout values, so it takes on the panel's
        // coordinate space instead of keeping its world position.
        transform.SetParent(infoArea, false);


        // 子要素を再配置
        RepositionAllChildren();
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        photonView.RPC("RequestReposition", RpcTarget.AllBuffered);
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        photonView.RPC("RequestReposition", RpcTarget.AllBuffered);
    }

    [PunRPC]
    private void RequestReposition()
    {
        if (infoArea != null) RepositionAllChildren();
    }

    private void RepositionAllChildren()
    {
        int childCount = infoArea.childCount;
        float areaWidth = infoAreaRect.rect.width;
        // Boards are spaced width/(count+1) apart around the center: with width 900 and 2 boards
        // the spacing is 300, giving x = -150 and 150.
        float spacing = areaWidth / (childCount + 1);

        for (int i = 0; i < childCount; i++)
        {
            Transform child = infoArea.GetChild(i);
            Vector3 localPos = child.localPosition;
            localPos.x = spacing * (i + 1) - areaWidth / 2f;
            child.localPosition = localPos;
        }

        if (PhotonNetwork.IsMasterClient)
        {
            // With more than two boards, slots 0 and 9 are blanked; otherwise they get fixed
            // sentences.
            if(childCount > 2)
            {
                Parameter.masterSentence[0] = "";
                Parameter.masterSentence[9] = "";
            }
            else
            {
                Parameter.masterSentence[0] = "日本の首都は東京です";
                Parameter.masterSentence[9] = "太陽に向かって走る少年";
            }
        }
    }
    /// <summary>
    /// Call this after writing the public fields, since only this method copies them into the
    /// labels.
    /// </summary>
    public void UpdateInfo()
    {
            rText.text = r.ToString("F2");
            thetaText.text = theta.ToString("F2");
            xText.text = x.ToString("F2");
            yText.text = y.ToString("F2");
            image.color = color;
            textText.text = text;
    }
}
