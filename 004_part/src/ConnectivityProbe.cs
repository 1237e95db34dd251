namespace LostFaces.Infrastructure
{
    /// <summary>
    /// The machine's connectivity, read once when the probe is made.
    /// </summary>
    public class ConnectivityProbe
    {
        public bool IsOnline { get; } =
            UnityEngine.Application.internetReachability != UnityEngine.NetworkReachability.NotReachable;
    }
}
