/*
 * Draws the active MenuGroup as a column of text objects and turns mouse and navigation input into
 * selection changes and item callbacks. SetActiveMenu destroys the old objects and builds one per
 * item, so menuObjects lines up with Items by index. A mode calls Process each frame: it refreshes
 * the text, handles clicks and hover, then navigation with a repeat cooldown, submit and cancel,
 * and finally recolors the items. After each callback, UpdateMenu reruns every item's update
 * callback.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuHandler
{
    public WorldScript World { get; private set; }
    public Mode Mode { get; private set; }
    public GameObject Container { get; private set; }
    public float InitialY { get; private set; }
    public MenuGroup ActiveMenu { get; private set; }
    /// <summary>
    /// One UI object per item of ActiveMenu, in the same order; Process looks them up by item
    /// index.
    /// </summary>
    List<GameObject> menuObjects = new List<GameObject>();
    /// <summary>
    /// Cooldown before held navigation repeats; set to 0.2 after each step and reset to 0 when no
    /// direction is held.
    /// </summary>
    float menuSelectionChangeCooldown = 0f;
    public bool ExitedRootMenu;

    public MenuHandler(WorldScript world, Mode mode, GameObject container, float initialY)
    {
        World = world;
        Mode = mode;
        Container = container;
        InitialY = initialY;
    }

    public void Clear()
    {
        foreach (var menuObject in menuObjects)
        {
            UnityEngine.Object.Destroy(menuObject.gameObject);
        }
        menuObjects.Clear();
    }

    /// <summary>
    /// Returns false when menu is null, which clears the display and leaves no page active;
    /// otherwise builds the page and returns true.
    /// </summary>
    public bool SetActiveMenu(MenuGroup menu)
    {
        Clear();

        ActiveMenu = menu;
        if (menu != null)
        {
            // Update callbacks run before layout so labels and values are current; the group's
            // SelectedIndex is kept from its last visit.
            UpdateMenu();

            var x = 0f;
            var y = InitialY;

            for (var i = 0; i < ActiveMenu.Items.Count; ++i)
            {
                var item = ActiveMenu.Items[i];
                var itemObject = UnityEngine.Object.Instantiate(World.PrefabMenuItem, Container.transform);
                var tmp = itemObject.GetComponent<TextMeshProUGUI>();
                var rtf = itemObject.GetComponent<RectTransform>();

                tmp.text = item.Text;
                rtf.localPosition = new Vector3(x, y, 0f);

                menuObjects.Add(itemObject.gameObject);
                // Items step down by 20 units: with InitialY -80, the third item sits at y = -120.
                y -= 20f;
            }

            // Rewrites the labels with any value appended, since the loop above set only Text.
            UpdateMenuText();

            return true;
        }

        return false;
    }

    public void UpdateMenu()
    {
        if (ActiveMenu != null)
        {
            foreach (var mi in ActiveMenu.Items)
            {
                if (mi.UpdateCallback != null)
                {
                    mi.UpdateCallback(mi);
                }
            }
        }
    }

    void UpdateMenuText()
    {
        for (var i = 0; i < ActiveMenu.Items.Count; i++)
        {
            var item = ActiveMenu.Items[i];
            // Enabled items wrap the value in a white rich-text tag, and disabled ones show it in
            // the label's own color; e.g. Text "Speed", Value "5", enabled gives "Speed:
            // <color=#ffffff>5</color>".
            menuObjects[i].GetComponent<TextMeshProUGUI>().text = item.Text + (item.Value != null ? ": " + (item.Enabled ? "<color=#ffffff>" : "") + item.Value + (item.Enabled ? "</color>" : "") : "");
        }
    }

    public void Process()
    {
        if (ActiveMenu != null)
        {
            UpdateMenuText();

            for (var i = 0; i < ActiveMenu.Items.Count; i++)
            {
                var item = ActiveMenu.Items[i];
                var mie = menuObjects[i].GetComponent<MenuItemEvent>();

                // A click acts at once and ends this frame's processing, so keyboard input and
                // recoloring wait until the next call.
                if (mie.Clicked)
                {
                    if (item.Enabled)
                    {
                        if (item.Type == MenuGroupItemType.Activated)
                        {
                            Debug.Log($"Menu activate '{item.ID}' with mouse");
                            Common.PlaySound(World.AudioMenuMove);
                            item.Callback(item, MenuGroupItemAction.Activate);
                            UpdateMenu();
                        }
                        else if (item.Type == MenuGroupItemType.Selector)
                        {
                            // On Selector items the clicked side decides the step: a left click
                            // steps left and anything else steps right.
                            if (mie.ClickLeft)
                            {
                                Debug.Log($"Menu select-left '{item.ID}' with mouse");
                                Common.PlaySound(World.AudioMenuDown);
                                item.Callback(item, MenuGroupItemAction.Left);
                                UpdateMenu();
                            }
                            else if (mie.ClickRight)
                            {
                                Debug.Log($"Menu select-right '{item.ID}' with mouse");
                                Common.PlaySound(World.AudioMenuUp);
                                item.Callback(item, MenuGroupItemAction.Right);
                                UpdateMenu();
                            }
                        }

                    }
                    // The click flags are cleared even for disabled items, so an old click cannot
                    // fire later.
                    mie.ClearClick();
                    return;
                }
                else if (mie.Hover)
                {
                    // Hover selects an enabled item once; Hover is then cleared, so the pointer
                    // must leave and re-enter to signal again.
                    if (item.Enabled && i != ActiveMenu.SelectedIndex)
                    {
                        ActiveMenu.SelectedIndex = i;
                        Common.PlaySound(World.AudioMenuMove);
                    }
                    mie.Hover = false;
                }
            }

            World.Cooldown(ref menuSelectionChangeCooldown);
            // With every direction released the cooldown clears, so each separate tap acts at
            // once, while a held direction repeats as the cooldown runs out.
            if (!World.Inputs.NavUp.Pressed && !World.Inputs.NavDown.Pressed && !World.Inputs.NavLeft.Pressed && !World.Inputs.NavRight.Pressed)
            {
                menuSelectionChangeCooldown = 0f;
            }

            // Only the first branch whose condition holds runs, checked in the order up, down,
            // right, left, submit, cancel.
            if (World.IsCool(menuSelectionChangeCooldown) && World.Inputs.NavUp.Pressed)
            {
                // Moves up with wrap-around: from index 0 in a four-item list whose item 3 is
                // disabled, index becomes -1, wraps to 3, skips it and lands on 2.
                ActiveMenu.SelectedIndex = FindNextEnabledMenuItem(ActiveMenu.SelectedIndex, -1);
                menuSelectionChangeCooldown = 0.2f;
                Common.PlaySound(World.AudioMenuUp);
            }
            else if (World.IsCool(menuSelectionChangeCooldown) && World.Inputs.NavDown.Pressed)
            {
                ActiveMenu.SelectedIndex = FindNextEnabledMenuItem(ActiveMenu.SelectedIndex, 1);
                menuSelectionChangeCooldown = 0.2f;
                Common.PlaySound(World.AudioMenuDown);
            }
            else if (World.IsCool(menuSelectionChangeCooldown) && World.Inputs.NavRight.Pressed)
            {
                // On an Activated item, right does nothing and sets no cooldown.
                var item = ActiveMenu.Items[ActiveMenu.SelectedIndex];
                if (item.Type == MenuGroupItemType.Selector)
                {
                    Debug.Log($"Menu select-right '{item.ID}'");
                    menuSelectionChangeCooldown = 0.2f;
                    Common.PlaySound(World.AudioMenuUp);
                    item.Callback(item, MenuGroupItemAction.Right);
                    UpdateMenu();
                }
            }
            else if (World.IsCool(menuSelectionChangeCooldown) && World.Inputs.NavLeft.Pressed)
            {
                var item = ActiveMenu.Items[ActiveMenu.SelectedIndex];
                if (item.Type == MenuGroupItemType.Selector)
                {
                    Debug.Log($"Menu select-left '{item.ID}'");
                    menuSelectionChangeCooldown = 0.2f;
                    Common.PlaySound(World.AudioMenuDown);
                    item.Callback(item, MenuGroupItemAction.Left);
                    UpdateMenu();
                }
            }
            else if (World.Inputs.NavSubmit.PressedThisFrame)
            {
                var item = ActiveMenu.Items[ActiveMenu.SelectedIndex];
                if (item.Enabled && item.Type == MenuGroupItemType.Activated)
                {
                    Debug.Log($"Menu activate '{item.ID}'");
                    Common.PlaySound(World.AudioMenuMove);
                    item.Callback(item, MenuGroupItemAction.Activate);
                    UpdateMenu();
                }
                else if (item.Enabled && item.Type == MenuGroupItemType.Selector)
                {
                    Debug.Log($"Menu activate '{item.ID}'");
                    Common.PlaySound(World.AudioMenuUp);
                    item.Callback(item, MenuGroupItemAction.Right);
                    UpdateMenu();
                }
                // Processing ends here for this frame, so recoloring waits until the next call.
                return;
            }
            else if (World.Inputs.NavCancel.PressedThisFrame)
            {
                if (ActiveMenu.AllowExit)
                {
                    Common.PlaySound(World.AudioMenuMove);
                    ActiveMenu.OnEscape?.Invoke();
                    // Opens the parent page, or, with no parent, clears the menu and leaves
                    // ActiveMenu null.
                    SetActiveMenu(ActiveMenu.ParentMenu);
                }
                return;
            }

            // Checked again because a left or right callback above may have cleared the active
            // page.
            if (ActiveMenu != null)
            {
                for (var i = 0; i < ActiveMenu.Items.Count; ++i)
                {
                    var item = ActiveMenu.Items[i];
                    var tmp = menuObjects[i].GetComponent<TextMeshProUGUI>();
                    if (!item.Enabled)
                    {
                        tmp.color = new Color(0.3f, 0.3f, 0.3f);
                    }
                    else if (i == ActiveMenu.SelectedIndex)
                    {
                        // The selected item blinks between two orange tones through World.IsBlink;
                        // disabled items are dark grey and the rest mid grey.
                        tmp.color = World.IsBlink(4f, 0.5f) ? new Color(1f, 0.5f, 0f) : new Color(1f, 0.75f, 0.25f);
                    }
                    else
                    {
                        tmp.color = new Color(0.5f, 0.5f, 0.5f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Steps with wrap-around and skips disabled items. Returns the current index when no item is
    /// enabled, so the selection stays where it was.
    /// </summary>
    private int FindNextEnabledMenuItem(int currentIndex, int direction)
    {
        var index = currentIndex;

        do
        {
            index += direction;
            if (index < 0)
            {
                index = ActiveMenu.Items.Count - 1;
            }
            if (index >= ActiveMenu.Items.Count)
            {
                index = 0;
            }

            if (ActiveMenu.Items[index].Enabled)
            {
                return index;
            }

        } while (index != currentIndex);

        return currentIndex;
    }
}
