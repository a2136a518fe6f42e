/*
 * Resets counter to zero and deactivates the button object and all its children each time this
 * component is enabled.
 */
using System;
using UnityEngine;

[Serializable]
public class GameCenterHelper : MonoBehaviour
{
    public int counter;
    public GameObject button;

    public virtual void OnEnable()
    {
        counter = 0;
        button.SetActiveRecursively(false);
    }

    public virtual void Main() { }
}
