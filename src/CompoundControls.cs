/*
 * Immediate-mode GUI buttons that behave like GUI.Button and return whether they were clicked, but
 * also play sound 8 through SoundManager on the click frame. Like GUI.Button, they only work when
 * called during OnGUI. The overloads differ in style and tooltip: none, the label itself, or the
 * label followed by a second string.
 */
using System;
using UnityEngine;

[Serializable]
public class CompoundControls : MonoBehaviour
{
    /// <summary>
    /// This is the only overload with no tooltip; it draws with the given style.
    /// </summary>
    public static bool SoundButton (Rect screenRect, string labelText, GUIStyle style) 
    {
        if (GUI.Button(screenRect, labelText, style)) {
            SoundManager.GetInstance().PlaySound(8);
            return true;
        }
        return false;
    }
    
    public static bool SoundButton (Rect screenRect, string labelText, string labelText2, GUIStyle style) 
    {
        // The tooltip is labelText joined with labelText2, so "Buy" and " now" give "Buy now".
        if (GUI.Button(screenRect, new GUIContent(labelText, labelText + labelText2), style)) {
            SoundManager.GetInstance().PlaySound(8);
            return true;
        }
        return false;
    }
    
    public static bool SoundButton (Rect screenRect, string labelText, string labelText2) 
    {
        // With no style given, the current GUI skin's button style is used.
        if (GUI.Button(screenRect, new GUIContent(labelText, labelText + labelText2))) {
            SoundManager.GetInstance().PlaySound(8);
            return true;
        }
        return false;
    }
    
    public static bool SoundButton (Rect screenRect, string labelText) 
    {
        // The tooltip repeats the label text.
        if (GUI.Button(screenRect, new GUIContent(labelText, labelText))) {
            SoundManager.GetInstance().PlaySound(8);
            return true;
        }
        return false;
    }

    public virtual void Main() { }
}
