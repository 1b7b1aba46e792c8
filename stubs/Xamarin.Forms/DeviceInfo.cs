// Stand-in for Xam.Plugin.DeviceInfo (not served here): the device's id, one per installation run.
namespace Plugin.DeviceInfo
{
    public interface IDeviceInfo
    {
        string Id { get; }
    }

    public static class CrossDeviceInfo
    {
        sealed class Dispositivo : IDeviceInfo
        {
            /// <summary>
            /// A new id on every process start; on Android the plugin returns the device's Android
            /// ID, which stays the same across starts.
            /// </summary>
            public string Id { get; } = Guid.NewGuid().ToString("N");
        }

        public static IDeviceInfo Current { get; } = new Dispositivo();
    }
}
