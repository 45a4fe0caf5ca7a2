using System;
using System.IO;
using Ethics.HelperModules.Logging;

namespace Ethics.HelperModules.Tests
{
    /// <summary>
    /// A test class with a temporary folder of its own, whose "Logs" is Logger.baseDir.
    /// </summary>
    public abstract class TempDirTests : IDisposable
    {
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "ehm-" + Guid.NewGuid().ToString("N"));

        protected TempDirTests()
        {
            Directory.CreateDirectory(dir);
            Logger.baseDir = Path.Combine(dir, "Logs");
        }

        public virtual void Dispose()
        {
            Directory.Delete(dir, true);
        }
    }
}
