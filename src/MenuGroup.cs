/*
 * Holds one page of a menu: its ordered items, the selected index, an optional parent page and how
 * cancel behaves. The Create methods forward to MenuGroupItem's factories, which append the new
 * item to this group, so items are shown in creation order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MenuGroup
{
    public MenuHandler Handler { get; }
    public List<MenuGroupItem> Items { get; }
    /// <summary>
    /// Index into Items, starting at 0; MenuHandler moves it on navigation and hover.
    /// </summary>
    public int SelectedIndex;
    /// <summary>
    /// Page that MenuHandler opens when cancel is pressed; null clears the menu.
    /// </summary>
    public MenuGroup ParentMenu;
    /// <summary>
    /// When false, cancel does nothing on this page.
    /// </summary>
    public bool AllowExit = true;
    /// <summary>
    /// Runs on cancel before the parent page is opened.
    /// </summary>
    public Action OnEscape;

    public MenuGroup(MenuHandler handler, MenuGroup parentMenu = null)
    {
        Handler = handler;
        Items = new List<MenuGroupItem>();
        SelectedIndex = 0;
        ParentMenu = parentMenu;
    }

    public void Add(MenuGroupItem item)
    {
        Items.Add(item);
    }

    public MenuGroupItem CreateItem(string text, string id, MenuGroupItemActionDelegate callback, MenuGroupItemDelegate updateCallback = null)
    {
        return MenuGroupItem.CreateItem(Handler, this, text, id, callback, updateCallback);
    }

    public MenuGroupItem CreateMenuNavItem(string text, string id, MenuGroup targetMenu, MenuGroupItemDelegate callback = null)
    {
        return MenuGroupItem.CreateMenuNavItem(Handler, this, text, id, targetMenu, callback);
    }

    public MenuGroupItem CreateDisabledItem(string text, string id)
    {
        return MenuGroupItem.CreateDisabledItem(Handler, this, text, id);
    }

    public MenuGroupItem CreateValueItem(string text, string id, MenuGroupItemActionDelegate callback, MenuGroupItemDelegate updateCallback)
    {
        return MenuGroupItem.CreateValueItem(Handler, this, text, id, callback, updateCallback);
    }

    public MenuGroupItem CreateSelectorItem(string text, string id, MenuGroupItemActionDelegate callback, MenuGroupItemDelegate updateCallback)
    {
        return MenuGroupItem.CreateSelectorItem(Handler, this, text, id, callback, updateCallback);
    }
}
