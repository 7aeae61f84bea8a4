/*
 * Window event types shared with the Lua UI scripts: Lua registers a child for a type with
 * WndCom.RegisterEvent(type, name), and WndCom reports each event to "Ui:OnWndEvent" with the type
 * as its first argument. PANELMOVEEND reports the end of a position tween (WndCom.Tween_RunFromTo).
 */
public enum UI_EVENT
{
    emON_CLICK = 0,
    emON_SUBMIT = 1,
    emON_DRAG = 2,
    emON_DRAGEND = 3,
    emON_DROP = 4,
    emON_HOVER = 5,
    emON_PRESS = 6,
    emON_DOUBLECLICK = 7,
    emON_SELECT = 8,
    emON_LONGPRESS = 9,
    emON_UIINPUT_ONCHANGE = 10,
    emON_POPUP_ONCHANGE = 11,
    emON_PANELMOVEEND = 12,
}
