/*
 * Exercises the XYZ gantry with commutation, homing, and a motion check against tolerances derived
 * from tuning data. Commutate and Homing issue the axis calls Z, X, Y and return true. Motion
 * reads per-axis tolerances and axis limits, then moves Y and checks it. X is moved and checked
 * only if Y passed, and Z is moved only if X passed. The gantry is then sent back to zero on all
 * axes, and a background thread updates the gantry's min and max.
 */
using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.DataDefinition;
using Attribute = Agilent.Instrumentation.Framework.Bluejay.DataDefinition.Attribute;
using System;
using System.Threading;

namespace Agilent.Instrumentation.Framework.Bluejay.SelfTests
{
  public class GantrySelfTest : SelfTestModuleBase
  {
    /// <summary>
    /// Only starting values; Motion overwrites all three from the controller and tuning before any
    /// move.
    /// </summary>
    private int X_RANGE = 220000;
    private int Y_RANGE = 220000;
    private int Z_RANGE = 50000;

    private bool m_isSelfTestPass = false;
    
    /// <summary>
    /// The spec arguments are ignored; the axes are commutated in the same Z, X, Y order as homing.
    /// </summary>
    public bool Commutate(int lowSpec, int highSpec)
    {
      CoreIntergration.Instance.ModuleController.GantryXYZ.Commutation(Dimension.Z);
      CoreIntergration.Instance.ModuleController.GantryXYZ.Commutation(Dimension.X);
      CoreIntergration.Instance.ModuleController.GantryXYZ.Commutation(Dimension.Y);
      return true;
    }

    public bool Homing(int lowSpec, int highSpec)
    {
      // THE FOLLOWING MUST FOLLOW THIS ORDER: Z THEN X THEN Y
      CoreIntergration.Instance.ModuleController.GantryXYZ.Homing(Dimension.Z);
      CoreIntergration.Instance.ModuleController.GantryXYZ.Homing(Dimension.X);
      CoreIntergration.Instance.ModuleController.GantryXYZ.Homing(Dimension.Y);
      return true;
    }

    public bool Motion(int lowSpec, int highSpec)
    {
      int currentDeviceLocation = 0;
      int deviceError = 0;

      int rawArcDetectionThreshold = 0;
      float arcDetectionSIValue = 0.0f;

      // X
      rawArcDetectionThreshold = BitConverter.ToInt32(CoreIntergration.Instance.ModuleController.GantryXYZ.ReadTuning(BlueJayModuleID.GANTRY_X, SquashKillDataMap.GANTRY_X_MOTION_EXECUTION_THRESHOLD.Code), 0);
      arcDetectionSIValue = BitConverter.ToSingle(CoreIntergration.Instance.ModuleController.GantryXYZ.ReadTuning(BlueJayModuleID.GANTRY_X, RFIDataMap.GANTRY_X_ARC_DETACTION_THRESHOLD_SI.Code), 0);
      // Tolerance is the threshold divided by the SI value, times 0.2, truncated to int. Example:
      // 1000 / 10 = 100, and 100 * 0.2 = 20, giving a window of ±20.
      int xResolution = (int)((rawArcDetectionThreshold/arcDetectionSIValue) * 0.2);

      // Y
      rawArcDetectionThreshold = BitConverter.ToInt32(CoreIntergration.Instance.ModuleController.GantryXYZ.ReadTuning(BlueJayModuleID.GANTRY_Y, SquashKillDataMap.GANTRY_Y_MOTION_EXECUTION_THRESHOLD.Code), 0);
      arcDetectionSIValue = BitConverter.ToSingle(CoreIntergration.Instance.ModuleController.GantryXYZ.ReadTuning(BlueJayModuleID.GANTRY_Y, RFIDataMap.GANTRY_Y_ARC_DETACTION_THRESHOLD_SI.Code), 0);
      // Y uses 0.1 instead of 0.2. With the same example inputs, the window is ±10.
      int yResolution = (int)((rawArcDetectionThreshold/arcDetectionSIValue) * 0.1);

      Y_RANGE = CoreIntergration.Instance.ModuleController.GantryXYZ.GetGantryMaxY();
      X_RANGE = CoreIntergration.Instance.ModuleController.GantryXYZ.GetGantryMaxX();
      // The Z target is the maximum carrier plate location read from the Z module's tuning, not a
      // controller limit call.
      Z_RANGE = BitConverter.ToInt32(CoreIntergration.Instance.ModuleController.GantryXYZ.ReadTuning(BlueJayModuleID.GANTRY_Z, Attribute.MAXIMUM_CARRIER_PLATE_LOCATION.Code), 0);

      // Y
      CoreIntergration.Instance.ModuleController.GantryXYZ.Goto(Dimension.Y, Y_RANGE);
      currentDeviceLocation = CoreIntergration.Instance.ModuleController.GantryXYZ.GetCurrentAxisLocation(Dimension.Y);
      // Error is reached minus commanded position. Example: target 220000, reached 219995 gives
      // -5, which passes with a ±10 window.
      deviceError = currentDeviceLocation - Y_RANGE;
      m_isSelfTestPass = IsWithinRange(deviceError, (-1) * yResolution, yResolution);
      string status = string.Format("result = {0}, -yResolution = {1}, yResolution = {2}, Y_RANGE = {3}",deviceError, (-1) * yResolution, yResolution, Y_RANGE);
      LoggerManager.Instance.AddDebugLog("GantrySelfTest", "Motion", status);
      
      // X
      if (m_isSelfTestPass == true)
      {
        CoreIntergration.Instance.ModuleController.GantryXYZ.Goto(Dimension.X, X_RANGE);
        currentDeviceLocation = CoreIntergration.Instance.ModuleController.GantryXYZ.GetCurrentAxisLocation(Dimension.X);
        deviceError = currentDeviceLocation - X_RANGE;
        m_isSelfTestPass = IsWithinRange(deviceError, (-1) * xResolution, xResolution);
        string status2 = string.Format("result = {0}, -xResolution = {1}, xResolution = {2}, X_RANGE = {3}", deviceError, (-1) * xResolution, xResolution, X_RANGE);
        LoggerManager.Instance.AddDebugLog("GantrySelfTest", "Motion", status2);
      }

      // Z
      if (m_isSelfTestPass == true)
      {
        // Z is moved and logged but never compared, so the pass result depends only on Y and X.
        CoreIntergration.Instance.ModuleController.GantryXYZ.Goto(Dimension.Z, Z_RANGE);
        string status3 = string.Format("Z_RANGE = {0}", Z_RANGE);
        LoggerManager.Instance.AddDebugLog("GantrySelfTest", "Motion", status3);
      }

      // return gantry to home
      CoreIntergration.Instance.ModuleController.GantryXYZ.Goto(Dimension.Z, 0);
      CoreIntergration.Instance.ModuleController.GantryXYZ.Goto(Dimension.X, 0);
      CoreIntergration.Instance.ModuleController.GantryXYZ.Goto(Dimension.Y, 0);

      // update new min and max for gantry
      var thread = new Thread(CoreIntergration.Instance.CheckAndUpdateGantryMinMax);
      thread.Start();

      return m_isSelfTestPass;

    }
  }
}
