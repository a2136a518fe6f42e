/*
 * Holds shared static state for menu fading, plus text formatting helpers. GuiFader, called during
 * OnGUI, moves guiAlpha toward 0 or 1 according to guiFade and writes it into GUI.color, so later
 * drawing in that pass is faded. FadeIn and FadeOut restart a fade from the opposite end.
 * GuiPreFade, run as a coroutine, starts a fade out and keeps guiTransition true for 0.4 seconds;
 * GuiPostFade then fades back in from the current alpha.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityScript.Lang;

public enum GuiFade
{
    OUT,
    IN,
    STAY
}

[Serializable]
public class Globals : MonoBehaviour
{
    [NonSerialized]
    public static float hoverHeight = 4f;
    [NonSerialized]
    public static float hoverSpeed = 7f;
    [NonSerialized]
    public static float guiFadeSpeed = 1.8f;
    [NonSerialized]
    public static float guiAlpha = 1f;
    [NonSerialized]
    public static GuiFade guiFade = GuiFade.STAY;
    [NonSerialized]
    public static bool guiTransition;

    public static void GuiFader()
    {
        // At guiFadeSpeed 1.8, a full fade takes 1/1.8 ≈ 0.56 s. STAY leaves alpha unchanged.
        if (guiFade == GuiFade.OUT)
            guiAlpha -= Time.deltaTime * guiFadeSpeed;
        else if (guiFade == GuiFade.IN)
            guiAlpha += Time.deltaTime * guiFadeSpeed;

        // Clamping keeps alpha within 0..1, so calls made after a fade has finished do not
        // overshoot.
        guiAlpha = Mathf.Clamp(guiAlpha, 0, 1f);
        Color t = GUI.color;
        t.a = guiAlpha;
        GUI.color = t;
    }

    public static void FadeIn()
    {
        guiAlpha = 0;
        guiFade = GuiFade.IN;
    }

    public static void FadeOut()
    {
        guiAlpha = 1f;
        guiFade = GuiFade.OUT;
    }

    public static void SetAlpha(float value)
    {
        guiAlpha = value;
    }

    public static IEnumerator GuiPreFade()
    {
        guiFade = GuiFade.OUT;
        guiTransition = true;

        // If GuiFader runs every frame from alpha 1, alpha is about 1 − 0.4 × 1.8 = 0.28 when
        // guiTransition clears.
        yield return new WaitForSeconds(0.4f);

        guiTransition = false;
    }

    public static void GuiPostFade()
    {
        guiFade = GuiFade.IN;
    }

    public static string FormatSteeringSensitivity(float value)
    {
        // "f2" gives two decimals, so 0.5 becomes "0.50".
        return value.ToString("f2");
    }

    public static string FormatPrice(int price)
    {
        string t = string.Empty + price;

        // Walking from the right end, a comma goes in before every third digit. Trace for 1234567:
        // i=4 gives "1234,567" and i=1 gives "1,234,567". Inserting at index i only shifts the
        // characters after i, so the lower indices still to be visited stay valid. 123 gets no
        // comma.
        int counter = 0;
        for (int i = t.Length; i > 0; i--)
        {
            if (counter == 3)
            {
                t = t.Insert(i, ",");
                counter = 0;
            }
            counter++;
        }

        t = "$" + t;
        return t;
    }

    public virtual void Main() { }
}
