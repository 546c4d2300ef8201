/*
 * Keeps a gaze-point image tinted with the shared colour picker's colour, and lets the
 * inspector-exposed externalColor push a new colour into the picker. Start swaps a pure white
 * picker colour for an orange default.
 */
using PublicScripts.Utils;
using PublicScripts;
using UnityEngine;

namespace ExperimentSceneScripts.ViewModel
{
    public class GazePointScript : MonoBehaviourWrapper
    {
        public UnityEngine.UI.Image image;

        FlexibleColorPicker fcp;
        public Color externalColor;
        private Color internalColor;

        private void Start()
        {
            fcp = Singleton<PublicScripts.Store.ColorPickerStore>.Instance.getColorPicker();
            internalColor = externalColor;

            var currentColor = fcp.color;
            // Exact float comparisons on each channel: only an exact (1,1,1) is replaced, whatever
            // its alpha.
            if (currentColor.r.Equals(1f))
            {
                if (currentColor.g.Equals(1f))
                {
                    if (currentColor.b.Equals(1f))
                    {
                        fcp.color = new Color(1.000f, 0.682f, 0.000f);
                    }
                }
            }
        }

        private void Update()
        {
            // internalColor remembers the last value pushed, so the picker is overwritten only
            // when externalColor changes, and edits made in the picker otherwise stay.
            if (internalColor != externalColor)
            {
                fcp.color = externalColor;
                internalColor = externalColor;
            }

            // Copied every frame, so picker changes show on the image at once.
            image.color = fcp.color;
        }
    }
}
