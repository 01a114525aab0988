/*
 * Serves the Web API endpoints. getData returns the user aircraft plus nearby AI positions from
 * MsfsManager, update turns a posted event name into a MyEvents command, and checkUpdate compares
 * a remote version number with the built-in one. The small classes define the JSON shapes that are
 * read and written.
 */
using CTrue.FsConnect;
using CTrue.FsConnect.Managers;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web.Http;

namespace FsConnectService
{
    /// <summary>
    /// Body of POST update: Event is matched against MyEvents names, and Value is passed as the
    /// event's data.
    /// </summary>
    public class EventRequest
    {
        public string Event { get; set; }
        public uint Value { get; set; }
    }
   

    public class FullMapResponse
    {
        public PlaneInfoResponse user { get; set; }
        public List<msfs_map_ng_server.dto.AiPlaneDto> Nearby { get; set; }
    }

    public class VersionInfo
    {
        public int version { get; set; }
    }
    public class PlaneController : ApiController
    {
        private const int CurrentVersionCode = 1;
        private static string VersionUrl => ConfigurationManager.AppSettings["VersionUrl"];
       
        [HttpGet]
        [Route("checkUpdate")]
        public async Task<IHttpActionResult> CheckUpdate()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string json = await client.GetStringAsync(VersionUrl);

                    // 解析 JSON: { "version": XYZ }
                    var info = JsonSerializer.Deserialize<VersionInfo>(json, 
                        new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                    // A remote version of 2 yields Available true, while 1 or less yields false.
                    // Network failures, bad JSON and a JSON null all end in the catch as HTTP 500.
                    bool hasUpdate = info.version > CurrentVersionCode;
                    return Ok(new { Available = hasUpdate});
                }
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }
        [HttpGet]
        [Route("getData")]
        public IHttpActionResult GetInfo()
        {
            // Answers 400 with the localized not-connected text rather than returning old data.
            if (!MsfsManager.Instance.IsConnected)
                return BadRequest(Locale.Get("ErrorConn"));

            // Nearby copies only position, altitude and heading from each pooled AiPlaneInfo,
            // dropping Title and the flags.
            var response = new FullMapResponse
            {
                // 用户数据
                user = MsfsManager.Instance.LatestData,

                // 核心：AI 数据转换
                Nearby = MsfsManager.Instance.AiObjectPool.Values.Select(a => new msfs_map_ng_server.dto.AiPlaneDto
                {
                    Lat = a.Latitude,
                    Lon = a.Longitude,
                    Alt = a.Altitude,
                    Hdg = a.Heading
                }).ToList()
            };

            return Ok(response);
        }

        [HttpPost]
        [Route("update")]
        public IHttpActionResult TriggerEvent([FromBody] EventRequest request)
        {
            // 基础健壮性检查：防止空请求体
            if (request == null)
            {
                return BadRequest("Invalid request body.");
            }

            // 尝试将字符串 "LandingLightsToggle" 等解析为 Enum 类型 MyEvents
            if (Enum.TryParse(request.Event, true, out MyEvents simEvent))
            {
                // Parsing ignores case, so "landinglightstoggle" selects LandingLightsToggle. The
                // 200 reply only confirms the name parsed, because SendEvent sends nothing while
                // disconnected.
                MsfsManager.Instance.SendEvent(simEvent, request.Value);
                return Ok($"{Locale.Get("Success")} {request.Event} (Value: {request.Value})");
            }

            return BadRequest(Locale.Get("Invalid"));
        }
    }
}
