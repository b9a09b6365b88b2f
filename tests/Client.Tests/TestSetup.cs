using System;
using System.IO;
using I4Framework;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Client.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// Settings, logs and data files go to a fresh folder, not the user's; the quote stand-in is
        /// handed in before any test reaches the program's quote API.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ClientTests-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            Prop.AppGlobalRootPath = Prop.AppUsersRootPath = folder;
            QuoteStandIn.Api.ToString();
        }
    }
}
