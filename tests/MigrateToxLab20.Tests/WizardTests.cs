using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using xWidgets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MigrateToxLab20.Tests
{
    public class WizardTests
    {
        private const string Site19 = "/usr/share/TorsaLor";

        private static void SetPort(Site s, string port) => s.Do(() => s.Get<numericTextBox>("ntb_SyncServerPort").Text = port);

        private static bool Visible(Site s, string control) => s.Get<Control>(control).Visible;

        [Fact]
        public void Start_ShowsTheFirstPageWithCustomersAndFacilities()
        {
            using (var s = new Site())
            {
                Assert.Contains("Acme", s.Get<ComboBox>("cb_UpdateCustomer").Items.Cast<object>());
                Assert.Equal(3, s.Get<C1FlexGrid>("fg_PickFacility").Rows.Count);   // caption + two facilities
                Assert.Equal("Migrate Customer", s.Get<Button>("button1").Text);
                Assert.False(Visible(s, "gb_PickFacility"));
                s.Click("btn_Step1Cancel");
                s.WaitFor(() => Site.OnUi(() => s.Form.IsDisposed || !s.Form.Visible), "the window to close");
            }
        }

        [Fact]
        public void Migrate_RunsToClickNextAndInstallsVersion20()
        {
            using (var s = new Site())
            {
                s.Do(() => s.Get<CheckBox>("ckb_Backup").Checked = true);
                SetPort(s, "10030");
                s.Click("btn_ConfirmationNext");
                s.WaitFor(() => s.Log.Contains("Starting xEngine Service"), "the migration's end", 300);
                Assert.Contains("CLICK NEXT", s.Log);
                Assert.True(Visible(s, "btn_NextToDetail"));

                string backups = Directory.GetParent(Site19).FullName;
                foreach (string db in new[] { "xLab", "portal", "wpclient_acme" })
                    Assert.NotEmpty(Directory.GetFiles(Path.Combine(backups, "xLabDataBackup"), db + "_*.sql.gz"));
                Assert.True(Directory.Exists(Path.Combine(backups, "xLabProgramBackup", "xLab", "bin")));
                Assert.Equal(0, Site.Count("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = 'xLab' AND TABLE_TYPE = 'BASE TABLE' AND TABLE_COLLATION NOT LIKE 'utf8%'"));
                Assert.Equal(0, Site.Count("SELECT COUNT(*) FROM container LEFT JOIN samples ON s_id = cont_sid WHERE s_id IS NULL"));
                Assert.Equal(0, Site.Count("SELECT COUNT(*) FROM ooutlist oo LEFT JOIN devices d ON d.dev_id = oo.oo_devid WHERE d.dev_id IS NULL"));
                Assert.Equal(1, Site.Count("SELECT COUNT(*) FROM mainmenu WHERE m_Item = 'cSyncMonitor'"));   // the root scripts ran, xlab- first
                Assert.Equal(1, Site.Count("SELECT COUNT(*) FROM paramsys WHERE `type` = 'portal' AND `value` = '20041901'"));
                Assert.Equal(1, Site.Count("SELECT COUNT(*) FROM wpclient_acme.wp_migrations"));
                Assert.True(File.Exists(Path.Combine(s.WorkDir, "C:\\", "Program Files", "TorsaLor", "SyncServer", "bin", "FENVELIXSync.exe")));
                Assert.Contains("https://+:9001", File.ReadAllText(Path.Combine(Site19, "WpDsPortal", "app", "appsettings.Production.json")));
                Assert.Contains("\"10020\"", File.ReadAllText(Path.Combine(Site19, "WpDsPortal", "app", "wpds-settings.json")));
                Assert.Contains("State=Running", s.Service("QueryServer"));
                Assert.Contains("State=Running", s.Service("SyncServer"));
                Assert.Contains("FENVELIX-WPDS", s.Service("WPDS"));
                string rules = File.ReadAllText(Path.Combine(s.WorkDir, "WindowsHost", "firewall.rules"));
                foreach (string port in new[] { "\t9001\t", "\t10020\t", "\t10010\t", "\t10030\t" })
                    Assert.Contains(port, rules);
                Assert.Equal(4, Site.Count("SELECT COUNT(*) FROM xdataserver WHERE xds_name IN ('XLABDS', 'XLABDB', 'WPDS', 'WPDS-API')"));
                Assert.Equal(2, Site.Count("SELECT COUNT(*) FROM users WHERE ucode IN ('{DataServer}', 'FENVELIX')"));
                Assert.Equal(4, Site.Count("SELECT `value` FROM paramsys WHERE `type` = 'workstation' AND `key` = 'licenses'"));
                Assert.Equal(0, Site.Count("SELECT COUNT(*) FROM xoets WHERE xoe_tab <> 1"));
            }
        }
    }
}
