/*
 * Drives the look of an experiment control panel: public setters take a flag or a text from
 * callers and recolour or relabel UI buttons held in inspector-assigned fields. The play/pause
 * setters change the button's Image and child Text directly. Every other setter wraps its change
 * in a coroutine and hands it to UniRx's main-thread dispatcher, so it can be called without being
 * on Unity's main thread. The status buttons share one colour rule: true or success gives
 * translucent cyan (0,255,255,100), and false gives translucent red (255,0,0,100).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class ExperimentManager : PublicScripts.MonoBehaviourWrapper
{
    /// <summary>
    /// Scene objects assigned in the inspector. Each object a setter recolours must carry an Image
    /// component; otherwise GetComponent returns null and the colour assignment throws.
    /// </summary>
    public GameObject GazeStreaming;
    public GameObject GazeDrawing;
    public GameObject AdminDrawing;
    public GameObject LeftGazeTracking;
    public GameObject RightGazeTracking;
    public GameObject CalibrationEvaluationButton;
    public GameObject CalibrationEvaluationCanvas;
    public GameObject PlayAndPauseButton;
    public GameObject CalibrationButton;

    void Awake()
    {
    }

    /// <summary>
    /// Runs at once without the dispatcher, so it must be called from the main thread. It shows red
    /// with the label "Pause", the opposite colour of the Play state.
    /// </summary>
    public void setPlayAndPauseButtonPause() {
        PlayAndPauseButton
            .GetComponent<Image>()
            .color = new Color32(255, 0, 0, 100);
        PlayAndPauseButton
            .GetComponentInChildren<Text>()
            .text = "Pause";
    }

    public void setPlayAndPauseButtonPlay() {
        PlayAndPauseButton
            .GetComponent<Image>()
            .color = new Color32(0, 255, 255, 100);
        PlayAndPauseButton
            .GetComponentInChildren<Text>()
            .text = "Play";
    }

    /// <summary>
    /// A neutral state, translucent white labelled "N/A", distinct from both the Play and the Pause
    /// colours.
    /// </summary>
    public void setPlayAndPauseButtonDeactivate() {
        PlayAndPauseButton
            .GetComponent<Image>()
            .color = new Color32(255, 255, 255, 100);
        PlayAndPauseButton
            .GetComponentInChildren<Text>()
            .text = "N/A";
    }

    /// <summary>
    /// A UnityException raised while handing off the coroutine is caught and dropped. The button
    /// then keeps its old colour and the caller is not told. The other boolean setters below follow
    /// the same pattern.
    /// </summary>
    public void setCalibrationEvaluation(bool isEvaluation)
    {
        try {
            UniRx.MainThreadDispatcher.SendStartCoroutine(_setEvaluationButton(isEvaluation));
        }
        catch (UnityException){}
    }

    public void setGazeStreamingButton(bool isStreaming)
    {
        try {
            UniRx.MainThreadDispatcher.SendStartCoroutine(_setGazeStreamingButton(isStreaming));
        }
        catch (UnityException){}
    }

    public void setLeftGazeTrackingButton(bool isTracking)
    {
        try {
            UniRx.MainThreadDispatcher.SendStartCoroutine(_setLeftGazeTrackingButton(isTracking));
        }
        catch (UnityException){}
    }
    
    public void setRightGazeTrackingButton(bool isTracking)
    {
        try {
            UniRx.MainThreadDispatcher.SendStartCoroutine(_setRightGazeTrackingButton(isTracking));
        }
        catch (UnityException){}
    }

    public void setGazeDrawingButton(bool isDrawing)
    {
        try {
            UniRx.MainThreadDispatcher.SendStartCoroutine(_setGazeDrawingButton(isDrawing));
        }
        catch (UnityException){}
    }

    /// <summary>
    /// Unlike its sibling setters, this one logs a UnityException and then rethrows it to the
    /// caller.
    /// </summary>
    public void setAdminGazeDrawingButton(bool isDrawing) {
        try { 
            UniRx.MainThreadDispatcher.SendStartCoroutine(_setAdminGazeDrawButton(isDrawing));
        }
        catch (UnityException e){
            Debug.Log(e);
            throw;
        }
    }

    /// <summary>
    /// Changes only the label. The colour stays whatever setGazeDrawingButton last set.
    /// </summary>
    public void setGazeDrawingButtonText(String txt)
    {
        try {
            UniRx.MainThreadDispatcher.SendStartCoroutine(_setGazeDrawingButtonText(txt));
        }
        catch (UnityException){}
    }
    
    public void setCalibrationButton(bool success)
    {
        try {
            UniRx.MainThreadDispatcher.SendStartCoroutine(_setCalibrationButton(success));
        }
        catch (UnityException){}
    }
    
    /// <summary>
    /// The colour changes on the coroutine's first step, before the yield. The yield null only ends
    /// the coroutine after one frame.
    /// </summary>
    IEnumerator _setGazeStreamingButton(bool isStreaming) {
        if (isStreaming)
        {
            GazeStreaming.GetComponent<Image>().color = new Color32(0, 255, 255, 100);
        }
        else
        {
            GazeStreaming.GetComponent<Image>().color = new Color32(255, 0, 0, 100);
        }
        yield return null;
    }

    /// <summary>
    /// The left and right eye buttons are coloured separately, so each call affects only its own
    /// button.
    /// </summary>
    IEnumerator _setLeftGazeTrackingButton(bool isTracking)
    {
        if (isTracking)
        {
            LeftGazeTracking.GetComponent<Image>().color = new Color32(0, 255, 255, 100);
        }
        else
        {
            LeftGazeTracking.GetComponent<Image>().color = new Color32(255, 0, 0, 100);
        }
        yield return null;
    }
    
    IEnumerator _setRightGazeTrackingButton(bool isTracking)
    {
        if (isTracking)
        {
            RightGazeTracking.GetComponent<Image>().color = new Color32(0, 255, 255, 100);
        }
        else
        {
            RightGazeTracking.GetComponent<Image>().color = new Color32(255, 0, 0, 100);
        }
        yield return null;
    }

    IEnumerator _setGazeDrawingButton(bool isDrawing)
    {
        if (isDrawing)
        {
            GazeDrawing.GetComponent<Image>().color = new Color32(0, 255, 255, 100);
        }
        else
        {
            GazeDrawing.GetComponent<Image>().color = new Color32(255, 0, 0, 100);
        }
        yield return null;
    }
    
    IEnumerator _setAdminGazeDrawButton(bool isDrawing)
    {
        if (isDrawing)
        {
            AdminDrawing.GetComponent<Image>().color = new Color32(0, 255, 255, 100);
        }
        else
        {
            AdminDrawing.GetComponent<Image>().color = new Color32(255, 0, 0, 100);
        }
        yield return null;
    }

    IEnumerator _setGazeDrawingButtonText(String txt)
    {
        // Takes the label from the child at index 0 rather than searching all children, so that
        // child must hold the Text component.
        GazeDrawing.transform.GetChild(0).GetComponent<Text>().text = txt;
        yield return null;
    }

    /// <summary>
    /// Shows the calibration outcome: success gives cyan and failure gives red, the same as the
    /// tracking buttons.
    /// </summary>
    IEnumerator _setCalibrationButton(bool success)
    {
        if (success)
        {
            CalibrationButton.GetComponent<Image>().color = new Color32(0, 255, 255, 100);
        }
        else
        {
            CalibrationButton.GetComponent<Image>().color = new Color32(255, 0, 0, 100);
        }
        yield return null;
    }

    IEnumerator _setEvaluationButton(bool isEvaluation)
    {
        if (isEvaluation)
        {
            CalibrationEvaluationButton.GetComponent<Image>().color = new Color32(0, 255, 255, 100);
        }
        else
        {
            CalibrationEvaluationButton.GetComponent<Image>().color = new Color32(255, 0, 0, 100);
        }
        yield return null;
    }
}
