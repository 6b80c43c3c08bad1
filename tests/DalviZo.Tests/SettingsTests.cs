/*
 * Settings file, tolerant XML loading and text folding: what the menu and the downloads read.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace DalviZo.Tests
{
    public class SettingsTests
    {
        private static string TempFile(string text)
        {
            string f = Path.GetTempFileName();
            if (text != null) File.WriteAllText(f, text);
            return f;
        }

        [Fact]
        public void SaveThenLoadKeepsEveryFieldAndEncryptsThePassword()
        {
            string f = TempFile(null);
            var s = RsyncSettings.NewDefault("modul", "korisnik", "tajna š");
            s.Icacls = false;
            s.Save(f);
            Assert.DoesNotContain("tajna", File.ReadAllText(f));
            RsyncSettings r = RsyncSettings.Load(f);
            Assert.Equal(new object[] { s.Server, "modul", "korisnik", "tajna š", s.BaseParams, s.AppParams, s.ExtraParams, false },
                new object[] { r.Server, r.Module, r.User, r.Password, r.BaseParams, r.AppParams, r.ExtraParams, r.Icacls });
        }

        [Fact]
        public void LoadFallsBackToPlainPasswordAndSurvivesBadInput()
        {
            RsyncSettings plain = RsyncSettings.Load(TempFile(
                "<Configuration><rsync><Password> otvoreno </Password><IcaclsPermissions>true</IcaclsPermissions></rsync></Configuration>"));
            Assert.Equal("otvoreno", plain.Password);
            Assert.True(plain.Icacls);
            Assert.Equal("", RsyncSettings.Load(TempFile("<Configuration><rsync><PasswordEnc>AAAA</PasswordEnc></rsync></Configuration>")).Password);
            Assert.Null(RsyncSettings.Load(TempFile("<Configuration><other /></Configuration>")));
        }

        [Fact]
        public void LoadTolerantReadsUtf8WithBomAndDeclarationAndCp1250()
        {
            string f = TempFile(null);
            File.WriteAllText(f, "<?xml version=\"1.0\" encoding=\"windows-1250\"?><a>Čačak</a>", new UTF8Encoding(true));
            Assert.Equal("Čačak", Xml.LoadTolerant(f).Root.Value);
            File.WriteAllBytes(f, Encoding.GetEncoding(1250).GetBytes("<a>Đurđevac žuč</a>"));
            Assert.Equal("Đurđevac žuč", Xml.LoadTolerant(f).Root.Value);
        }

        [Fact]
        public void FoldDropsCaseAndCroatianDiacritics()
        {
            Assert.Equal("ciscenje dakovo", Text.Fold("ČIŠĆENJE Đakovo"));
            Assert.Equal("", Text.Fold(null));
        }
    }
}
