/*
 * Scrolls the credits up the screen at a fixed speed. It returns to the prior mode once the last
 * entry has passed the top, or at once when submit or cancel is pressed.
 */
using UnityEngine;
public class CreditsMode : TransientMode
{
    private float textScrollPosition;
    private float textScrollLength;
    public CreditsMode(WorldScript world, Mode priorMode) : base(world, priorMode)
    {
        // Nothing.
    }
    public override bool AllowPauseMenu => false;
    public override bool AllowConsole => false;
    protected override void Init()
    {
        base.Init();
        // The text starts half a canvas height below centre plus 20 units, so it is just off the
        // bottom of the screen. The end point is the lowest extent of any child rect plus half the
        // canvas height, which lets the last line pass the top.
        textScrollPosition = -(World.UICanvas.GetComponent<RectTransform>().rect.height / 2) - 20;
        foreach(Transform child in World.CreditsContainer.transform)
        {
            RectTransform childRect = child.GetComponent<RectTransform>();
            if(childRect != null)
            {
                textScrollLength = Mathf.Max(textScrollLength, -childRect.anchoredPosition.y + childRect.rect.yMax);
            }
        }
        textScrollLength += World.UICanvas.GetComponent<RectTransform>().rect.height / 2;
    }
    public override void Enter()
    {
        base.Enter();
        World.CreditsContainer.GetComponent<RectTransform>().localPosition = new UnityEngine.Vector3(0, textScrollPosition, 0);
        World.TitleLogo.SetActive(false);
        World.TitlePanel.SetActive(false);
        World.CreditsPanel.SetActive(true);
    }
    public override void Exit()
    {
        base.Exit();
        World.TitleLogo.SetActive(true);
        World.TitlePanel.SetActive(true);
        World.CreditsPanel.SetActive(false);
    }
    protected override void Process()
    {
        base.Process();
        // Movement is 35 units per second. With a 1080-high canvas the start is -560. If the
        // content reaches 2000, the end is 2540, and the scroll takes (2540 + 560) / 35 ≈ 89
        // seconds.
        this.textScrollPosition += 35.0f * UnityEngine.Time.deltaTime;
        this.World.CreditsContainer.GetComponent<RectTransform>().localPosition = new UnityEngine.Vector3(0, textScrollPosition, 0);
        if(this.textScrollPosition > this.textScrollLength ||
           World.Inputs.NavSubmit.PressedThisFrame ||
           World.Inputs.NavCancel.PressedThisFrame)
        {
            World.ActiveMode = PriorMode;
        }
    }
}
