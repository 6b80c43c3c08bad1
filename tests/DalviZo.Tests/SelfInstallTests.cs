/*
 * The self-install rules: when --ugradi asks for a migration, where to, and the cleanup after it.
 */
using System;
using System.IO;
using Xunit;

namespace DalviZo.Tests
{
    public class SelfInstallTests
    {
        [Fact]
        public void ShouldMigrateFollowsTheFlagAndItsFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "dalvizo-cilj");
            string target;
            Assert.False(SelfInstall.ShouldMigrate("/x", new[] { "--druga", dir }, out target));
            Assert.True(SelfInstall.ShouldMigrate("/x", new[] { "--UGRADI", dir }, out target));
            Assert.Equal(dir, target);
            Assert.True(SelfInstall.ShouldMigrate("/x", new[] { "--ugradi", "--druga" }, out target));
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dalvizo"), target);
            Assert.False(SelfInstall.ShouldMigrate(dir.ToUpperInvariant(), new[] { "--ugradi", dir }, out target));
        }

        [Fact]
        public void CleanupAfterUpdateDeletesOnlyOldFiles()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string old = Path.Combine(dir, "proba.exe.old"), kept = Path.Combine(dir, "proba.exe");
            File.WriteAllText(old, "");
            File.WriteAllText(kept, "");
            SelfInstall.CleanupAfterUpdate();
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(kept));
            File.Delete(kept);
        }
    }
}
