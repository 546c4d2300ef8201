using UniRx;
using UnityEngine;

namespace PublicScripts.Store
{
    /// <summary>
    /// Holds the gaze-marker colour chosen in the colour picker, kept across scene loads. It starts
    /// orange, the colour the gaze markers give a picker left at white.
    /// </summary>
    public class SelectedColorStore : Singleton<SelectedColorStore>
    {
        public ReactiveProperty<Color> selectedColor = new ReactiveProperty<Color>(new Color(1.000f, 0.682f, 0.000f));
    }
}
