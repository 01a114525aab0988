/*
 * Holds one AI aircraft record as delivered by SimConnect. The SimVar attributes name each
 * simulator variable and its unit, and the sequential, unpadded layout keeps the fields in
 * declaration order. MsfsManager drops records flagged as the user's aircraft or with an empty
 * Title, and stamps LastUpdateTime on the rest.
 */
using System.Runtime.InteropServices;
using CTrue.FsConnect;
using System;

namespace FsConnectService
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AiPlaneInfo
    {
        [SimVar(NameId = FsSimVar.PlaneLatitude, UnitId = FsUnit.Degree)]
        public double Latitude;

        [SimVar(NameId = FsSimVar.PlaneLongitude, UnitId = FsUnit.Degree)]
        public double Longitude;

        [SimVar(NameId = FsSimVar.PlaneAltitudeAboveSeaLevel, UnitId = FsUnit.Meter)]
        public double Altitude;

        [SimVar(NameId = FsSimVar.PlaneHeadingTrue, UnitId = FsUnit.Degree)]
        public double Heading;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] // 最大 256 个字符
        [SimVar(NameId = FsSimVar.AtcModel, UnitId = FsUnit.Int32)]
        public string Title;
        
        [SimVar(NameId = FsSimVar.IsUserSim)]
        public bool IsUserSim;

        // 不参与模拟器数据交换，仅供 C# 端内存管理
        public DateTime LastUpdateTime;
    }
}
