// Part of the engine stand-in: the UI components (graphics, images, texts, the input field and the
// canvas scaler). Nothing is drawn; the members store their values.
namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        Material custom;

        public virtual Color color { get; set; } = Color.white;

        /// <summary>
        /// The material set on the graphic, or a default one made on first use.
        /// </summary>
        public virtual Material material
        {
            get => custom ??= new Material();
            set => custom = value;
        }
    }

    public class Image : Graphic
    {
    }

    public class Text : Graphic
    {
        public virtual string text { get; set; } = "";
    }

    public class InputField : Behaviour
    {
        public string text { get; set; } = "";

        public void Select() { }
        public void ActivateInputField() { }
    }

    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode
        {
            ConstantPhysicalSize
        }

        public enum Unit
        {
            Centimeters,
            Points
        }

        public ScaleMode uiScaleMode { get; set; }
        public Unit physicalUnit { get; set; } = Unit.Points;
        public float referencePixelsPerUnit { get; set; } = 100;
        public float defaultSpriteDPI { get; set; } = 96;
        public float fallbackScreenDPI { get; set; } = 96;
    }
}
