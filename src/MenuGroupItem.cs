/*
 * Describes one menu entry: its label, optional value text, an ID used in log messages, its type,
 * an enabled flag and the callbacks MenuHandler runs. Items are built only through the static
 * factories, each of which picks the type and callback and appends the item to its group through
 * AttachItemToGroup.
 */
using System;

public class MenuGroupItem
{
    public MenuHandler Handler { get; private set; }
    public MenuGroup MenuGroup { get; private set; }
    public string Text { get; private set; }
    /// <summary>
    /// Null hides the value part; MenuHandler draws a non-null value after the label as "Text:
    /// Value".
    /// </summary>
    public string Value { get; set; }
    public string ID { get; private set; }
    public MenuGroupItemType Type { get; private set; }
    public MenuGroupItemActionDelegate Callback { get; private set; }
    /// <summary>
    /// Run by MenuHandler when the menu is opened and after any item's callback, so the item can
    /// refresh itself.
    /// </summary>
    public MenuGroupItemDelegate UpdateCallback { get; set; }
    public bool Enabled { get; set; } = true;

    private MenuGroupItem(MenuHandler handler, MenuGroup menuGroup, string text, string id, MenuGroupItemType type, MenuGroupItemActionDelegate callback, MenuGroupItemDelegate updateCallback = null)
    {
        Handler = handler;
        MenuGroup = menuGroup;
        Text = text;
        ID = id;
        Type = type;
        Callback = callback;
        UpdateCallback = updateCallback;
        Value = null;
    }

    private static MenuGroupItem AttachItemToGroup(MenuGroup group, MenuGroupItem item)
    {
        item.MenuGroup = group;
        group.Add(item);
        return item;
    }

    public static MenuGroupItem CreateItem(MenuHandler handler, MenuGroup menuGroup, string text, string id, MenuGroupItemActionDelegate callback, MenuGroupItemDelegate updateCallback = null)
        => AttachItemToGroup(menuGroup, new MenuGroupItem(handler, menuGroup, text, id, MenuGroupItemType.Activated, callback, updateCallback));

    public static MenuGroupItem CreateMenuNavItem(MenuHandler handler, MenuGroup menuGroup, string text, string id, MenuGroup targetMenu, MenuGroupItemDelegate callback = null)
        => AttachItemToGroup(menuGroup, new MenuGroupItem(handler, menuGroup, text, id, MenuGroupItemType.Activated, (item, action) => { callback?.Invoke(item); item.Handler.SetActiveMenu(targetMenu); } ));

    public static MenuGroupItem CreateDisabledItem(MenuHandler handler, MenuGroup menuGroup, string text, string id)
        => AttachItemToGroup(menuGroup, new MenuGroupItem(handler, menuGroup, text, id, MenuGroupItemType.Activated, null, null) { Enabled = false });

    public static MenuGroupItem CreateValueItem(MenuHandler handler, MenuGroup menuGroup, string text, string id, MenuGroupItemActionDelegate callback, MenuGroupItemDelegate updateCallback)
        => AttachItemToGroup(menuGroup, new MenuGroupItem(handler, menuGroup, text, id, MenuGroupItemType.Selector, callback, updateCallback));

    public static MenuGroupItem CreateSelectorItem(MenuHandler handler, MenuGroup menuGroup, string text, string id, MenuGroupItemActionDelegate callback, MenuGroupItemDelegate updateCallback)
        => AttachItemToGroup(menuGroup, new MenuGroupItem(handler, menuGroup, text, id, MenuGroupItemType.Selector, callback, updateCallback));
}
