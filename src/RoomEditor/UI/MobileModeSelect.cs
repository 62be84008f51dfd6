/*
 * Slides a list of touch control modes in and out and applies the chosen mode; open tracks the
 * list so each toggle alternates between Open and Close.
 */
using UnityEngine;
using UnityEngine.UI;
using UITransitions;

public class MobileModeSelect : MonoBehaviour
{

    private bool open;

    [SerializeField]
    private UIMovement list;

    [SerializeField]
    private Image modeSelectIcon;

    [SerializeField]
    private Sprite[] icons;

    public void ToggleModeSelectMenu()
    {
        if(open)
        {
            this.list.Close(false, false);
            open = false;
        }
        else
        {
            this.list.Open(false, false);
            open = true;
        }
    }

    public void SetTouchControlMode(int mode)
    {
        PolyMap.PolyHelper.SetTouchControlMode((PolyMap.PolyHelper.TouchControlMode)mode);
        // mode is used both as a TouchControlMode value and as an index into icons, so icons must
        // follow the enum order.
        modeSelectIcon.sprite = icons[mode];
        if(this.open)
        {
            ToggleModeSelectMenu();
        }
    }

}
