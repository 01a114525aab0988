/*
 * Carries one nearby aircraft in getData responses; GetInfo copies Alt in meters and Hdg in true
 * degrees straight from AiPlaneInfo.
 */
namespace msfs_map_ng_server.dto
{
    public class AiPlaneDto
    {
        public double Lat { get; set; }

        public double Lon { get; set; }

        public double Alt { get; set; }

        public double Hdg { get; set; }
    }
}
