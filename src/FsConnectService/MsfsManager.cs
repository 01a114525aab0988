/*
 * Keeps one process-wide link to the simulator. Init connects, registers the user and AI data
 * definitions, binds the MyEvents commands to simulator events and then starts a one-second timer.
 * Each tick asks for the user aircraft under request 0 and for nearby aircraft under request 101,
 * then evicts AI entries that have not been refreshed for more than 5 seconds. OnFsDataReceived
 * handles those replies by replacing LatestData and upserting AiObjectPool, which the HTTP
 * controller reads. SendEvent forwards commands through the same connection, using the client
 * event ids mapped in Init.
 */
using CTrue.FsConnect;
using CTrue.FsConnect.Managers;
using msfs_map_ng_server.dto;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace FsConnectService
{
    /// <summary>
    /// Used through Instance. Init must run before SendEvent, LatestData or AiObjectPool can do
    /// anything, because until then the connection is null and IsConnected reads false.
    /// </summary>
    public class MsfsManager
    {
        public List<AiPlaneInfo> LatestAiPlanes { get; private set; } = new List<AiPlaneInfo>();
        /// <summary>
        /// Maps an ObjectID string to the latest AI copy stored under it. It is written by
        /// OnFsDataReceived and pruned by the timer handler, which System.Timers runs on
        /// thread-pool threads, so it needs to be a concurrent dictionary.
        /// </summary>
        public ConcurrentDictionary<string, AiPlaneInfo> AiObjectPool { get; } = new ConcurrentDictionary<string, AiPlaneInfo>();
        private static readonly MsfsManager _instance = new MsfsManager();
        public static MsfsManager Instance => _instance;

        /// <summary>
        /// Null until the first request-0 reply arrives, so GetInfo can return a null user before
        /// then.
        /// </summary>
        public PlaneInfoResponse LatestData { get; private set; }
        public bool IsConnected => _fsConnect?.Connected ?? false;

        private FsConnect _fsConnect;
        // 必须使用类变量保存 ID，确保全局唯一且调用方一致
        private int _planeInfoDefId = 0;
        /// <summary>
        /// Definition id returned when AiPlaneInfo is registered; each timer tick sends it with
        /// request 101.
        /// </summary>
        private int _aiInfoDefId = 0;
        /// <summary>
        /// Any exception in connecting, registering or mapping jumps to the catch, which prints it
        /// and returns. The timer is the last step, so polling starts only when every earlier step
        /// has succeeded.
        /// </summary>
        public void Init()
        {
            _fsConnect = new FsConnect();
            _fsConnect.FsDataReceived += OnFsDataReceived;

            try
            {
                // 尝试连接到 SimConnect
                _fsConnect.Connect("FsService", "localhost", 500, SimConnectProtocol.Ipv4);
                // The returned ids are kept in fields because OnTimerElapsed passes them to
                // RequestData. The user definition gets its id from the library, while the AI one
                // is given Definitions.AiPlane.
                _planeInfoDefId = _fsConnect.RegisterDataDefinition<PlaneInfoResponse>();
                _aiInfoDefId = _fsConnect.RegisterDataDefinition<AiPlaneInfo>(Definitions.AiPlane);

                SimObjectManager<AiPlaneInfo> aiManager = new SimObjectManager<AiPlaneInfo>(_fsConnect, Definitions.AiPlane, Requests.Aisearch)
                {
                    Radius = 20000,
                    SimObjectType = FsConnectSimobjectType.Aircraft
                };

                // flaps
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.FlapsDecrease, (FsEventNameId)257);
                // Each mapping binds a MyEvents value, used as a client event id in EventGroup, to
                // a simulator event. The event is given either as a numeric FsEventNameId cast or
                // as its event name text. SendEvent transmits these same ids, so a new command
                // needs both an enum member and a mapping in this block.
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.GearToggle, (FsEventNameId)674);

                // lights 
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.NavLightsSet, (FsEventNameId)659);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.LandingLightsToggle, (FsEventNameId)639);
                
                // autopilot
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ApMaster, (FsEventNameId)277);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ApNav1Hold, (FsEventNameId)364);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ApPanelHeadingHold, (FsEventNameId)281);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.HeadingBugSet, (FsEventNameId)304);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.HeadingBugDec, (FsEventNameId)303);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.HeadingBugInc, (FsEventNameId)302);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ApAltHold, (FsEventNameId)361);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ApAltVarSetEnglish, (FsEventNameId)341);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ApAltVarDec, (FsEventNameId)307);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ApAltVarInc, (FsEventNameId)306);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ApAltHoldOff, (FsEventNameId)295);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ApAltHoldOn, (FsEventNameId)287);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ApPanelVsHold, "AP_PANEL_VS_HOLD");
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ApVsVarSetEnglish, (FsEventNameId)317);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ApVsVarDec, (FsEventNameId)309);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ApVsVarInc, (FsEventNameId)308);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.FlightLevelChange, "FLIGHT_LEVEL_CHANGE");
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ApSpdVarSet, (FsEventNameId)318);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ApSpdVarDec, (FsEventNameId)311);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ApSpdVarInc, (FsEventNameId)310);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.AutoThrottleArm, (FsEventNameId)300);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ApAprHold, (FsEventNameId)359);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ToggleFlightDirector, (FsEventNameId)343);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ToggleGpsDrivesNav1, (FsEventNameId)575);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ApNavSelectSet1, (FsEventNameId)349);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ApNavSelectSet2, (FsEventNameId)349);

                // radios
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ComStbyRadioSwap, "COM_STBY_RADIO_SWAP");
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ComRadioWholeDec, (FsEventNameId)457);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ComRadioFractDec, (FsEventNameId)459);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ComRadioFractInc, (FsEventNameId)460);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.ComRadioWholeInc, (FsEventNameId)458);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.Com2RadioSwap, (FsEventNameId)530);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.Com2RadioWholeDec, (FsEventNameId)522);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.Com2RadioFractDec, (FsEventNameId)524);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.Com2RadioFractInc, (FsEventNameId)526);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.Com2RadioWholeInc, (FsEventNameId)523);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.Com1TransmitSelect, (FsEventNameId)549);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.Com2TransmitSelect, (FsEventNameId)550);

                // transponder
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.Xpndr1000Inc, (FsEventNameId)472);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.Xpndr100Inc, (FsEventNameId)473);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.Xpndr10Inc, (FsEventNameId)474);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.Xpndr10Inc, (FsEventNameId)474);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.Xpndr1Inc, (FsEventNameId)475);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.Xpndr1000Dec, (FsEventNameId)541);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.Xpndr100Dec, (FsEventNameId)542);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.Xpndr10Dec, (FsEventNameId)543);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.Xpndr10Dec, (FsEventNameId)543);
                _fsConnect.MapClientEventToSimEvent(MyEvents.EventGroup, MyEvents.Xpndr1Dec, (FsEventNameId)544);


                // --- 定时轮询 ---
                System.Timers.Timer timer = new System.Timers.Timer(1000);
                // Fires OnTimerElapsed every 1000 ms on a thread-pool thread, driving both the
                // data requests and pool eviction; the replies arrive later through
                // OnFsDataReceived.
                timer.Elapsed += OnTimerElapsed;
                timer.Start();
            }
            catch (Exception ex)
            {
                // Errors are printed and swallowed, and Init returns normally. The service then
                // carries on without the polling timer, because creating the timer is the try
                // block's last step.
                Console.WriteLine("--- Init Error Details ---");
                Console.WriteLine(ex.ToString());
                Console.WriteLine("--------------------------");
            }
        }

        /// <summary>
        /// Transmits the client event id with data as its parameter, for example TriggerEvent's
        /// Value. When not connected it returns without sending anything and without telling the
        /// caller.
        /// </summary>
        public void SendEvent(MyEvents ev, uint data = 0)
        {
            if (IsConnected)
            {
                _fsConnect.TransmitClientEvent(ev, data, MyEvents.EventGroup);
            }
        }

        /// <summary>
        /// Dispatches on the request id that OnTimerElapsed used: 0 carries the user aircraft and
        /// 101 the nearby aircraft. Other ids are ignored, and an empty Data list is skipped for
        /// both.
        /// </summary>
        private void OnFsDataReceived(object sender, FsDataReceivedEventArgs e)
        {
            // 1. 检查是否为飞机基础信息请求 (我们设为 0)
            // 增加 e.Data.Count > 0 检查防止数组越界
            if (e.RequestId == 0 && e.Data.Count > 0)
            {
                // Only the first element is used, and it replaces the previous snapshot wholesale.
                this.LatestData = (PlaneInfoResponse)e.Data[0];

                var options = new JsonSerializerOptions
                {
                    IncludeFields = true,
                    WriteIndented = true
                };
                string jsonData = JsonSerializer.Serialize(this.LatestData, options);
            }

            // 2. 检查是否为 AI 请求 (我们设为 101)
            if (e.RequestId == 101 && e.Data.Count > 0)
            {
                foreach (var item in e.Data)
                {
                    if (item is AiPlaneInfo ai)
                    {
                        // 【过滤无效对象与空机型】
                        // 如果是用户飞机，或者机型为空（通常意味着对象已销毁或是异常数据），则直接跳过
                        if (ai.IsUserSim|| string.IsNullOrEmpty(ai.Title))
                        {
                            continue;
                        }

                        // The pool key comes from e.ObjectID. A later report with the same
                        // ObjectID overwrites the stored entry and refreshes its time, which keeps
                        // it from being evicted.
                        var objectId = e.ObjectID;

                        // 刷新活跃时间
                        ai.LastUpdateTime = DateTime.Now;
                        AiObjectPool[objectId.ToString()] = ai; // 直接覆盖更新既存对象
                    }
                }
            }
        }
        /// <summary>
        /// On each tick, when connected, requests fresh data and then prunes stale AI entries.
        /// Replies arrive asynchronously, so the pruning judges timestamps set by earlier replies.
        /// </summary>
        private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (IsConnected)
            {
                // 每秒主动向模拟器发送一次请求
                // 参数 0: 请求 ID (我代码判断是请求 0 或 101)
                // 参数 1: 试图请求的数据定义结构
                // 参数 simObjectId: 0 代表用户飞机 (User Aircraft)
                _fsConnect.RequestData(0, _planeInfoDefId, 0,FsConnectSimobjectType.User);
                 // Request id 101 must equal the id OnFsDataReceived checks for AI replies, and
                 // _aiInfoDefId ties the reply layout to AiPlaneInfo.
                 _fsConnect.RequestData(101, _aiInfoDefId, 50000, FsConnectSimobjectType.Aircraft);

                // 准备工作：获取当前系统时间用于判定超时
                var now = DateTime.Now;

                // 1. 构建待删除列表
                var keysToRemove = AiObjectPool
                    .Where(kvp => (now - kvp.Value.LastUpdateTime).TotalSeconds > 5)
                    .Select(kvp => kvp.Key)
                    .ToList(); // 锁定快照数组

                // 2. 批量移除
                foreach (var key in keysToRemove)
                {
                    // Entries last refreshed strictly more than 5 s ago are dropped: an aircraft
                    // stamped at t=0 survives the tick at t=5 and is removed at t=6. Keys are
                    // first collected into a list so that removal does not run inside the query's
                    // enumeration, and TryRemove simply returns false for a key that is already
                    // gone.
                    AiObjectPool.TryRemove(key, out _);
                }
            }
        }
    }

    /// <summary>
    /// AiPlane is 1, so MyAircraft and OtherInfo take 2 and 3. Init registers AiPlaneInfo under
    /// AiPlane.
    /// </summary>
    public enum Definitions
    {
        AiPlane = 1,
        MyAircraft ,
        OtherInfo,
    }
    /// <summary>
    /// Holds the client event ids for simulator commands and, as EventGroup = 1, the notification
    /// group id too. Members after FlapsDecrease count up from 1234 (LandingLightsToggle is 1235,
    /// NavLightsSet 1236), so inserting a member shifts every later id. TriggerEvent parses request
    /// text into this enum by name, and Enum.TryParse also accepts numeric text such as "1235".
    /// </summary>
    public enum MyEvents
    {
        FlapsDecrease= 1234,
        LandingLightsToggle,
        NavLightsSet,
        GearToggle,
        //AUTO_PILOT
        ApMaster,
        ApNav1Hold,
        ApPanelHeadingHold,
        HeadingBugSet,
        HeadingBugDec,
        HeadingBugInc,
        ApAltHold,
        ApAltVarSetEnglish,
        ApAltVarDec,
        ApAltVarInc,
        ApAltHoldOff,
        ApAltHoldOn,
        ApPanelVsHold,
        ApVsVarSetEnglish,
        ApVsVarDec,
        ApVsVarInc,
        FlightLevelChange,
        ApSpdVarSet,
        ApSpdVarDec,
        ApSpdVarInc,
        AutoThrottleArm,
        ApAprHold,
        ToggleFlightDirector,
        ToggleGpsDrivesNav1,
        ApNavSelectSet1,
        ApNavSelectSet2,
        //RADIOS
        ComStbyRadioSwap,
        ComRadioWholeDec,
        ComRadioFractDec,
        ComRadioFractInc,
        ComRadioWholeInc,
       
        Com2RadioSwap,
        Com2RadioWholeDec,
        Com2RadioFractDec,
        Com2RadioFractInc,
        Com2RadioWholeInc,

        Com1TransmitSelect,
        Com2TransmitSelect,
        //Transponder
        Xpndr1000Inc,
        Xpndr100Inc,
        Xpndr10Inc,
        Xpndr1Inc,

        Xpndr1000Dec,
        Xpndr100Dec,
        Xpndr10Dec,
        Xpndr1Dec,


        EventGroup = 1
    }
}
