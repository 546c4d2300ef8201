// Stand-in for VRUiKits' OptionsManager: steps through its list of options, shows the selected one
// in its content label and raises OnOptionSelected with the new index.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace VRUiKits.Utils
{
    public class OptionsManager : MonoBehaviour
    {
        public List<string> options = new List<string>();
        public Text optionLabel;
        public int selectedIndex;

        public event Action<int> OnOptionSelected;

        private void Start()
        {
            ShowSelected();
        }

        public void NextOption()
        {
            if (options.Count == 0)
            {
                return;
            }
            selectedIndex = (selectedIndex + 1) % options.Count;
            ShowSelected();
            OnOptionSelected?.Invoke(selectedIndex);
        }

        private void ShowSelected()
        {
            if (optionLabel != null && selectedIndex >= 0 && selectedIndex < options.Count)
            {
                optionLabel.text = options[selectedIndex];
            }
        }
    }
}
