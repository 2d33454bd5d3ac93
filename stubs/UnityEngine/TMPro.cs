// Part of the engine stand-in: TextMesh Pro's text components, which hold their text and size.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public virtual string text { get; set; } = "";
        public float fontSize { get; set; } = 36;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
