/*
 * Toggles the settings panel. Opening shows the panel and close button and hides the open button,
 * and closing reverses all three, so after either call only one of the two buttons is active.
 */
using UnityEngine;

namespace PublicScripts
{
    public class SettingsBtnVM : ViewModel
    {
        public GameObject SettingPanel;
        public GameObject SettingOpenBtn;
        public GameObject SettingCloseBtn;
        public void onSettingOpenBtnClick()
        {
            SettingPanel.SetActive(true);
            SettingCloseBtn.SetActive(true);
            SettingOpenBtn.SetActive(false);
        }

        public void onSettingCloseBtnClick()
        {
            SettingPanel.SetActive(false);
            SettingCloseBtn.SetActive(false);
            SettingOpenBtn.SetActive(true);
        }
    }
}
