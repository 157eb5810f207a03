/*
 * Tests two UI pieces: SettingsHolder, which exposes a dictionary of SettingsItem values as
 * properties a property grid can show and edit, and EntitiesCacheCleaner, which deletes the
 * entities cache after a warning. The cache test runs the example program under mono in another
 * process and answers its warning box by sending a key through xdotool. That test therefore needs
 * mono, xdotool and an X display. EntityManager.INSTANCE is shared static state that the first
 * cache test replaces.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Brarovo.Data;
using Brarovo.Framework.Common;
using Brarovo.Framework.Data;
using Brarovo.UI;
using Xunit;

namespace Brarovo.Tests
{
    public class UITests
    {
        [Fact]
        public void SettingsHolderShowsEachItemAsAGridProperty()
        {
            // Three items cover an int, a plain string and a password, the last two sharing one
            // category.
            var port = new SettingsItem { Name = "port", FriendlyName = "Port", Description = "Server port", CategoryName = "Server", Type = SettingsItemType.Int };
            var user = new SettingsItem { Name = "user", FriendlyName = "User", CategoryName = "Login", Type = SettingsItemType.String };
            var password = new SettingsItem { Name = "password", FriendlyName = "Password", CategoryName = "Login", Type = SettingsItemType.Password };
            var settings = new Dictionary<SettingsItem, object> { { port, 8080 }, { user, "admin" }, { password, "secret" } };
            // The holder writes edits straight into this dictionary, as the later check on
            // settings[port] shows.
            var holder = new SettingsHolder(settings);
            var dirtyChanges = 0;
            holder.DirtyChanged += (s, e) => dirtyChanges++;

            // The holder supplies its own properties, one per item in the order added, each named
            // by SettingsItem.Name.
            var properties = TypeDescriptor.GetProperties(holder).Cast<PropertyDescriptor>().ToList();
            Assert.Equal(new[] { "port", "user", "password" }, properties.Select(p => p.Name));
            var portProperty = properties[0];
            Assert.Equal("Port", portProperty.DisplayName);
            Assert.Equal("Server", portProperty.Category);
            Assert.Equal("Server port", portProperty.Description);
            Assert.Equal(typeof(int), portProperty.PropertyType);
            Assert.Equal(typeof(string), properties[1].PropertyType);
            // Password items are typed as string but marked with
            // PasswordPropertyTextAttribute.Yes, so a property grid masks their text.
            Assert.Equal(typeof(string), properties[2].PropertyType);
            Assert.False(properties[1].Attributes.Contains(PasswordPropertyTextAttribute.Yes));
            Assert.True(properties[2].Attributes.Contains(PasswordPropertyTextAttribute.Yes));
            Assert.Equal(8080, portProperty.GetValue(holder));

            Assert.False(holder.IsDirty);
            // A single edit sets IsDirty and raises DirtyChanged exactly once.
            portProperty.SetValue(holder, 9090);
            Assert.Equal(9090, settings[port]);
            Assert.True(holder.IsDirty);
            Assert.Equal(1, dirtyChanges);
        }

        [Fact]
        public void CacheCleanerRefusesAnEntityManagerWithoutACacheFile()
        {
            // Replaces the shared instance with one that has no cache file set, so Clear throws
            // BrarovoException.
            EntityManager.INSTANCE = new EntityManager();
            Assert.Throws<BrarovoException>(() => new EntitiesCacheCleaner().Clear());
        }

        [Fact]
        public void CacheCleanerDeletesTheCacheAndRestartsOnlyAfterTheWarningIsAccepted()
        {
            // Fails early with a hint when no X display is set, since the warning box could not
            // open.
            Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")), "The warning needs a display: run the tests under xvfb-run.");
            // GetTempFileName creates an empty file, which the example is given as the cache to
            // clear.
            var cache = Path.GetTempFileName();
            try
            {
                // Escape dismisses the warning: the file stays and the example reports that it
                // kept the cache.
                var output = ClearCacheInExample(cache, "Escape");
                Assert.True(File.Exists(cache));
                Assert.Equal("Entities cache kept.", output.Trim());

                // Return accepts the warning: the file is deleted, the example restarts, and both
                // runs print into the same redirected output.
                output = ClearCacheInExample(cache, "Return");
                Assert.False(File.Exists(cache));
                // The restarted example finds nothing left to clear.
                Assert.Equal(new[] { "Entities cache deleted; restarting.", "No entities cache at " + cache + ": nothing to clear." },
                    output.Trim().Split('\n'));
            }
            finally
            {
                // Removes the file if a run kept it; File.Delete does nothing when the file is
                // already gone.
                File.Delete(cache);
            }
        }

        /// <summary>
        /// Runs the example's cache clearing, answers its warning box with the key and returns what
        /// the example and its restarted copy print.
        /// </summary>
        private static string ClearCacheInExample(string cache, string key)
        {
            // The example executable must sit beside the test assembly.
            var example = Path.Combine(Path.GetDirectoryName(typeof(UITests).Assembly.Location), "Brarovo.Example.exe");
            using (var process = Process.Start(new ProcessStartInfo("mono", "\"" + example + "\" --clear-cache \"" + cache + "\"")
                   { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Reading starts at once, so a full output pipe cannot block the example while the
                // loop waits for it to exit.
                var output = process.StandardOutput.ReadToEndAsync();
                // Keys are sent for about 60 seconds at most, each round waiting up to one second
                // for exit and up to ten for xdotool.
                var deadline = DateTime.Now.AddSeconds(60);
                // The box can be found before it takes keys, so the key is pressed until the example exits.
                while (!process.WaitForExit(1000) && DateTime.Now < deadline)
                {
                    // xdotool finds the window by its title, focuses it and sends the key.
                    using (var answer = Process.Start(new ProcessStartInfo("xdotool", "search --name Brarovo.Example windowfocus key " + key) { UseShellExecute = false }))
                        answer.WaitForExit(10000);
                }
                // Fails if the example is still running after the deadline, or if its output has
                // not ended within another minute.
                Assert.True(process.HasExited && output.Wait(60000));
                return output.Result;
            }
        }
    }
}
