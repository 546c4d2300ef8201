/*
 * Defines serializable containers for one experiment result: scenario and participant fields,
 * device name and size as strings, eye settings, and a list of CalibrationResult entries holding
 * accuracy, variance, calibration and mapping coordinates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ExpResultMetadata
{
	public string scenarioId;
	public string customName;
	public string age;
	public string gender;
	public string deviceName;
	public string deviceWidth;
	public string deviceHeight;
	public string eyeType;
	public string eyeSelect;
	public List<CalibrationResult> calibrationResults;
}

[Serializable]
public class CalibrationResult
{
	public float accuracy;
	public float variance;
	public float calibrationX;
	public float calibrationY;
	public float mappingX;
	public float mappingY;
}
