// Stand-in: FsConnectService creates this manager and calls nothing more on it, so it only holds its values.
namespace CTrue.FsConnect.Managers
{
    public class SimObjectManager<T> where T : struct
    {
        public SimObjectManager(FsConnect fsConnect, System.Enum definitionId, System.Enum requestId)
        {
        }

        public int Radius { get; set; }
        public FsConnectSimobjectType SimObjectType { get; set; }
    }
}
