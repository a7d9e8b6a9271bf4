// Stand-in for the Plugin.DeviceOrientation package: the headless phone has no orientation to lock.
using Plugin.DeviceOrientation.Abstractions;

namespace Plugin.DeviceOrientation.Abstractions
{
    public enum DeviceOrientations
    {
        Portrait
    }

    public interface IDeviceOrientation
    {
        void LockOrientation(DeviceOrientations orientation);
    }
}

namespace Plugin.DeviceOrientation
{
    public static class CrossDeviceOrientation
    {
        public static IDeviceOrientation Current { get; } = new FixedOrientation();
    }

    class FixedOrientation : IDeviceOrientation
    {
        public void LockOrientation(DeviceOrientations orientation) { }
    }
}
