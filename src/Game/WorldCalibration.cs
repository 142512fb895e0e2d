/*
 * Holds one world's predicted next-Fete time, with when and how confidently it was set;
 * SchedulePredictor.BuildCalibration fills every field.
 */
using System;

namespace FeteTimer.Game;

/// <summary>
/// A per-world next-Fete calibration.
/// </summary>
[Serializable]
public struct WorldCalibration
{
    public uint WorldId { get; set; }
    public string WorldName { get; set; }
    public DateTime NextFeteUtc { get; set; }
    public DateTime LastCalibratedUtc { get; set; }
    public CalibrationConfidence Confidence { get; set; }
}
