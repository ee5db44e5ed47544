using UnityEngine;

/// <summary>
/// This scriptable object helps add a readme link to a package.
/// </summary>
public class Readme : ScriptableObject
{
    public Texture2D icon;
    public string title;

    /// <summary>
    /// Serializable so that the sections array is stored in the asset and editable in the
    /// Inspector.
    /// </summary>
    [System.Serializable]
    public class Section
    {
        public string heading;
        public string text;
        public string linkText;
        public string url;
    }

    public Section[] sections;
    public bool loadedLayout;
}
