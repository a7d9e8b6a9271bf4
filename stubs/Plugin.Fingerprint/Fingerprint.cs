// Stand-in for the Plugin.Fingerprint package: the headless phone has no fingerprint reader.
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; } = new NoFingerprint();
    }

    class NoFingerprint : IFingerprint
    {
        /// <summary>
        /// This is always false here, whatever the argument, unlike the real plugin, which reports
        /// what the device can do.
        /// </summary>
        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(false);
    }
}
