/*
 * Holds one shared FlexibleColorPicker reference, set through setColorPicker and read back by
 * other components.
 */
using UnityEngine;

namespace PublicScripts.Store
{
    public class ColorPickerStore : Singleton<ColorPickerStore>
    {
        public FlexibleColorPicker fcp;

        public void setColorPicker(FlexibleColorPicker f)
        {
            fcp = f;
        }

        public FlexibleColorPicker getColorPicker()
        {
            return fcp;
        }
    }
}
