// Stand-in for the Syncfusion.Licensing package: the licence check stays in force and no key is ever valid.
using System;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>Accepts no key: says the build is unlicensed and does nothing else.</summary>
        public static void RegisterLicense(string key)
        {
            Console.Out.WriteLine("[licence] Syncfusion licence key not valid: unlicensed build");
        }
    }
}
