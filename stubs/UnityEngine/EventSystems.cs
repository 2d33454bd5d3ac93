// Part of the engine stand-in: the UI event system's pointer interfaces and event data, through
// which the host's mouse reaches the menus.
namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class PointerEventData
    {
        /// <summary>
        /// Where the press was made, in screen pixels.
        /// </summary>
        public Vector2 pressPosition { get; set; }
    }
}
