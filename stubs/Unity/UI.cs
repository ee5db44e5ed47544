// Stand-in for UnityEngine.UI's Image and TextMesh Pro's texts: what they show, nothing drawn.
namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text = "";
    }

    public class TextMeshPro : TMP_Text { }

    public class TextMeshProUGUI : TMP_Text { }
}
