/*
 * Starts an experiment from the keyboard when left Shift is held and S is pressed. It fills the
 * shared send parameters, then asks the entrypoint view model to start, but only while the
 * scenario is ready.
 */
using System;
using ExperimentSceneScripts.ViewModel;
using PublicScripts;
using PublicScripts.Store;
using UnityEngine;

public class HotkeyManager : MonoBehaviourWrapper {

    private EntrypointViewModel entrypointViewModel;
	
    void Awake () {
        entrypointViewModel = findGameObject<EntrypointViewModel>();
    }
	
    void Update () {
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.S)) {
            quickStart();
        } 
    }
    
    private void quickStart() {
        // The test name is month, day, hour and minute plus a suffix, for example
        // 0314_0905_experiment.
        var paramVo = new ScenarioStartData {
            testName = DateTime.Now.ToString("MMdd_HHmm") + "_" + "experiment", 
            age = "25",
            gender = "male"
        };

        if (ViewStatusStore.Instance.isScenarioReady() && paramVo.testName != null) {
            DataSendParamStore.Instance.setTestName(paramVo.testName);
            DataSendParamStore.Instance.setAge(paramVo.age);
            DataSendParamStore.Instance.setGender(paramVo.gender);
            
            entrypointViewModel.startExperiment();
        }
    }
}
