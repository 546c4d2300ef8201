/*
 * Keeps the gaze point colour in SelectedColorStore in step with a FlexibleColorPicker and tints
 * the researcher settings button to match. Awake registers the picker in ColorPickerStore. Start
 * fills the picker and the button from the stored colour, then polls the picker every frame and
 * writes each new colour back to the store.
 */
using ExperimentSceneScripts;
using ExperimentSceneScripts.ViewModel;
using PublicScripts.Store;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
namespace PublicScripts
{
    public class ColorPickerVM : ViewModel
    {
        public FlexibleColorPicker ColorPicker;
        public Button GazePointColorButtonCircle;

        private void Awake()
        {
            Singleton<ColorPickerStore>.Instance.setColorPicker(ColorPicker);
        }

        void Start()
        {
            initObservableColorPickerOnRx();
            // The button and the picker start with the stored colour, so a reloaded panel keeps it.
            Color target = Singleton<SelectedColorStore>.Instance.selectedColor.Value;
            ColorPicker.color = target;
            mainThreadNotify(NotiString.SET_BUTTON_COLOR_AUTO_ON_RESEARCHER_SETTINGS, GazePointColorButtonCircle, target);
        }

        private void initObservableColorPickerOnRx()
        {
            // The colour is read every frame, and only changes pass. Skip(1) drops the first
            // value, which is the colour Start just set, so seeding does not write the store
            // again. The subscription ends with this game object.
            this.UpdateAsObservable()
                .Select(_ => ColorPicker.color)
                .DistinctUntilChanged()
                .Skip(1)
                .ObserveOnMainThread()
                .Subscribe(color =>
                {
                    //deep copy
                    Singleton<SelectedColorStore>.Instance.selectedColor.Value = color;
                    mainThreadNotify(NotiString.SET_BUTTON_COLOR_AUTO_ON_RESEARCHER_SETTINGS, GazePointColorButtonCircle, color);
                }).AddTo(this.gameObject);
        }
    }
}
