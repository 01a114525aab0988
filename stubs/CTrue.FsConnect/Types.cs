// Stand-in: the types of the CTrue.FsConnect library that FsConnectService names, with only the members it uses.
using System;

namespace CTrue.FsConnect
{
    /// <summary>
    /// Names the simulation variable a field is read from: Name where given, else the name of NameId.
    /// Units are held but not converted.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SimVarAttribute : Attribute
    {
        public string Name { get; set; }
        public FsSimVar NameId { get; set; }
        public FsUnit UnitId { get; set; }
    }

    public enum FsSimVar
    {
        PlaneLatitude,
        PlaneLongitude,
        PlaneAltitude,
        PlaneAltitudeAboveSeaLevel,
        PlaneHeadingTrue,
        AtcModel,
        IsUserSim,
        AirspeedIndicated,
        GroundVelocity,
        VerticalSpeed,
        FlapsPosition,
        AutopilotMaster,
        AutopilotNav1Lock,
        AutopilotHeadingLock,
        AutopilotHeadingLockDir,
        AutopilotAltitudeLock,
        AutopilotAltitudeLockValue,
        AutopilotVerticalHold,
        AutopilotVerticalHoldValue,
        AutopilotAirspeedHoldVar,
        AutopilotBackcourseOn,
        AutopilotApproachOn,
        AutopilotFlightDirectorActive,
        GpsFlightPlanFdActive,
        NavSelector
    }

    public enum FsUnit
    {
        Degree,
        Meter,
        Feet,
        Knot,
        KilometersPerHour,
        FeetPerMinute,
        Mhz,
        Bco16,
        Int32
    }

    public enum SimConnectProtocol
    {
        Ipv4
    }

    public enum FsConnectSimobjectType
    {
        User,
        Aircraft
    }

    /// <summary>Simulator event ids; callers cast them from their numbers.</summary>
    public enum FsEventNameId
    {
    }

    public class FsDataReceivedEventArgs : EventArgs
    {
        public int RequestId { get; set; }
        public uint ObjectID { get; set; }
        public System.Collections.Generic.List<object> Data { get; set; }
    }
}
