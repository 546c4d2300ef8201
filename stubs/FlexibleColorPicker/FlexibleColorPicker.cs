// Stand-in for the FlexibleColorPicker asset: a MonoBehaviour holding the picked colour.
using UnityEngine;

public class FlexibleColorPicker : MonoBehaviour
{
    public Color color = Color.white;
}
