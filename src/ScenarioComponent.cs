/*
 * Serializable scenario item: id, elapsed milliseconds, type fields, layout and a calibration
 * flag.
 */
using System;

[Serializable]
public class ScenarioComponent
{
	public string _id;
	public int elapsedTime_ms;
	public string mimetype;
	public string sceneType;
	public LayoutSetting layoutSetting;
	public bool useCalibration;
}
