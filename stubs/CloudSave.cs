// Stands in for the online services the game reaches when signed in: the cloud save of each user
// and the store's minimum version ("min-version.txt"). The cloud is a folder on this machine.
namespace StandIn
{
    public static class Cloud
    {
        public static string Folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "LostFacesCloud");
    }
}
