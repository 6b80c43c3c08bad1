/*
 * Downloads through a real rsync daemon started on 127.0.0.1 with a free port, a module over a
 * temporary folder and a secrets file; the daemon is stopped when the tests end. The stand-ins
 * stubs/icacls and stubs/taskkill must be on PATH.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace DalviZo.Tests
{
    public sealed class RsyncDaemon : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "dalvizo-rsync-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;
        private readonly Process daemon;

        public RsyncDaemon()
        {
            Directory.CreateDirectory(Path.Combine(Root, "modul", "Erp", "bin"));
            File.WriteAllText(Path.Combine(Root, "modul", "Erp", "bin", "erp.exe"), new string('x', 200000));
            File.WriteAllText(Path.Combine(Root, "modul", "Erp", "erp.ini"), "[erp]");
            Directory.CreateDirectory(Path.Combine(Root, "modul", "Velika"));
            var random = new byte[3000000];
            new Random(1).NextBytes(random);
            File.WriteAllBytes(Path.Combine(Root, "modul", "Velika", "velika.bin"), random);
            File.WriteAllText(Path.Combine(Root, "secrets"), "korisnik:tajna\n");
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            File.WriteAllText(Path.Combine(Root, "rsyncd.conf"),
                "use chroot = no\nstrict modes = no\nlog file = " + Path.Combine(Root, "rsyncd.log") + "\n" +
                "[modul]\npath = " + Path.Combine(Root, "modul") + "\nread only = yes\nauth users = korisnik\n" +
                "secrets file = " + Path.Combine(Root, "secrets") + "\n");
            daemon = Process.Start(new ProcessStartInfo("rsync",
                "--daemon --no-detach --address=127.0.0.1 --port=" + Port + " --config=" + Path.Combine(Root, "rsyncd.conf"))
            { UseShellExecute = false });
            for (int i = 0; i < 50; i++)
            {
                try { new TcpClient("127.0.0.1", Port).Close(); return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new InvalidOperationException("rsync --daemon se nije pokrenuo");
        }

        public RsyncSettings Settings(string password)
        {
            return RsyncSettings.NewDefault("modul", "korisnik", password, "127.0.0.1:" + Port);
        }

        public void Dispose()
        {
            try { daemon.Kill(); daemon.WaitForExit(); } catch { }
            Directory.Delete(Root, true);
        }
    }

    public class RsyncTests : IClassFixture<RsyncDaemon>
    {
        private sealed class Reports : IProgress<RsyncProgress>
        {
            public readonly List<RsyncProgress> All = new List<RsyncProgress>();
            public void Report(RsyncProgress p) { lock (All) All.Add(p); }
        }

        private readonly RsyncDaemon server;
        public RsyncTests(RsyncDaemon server) { this.server = server; }

        private string LocalDir() { return Path.Combine(server.Root, "lokalno-" + Guid.NewGuid().ToString("N"), "Erp"); }

        [Fact]
        public async Task SyncDownloadsTheFolderAndReportsPercent()
        {
            string local = LocalDir();
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            var reports = new Reports();
            SyncResult r = await Rsync.SyncAsync(server.Settings("tajna"), "Erp", local, reports, CancellationToken.None);
            Assert.True(r.Success, r.Message);
            Assert.Equal(200000, new FileInfo(Path.Combine(local, "bin", "erp.exe")).Length);
            Assert.Equal("[erp]", File.ReadAllText(Path.Combine(local, "erp.ini")));
            Assert.Contains(reports.All, p => p.Percent != null && p.Detail.Length > 0);
        }

        [Fact]
        public async Task WrongPasswordFailsWithTheExitCode()
        {
            SyncResult r = await Rsync.SyncAsync(server.Settings("kriva"), "Erp", LocalDir(), null, CancellationToken.None);
            Assert.False(r.Success || r.Cancelled);
            Assert.Contains("izlazni kod 5", r.Message);
        }

        [Fact]
        public async Task CancelStopsTheRunningDownload()
        {
            RsyncSettings s = server.Settings("tajna");
            s.ExtraParams += " --bwlimit=400";
            string local = LocalDir(), file = Path.Combine(local, "velika.bin");
            Directory.CreateDirectory(local);
            var cancel = new CancellationTokenSource();
            Task<SyncResult> sync = Rsync.SyncAsync(s, "Velika", local, null, cancel.Token);
            for (int i = 0; i < 100 && !(File.Exists(file) && new FileInfo(file).Length > 0); i++) await Task.Delay(100);
            cancel.Cancel();
            SyncResult r = await sync;
            Assert.True(r.Cancelled);
            long size = new FileInfo(file).Length;
            await Task.Delay(1500);
            Assert.Equal(size, new FileInfo(file).Length);
            Assert.True(size < 3000000);
        }
    }
}
