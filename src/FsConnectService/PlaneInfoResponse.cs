/*
 * Describes one block of aircraft state that the simulator returns for a data request: position,
 * speeds, autopilot modes and targets, radio frequencies and the transponder code. Each field's
 * attribute names the simulator variable, and usually the unit, that fills it. The sequential,
 * one-byte-packed layout fixes the field order and sizes so the reply can be mapped onto the
 * struct field by field. The Requests enum supplies numeric request identifiers.
 */
using System.Runtime.InteropServices;
using CTrue.FsConnect;

namespace FsConnectService {
  /// <summary>
  /// Pack = 1 leaves no padding between fields, so reordering, inserting or retyping a field shifts
  /// the offsets every later field is read from.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct PlaneInfoResponse {
    /// <summary>
    /// Title is a fixed 256-character buffer stored inline, which keeps the struct a constant size.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string Title;
    [SimVar(NameId = FsSimVar.PlaneLatitude, UnitId = FsUnit.Degree)]
    public double Latitude;
    [SimVar(NameId = FsSimVar.PlaneLongitude, UnitId = FsUnit.Degree)]
    public double Longitude;
    [SimVar(NameId = FsSimVar.PlaneAltitude, UnitId = FsUnit.Feet)]
    public double Altitude;
    [SimVar(NameId = FsSimVar.PlaneHeadingTrue, UnitId = FsUnit.Degree)]
    public double Heading;
    [SimVar(NameId = FsSimVar.AirspeedIndicated, UnitId = FsUnit.Knot)]
    public double Airspeed;
    [SimVar(NameId = FsSimVar.GroundVelocity, UnitId = FsUnit.KilometersPerHour)]
    public double GroundVelocity;
    [SimVar(NameId = FsSimVar.VerticalSpeed, UnitId = FsUnit.FeetPerMinute)]
    public double VerticalSpeed;
    [SimVar(NameId = FsSimVar.FlapsPosition)]
    public int Flaps;
    [SimVar(NameId = FsSimVar.AutopilotMaster)]
    public bool apMasterOn;
    [SimVar(NameId = FsSimVar.AutopilotNav1Lock)]
    public bool navOn;
    [SimVar(NameId = FsSimVar.AutopilotHeadingLock)]
    public bool headingLock;
    [SimVar(NameId = FsSimVar.AutopilotHeadingLockDir, UnitId = FsUnit.Degree)]
    public int headingBug;
    [SimVar(NameId = FsSimVar.AutopilotAltitudeLock)]
    public bool altOn;
    [SimVar(NameId = FsSimVar.AutopilotAltitudeLock)]
    public bool altHoldActive;
    [SimVar(NameId = FsSimVar.AutopilotAltitudeLockValue, UnitId = FsUnit.Feet)]
    public int altBug;
    [SimVar(NameId = FsSimVar.AutopilotVerticalHold)]
    public bool vsOn;
    [SimVar(NameId = FsSimVar.AutopilotVerticalHoldValue, UnitId = FsUnit.FeetPerMinute)]
    public double verticalSpeedBug;
    /// <summary>
    /// This variable is named by string rather than by an FsSimVar identifier, so the text must
    /// match the simulator's variable name exactly.
    /// </summary>
    [SimVar(Name = "AUTOPILOT FLIGHT LEVEL CHANGE")]
    public bool flcOn;
    [SimVar(NameId = FsSimVar.AutopilotAirspeedHoldVar, UnitId = FsUnit.Knot)]
    public double airSpeed;
    [SimVar(NameId = FsSimVar.AutopilotBackcourseOn)]
    public bool backCourseOn;
    [SimVar(NameId = FsSimVar.AutopilotApproachOn)]
    public bool approachOn;
    [SimVar(NameId = FsSimVar.AutopilotFlightDirectorActive)]
    public bool flightDirectOn;
    [SimVar(NameId = FsSimVar.GpsFlightPlanFdActive)]
    public bool toggleGPS;
    [SimVar(NameId = FsSimVar.NavSelector)]
    public double navSelect;
    /// <summary>
    /// The :1 and :2 suffixes select the radio index, so one variable name is read once for each
    /// COM radio.
    /// </summary>
    [SimVar(Name = "COM ACTIVE FREQUENCY:1", UnitId = FsUnit.Mhz)]
    public double com1Active;
    [SimVar(Name = "COM STANDBY FREQUENCY:1", UnitId = FsUnit.Mhz)]
    public double com1Standby;
    [SimVar(Name = "COM ACTIVE FREQUENCY:2", UnitId = FsUnit.Mhz)]
    public double com2Active;
    [SimVar(Name = "COM STANDBY FREQUENCY:2", UnitId = FsUnit.Mhz)]
    public double com2Standby;
    [SimVar(Name = "COM TRANSMIT:1")]
    public bool com1Transmit;
    [SimVar(Name = "COM TRANSMIT:2")]
    public bool com2Transmit;
    [SimVar(Name = "TRANSPONDER CODE", UnitId = FsUnit.Bco16)]
    public double transponderCode;
  }

  /// <summary>
  /// Explicit values keep each identifier's number fixed even if members are reordered.
  /// </summary>
  public enum Requests {
    Aisearch = 1,
    AircraftManager = 2
  }
}
