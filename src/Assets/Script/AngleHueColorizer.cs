/*
 * Colors the renderer once at start from its XY position: the angle around the origin sets the
 * hue, and the distance from the origin divided by 10 sets the saturation.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class AngleHueColorizer : MonoBehaviour
{
    void Start()
    {
        Vector2 basePosition = new Vector2(transform.position.x, transform.position.y);
        float angle = Mathf.Atan2(basePosition.y, basePosition.x);
        // Atan2 returns -π to π, and adding 2π maps it to 0 to 2π so the hue runs 0 to 1; for
        // example, (0,-1) gives 3π/2 and hue 0.75.
        if (angle < 0) angle += 2 * Mathf.PI;
        float hue = (angle / (2 * Mathf.PI)) % 1f;
        float saturation = Mathf.Sqrt(Mathf.Pow(basePosition.x,2) + Mathf.Pow(basePosition.y,2))/10;
        print(gameObject.name + " "  +hue.ToString() + " "+ saturation.ToString());
        Color color = Color.HSVToRGB(hue, saturation, 1f);

        Renderer rend = GetComponent<Renderer>();
        rend.material = new Material(rend.material);
        rend.material.color = color;
    }
}
