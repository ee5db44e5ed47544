/*
 * Holds settings and shared tables in static fields: spoken-word history, per-slot sentences and
 * positions, and the voice-connection matrix indexed by sender, then receiver.
 */
using UnityEngine;

public class Parameter : MonoBehaviour
{
    public static float recordInterval = 10f; //文認識間隔
    public static float sendInterval = 10f; //送信間隔
    public static float positionScale = 10f; //移動倍率
    public static float edgeWidth = 5f;
    public const int slotCount = 10; //プレイヤー枠の数
    public static string[] word = new string[6]; //発言記録
    public static string[] masterSentence = new string[slotCount];
    public static Vector3[] masterPosition = new Vector3[slotCount];
    public static bool[,] voiceConnection = new bool [slotCount, slotCount];

    void Awake()
    {
        // Empty strings replace the default nulls before any speech arrives.
        for (int i = 0; i < masterSentence.Length; i++)
        {
            masterSentence[i] = "";
        }
    }
    
}
