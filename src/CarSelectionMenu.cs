/*
 * Hides the NGUI win-previous label and the locked stamp whenever the menu is enabled, so both
 * start hidden each time it opens.
 */
using System;
using UnityEngine;

[Serializable]
public class CarSelectionMenu : MonoBehaviour
{
    public UILabel winPreviousLabel;
    public UISlicedSprite lockedStamp;

    public virtual void OnEnable()
    {
        lockedStamp.enabled = winPreviousLabel.enabled = false;
    }

    public virtual void Main() { }
}
