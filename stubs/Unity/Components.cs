// Stand-in for Unity's built-in components, input and assets: data that the scripts set and read, nothing drawn or heard.
namespace UnityEngine;

public class RectTransform : Transform
{
    public Rect rect;
}

public struct Rect
{
    public float width;
}

public class Material
{
    public Color color = Color.white;

    internal Material() { }

    public Material(Material source) => color = source.color;
}

public class Renderer : Component
{
    public Material material = new();
}

public class LineRenderer : Renderer
{
    /// <summary>
    /// Always two points, whatever positionCount says; Unity sizes them by positionCount.
    /// </summary>
    Vector3[] positions = new Vector3[2];
    public bool useWorldSpace;
    public float startWidth, endWidth;

    public int positionCount;

    public void SetPosition(int index, Vector3 position) => positions[index] = position;

    public Vector3 GetPosition(int index) => positions[index];
}

public class AudioListener : Behaviour { }

public class AudioSource : Behaviour
{
    public float volume = 1f, spatialBlend;
}

public class ScriptableObject : Object { }

public class Texture2D : Object { }

public class RequireComponent(Type requiredComponent) : Attribute { }

public enum KeyCode { Backspace, LeftArrow, RightArrow, UpArrow, DownArrow, U, D, LeftShift, RightShift }

// The keyboard is the host's: it puts the keys it holds into held.
public static class Input
{
    public static readonly HashSet<KeyCode> held = new();
    internal static HashSet<KeyCode> heldLastFrame = new();

    public static bool GetKey(KeyCode key) => held.Contains(key);

    public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !heldLastFrame.Contains(key);
}
