// Stand-in for NGUI, the menu library: the widgets' state that the scripts read and write. Colours
// start white; nothing is drawn.
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text = string.Empty;
    public Color color = Color.white;
}

public class UISlicedSprite : MonoBehaviour
{
    public Color color = Color.white;
}

public class UISlider : MonoBehaviour
{
    public float sliderValue;
}

public class UICheckbox : MonoBehaviour
{
    public bool isChecked;
}

public class UIPopupList : MonoBehaviour
{
    public string selection = string.Empty;
}
