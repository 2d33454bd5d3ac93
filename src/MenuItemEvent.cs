/*
 * Records pointer hover and clicks on a menu item as flags that MenuHandler reads and clears
 * during processing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MenuItemEvent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public bool Hover;
    public bool Clicked;
    public bool ClickLeft;
    public bool ClickRight;

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    public void ClearClick()
    {
        Clicked = false;
        ClickLeft = false;
        ClickRight = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A press left of screen x 350 counts as a left click; any other press counts as a right
        // click.
        ClickLeft = eventData.pressPosition.x < 350f;
        ClickRight = !ClickLeft;
        Clicked = true;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Hover = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Hover = false;
    }
}
