/*
 * Tests ConfigureServiceEx, a static settings store that all tests in the process share. The
 * checks cover saving to and reloading from an encrypted file, creating a missing file on load,
 * throwing for an unknown key, raising ConfigureChanged only when a value really changes, and
 * making readers wait while a write is under way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using GoldTrade.Common;
using Kingstar.Core;
using Xunit;

namespace GoldTrade.Common.Tests
{
    public class ConfigureServiceExTests
    {
        public ConfigureServiceExTests()
        {
            // xUnit builds a new instance for every test, but the service is static, so only the
            // first instance picks the file path. The Guid folder keeps separate runs from sharing
            // a file.
            if (!ConfigureServiceEx.Initialized)
            {
                string dir = Path.Combine(Path.GetTempPath(), "GoldTrade-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                ConfigureServiceEx.InitializeService(Path.Combine(dir, "ConfigureEx.xml"));
            }
        }

        [Fact]
        public void SavedValuesComeBackEncryptedFromAFreshLoad()
        {
            ConfigureServiceEx.Set("Account", "1001");
            ConfigureServiceEx.Save();

            // The saved file must contain neither the key nor the value as plain text.
            string onDisk = File.ReadAllText(ConfigureServiceEx.ConfigureFilePath);
            Assert.DoesNotContain("Account", onDisk);
            Assert.DoesNotContain("1001", onDisk);

            // The in-memory change to 2002 is never saved, so Load must discard it and give back
            // the 1001 that was written to disk.
            ConfigureServiceEx.Set("Account", "2002");
            ConfigureServiceEx.Load();
            Assert.Equal("1001", ConfigureServiceEx.Get("Account"));
        }

        [Fact]
        public void LoadOfAMissingFileCreatesIt()
        {
            File.Delete(ConfigureServiceEx.ConfigureFilePath);
            ConfigureServiceEx.Load();
            Assert.True(File.Exists(ConfigureServiceEx.ConfigureFilePath));
        }

        [Fact]
        public void GetOfAnUnknownKeyThrows()
        {
            Assert.Throws<ConfigureArgumentException>(() => ConfigureServiceEx.Get("NoSuchKey"));
        }

        [Fact]
        public void ConfigureChangedFiresOnAChangeOnly()
        {
            List<string> changes = new List<string>();
            // Each entry is recorded as "old>new". A first Set of a new key has a null or empty
            // old value, which gives ">dark", and the repeated "dark" must add nothing.
            ConfigureChangedEventHandler handler = (sender, e) => changes.Add(e.OldValue + ">" + e.NewValue);
            ConfigureServiceEx.ConfigureChanged += handler;
            try
            {
                ConfigureServiceEx.Set("Theme", "dark");
                ConfigureServiceEx.Set("Theme", "dark");
                ConfigureServiceEx.Set("Theme", "light");
            }
            finally
            {
                ConfigureServiceEx.ConfigureChanged -= handler;
            }
            Assert.Equal(new[] { ">dark", "dark>light" }, changes);
        }

        [Fact]
        public void ReadsWaitWhileAnotherThreadWrites()
        {
            ConfigureServiceEx.Set("Lock", "free");
            ManualResetEventSlim writing = new ManualResetEventSlim();
            ManualResetEventSlim release = new ManualResetEventSlim();
            //Set 在写锁内通知 ConfigureChanged
            ConfigureChangedEventHandler handler = (sender, e) =>
            {
                // Only the "held" write blocks here. That keeps the writer inside Set until
                // release is set, so its write lock stays taken while the readers start.
                if (e.NewValue == "held")
                {
                    writing.Set();
                    release.Wait();
                }
            };
            ConfigureServiceEx.ConfigureChanged += handler;
            try
            {
                Task writer = Task.Run(() => ConfigureServiceEx.Set("Lock", "held"));
                Assert.True(writing.Wait(5000));
                // Both the plain Get and the two-argument Get with a default must still be waiting
                // after 200 ms. Once released, the plain Get sees "held", and the missing key
                // gives its default "none".
                Task<string> read = Task.Run(() => ConfigureServiceEx.Get("Lock"));
                Task<string> readOrAdd = Task.Run(() => ConfigureServiceEx.Get("LockDefault", "none"));
                Assert.False(read.Wait(200));
                Assert.False(readOrAdd.IsCompleted);

                release.Set();
                Assert.Equal("held", read.Result);
                Assert.Equal("none", readOrAdd.Result);
                writer.Wait();
            }
            finally
            {
                // The release is set again here so that a failed assertion cannot leave the writer
                // task blocked inside Set.
                release.Set();
                ConfigureServiceEx.ConfigureChanged -= handler;
            }
        }
    }
}
