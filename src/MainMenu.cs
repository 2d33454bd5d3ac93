/// <summary>
/// Callback and enum types for menu group items: plain callbacks, action callbacks (activate, left,
/// right) and item kinds.
/// </summary>
public delegate void MenuGroupItemDelegate(MenuGroupItem item);

public enum MenuGroupItemAction
{
    Activate,
    Left,
    Right
}

public enum MenuGroupItemType
{
    Activated,
    Selector,
}

public delegate void MenuGroupItemActionDelegate(MenuGroupItem item, MenuGroupItemAction action);
