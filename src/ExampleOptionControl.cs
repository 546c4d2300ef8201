/*
 * Listens for selections on the sibling OptionsManager and switches the laser pointer source:
 * index 0 picks the left hand, 1 the eye, and other indices only log.
 */
using UnityEngine;
using VRUiKits.Utils;

public class ExampleOptionControl : MonoBehaviour
{
    OptionsManager optionsManager;

    void Start()
    {
        optionsManager = this.GetComponent<OptionsManager>();  
        optionsManager.OnOptionSelected += SwitchInteractionMode;
    }

    void SwitchInteractionMode(int i)
    {
        Debug.Log("Current selected index: "+i);
        if(null==LaserInputModule.instance)
            return;

        if (0 == i)
            LaserInputModule.instance.pointer = Pointer.LeftHand;
        else if (1 == i)
            LaserInputModule.instance.pointer = Pointer.Eye;
    }
}
