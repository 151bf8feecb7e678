/*
 * Runs the migration wizard end to end: each test lays out a fresh site and drives the real form
 * through Site. Tests run one at a time, because every Site shares one working directory, one
 * database and one UI thread. Helpers build up user actions: Migrate runs the main migration,
 * NextPage walks one assignment page, and NewAdmin fills the first-administrator form for a
 * facility row. The checks then use SQL counts on the database and read files under the site and
 * the version 19 folder, including the service and firewall files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using xWidgets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MigrateToxLab20.Tests
{
    public class WizardTests
    {
        /// <summary>
        /// The tests look for the version 19 install at this absolute path, and for the backups in
        /// its parent folder.
        /// </summary>
        private const string Site19 = "/usr/share/TorsaLor";

        /// <summary>
        /// Sets Text rather than Value; numericTextBox keeps only the digits of any text set this
        /// way.
        /// </summary>
        private static void SetPort(Site s, string port) => s.Do(() => s.Get<numericTextBox>("ntb_SyncServerPort").Text = port);

        /// <summary>
        /// Ticks the backup box and sets the sync server port, then clicks Next on the confirmation
        /// page. The log line "Starting xEngine Service" is taken as the end of the migration, with
        /// up to 300 s allowed.
        /// </summary>
        private static void Migrate(Site s)
        {
            s.Do(() => s.Get<CheckBox>("ckb_Backup").Checked = true);
            SetPort(s, "10030");
            s.Click("btn_ConfirmationNext");
            s.WaitFor(() => s.Log.Contains("Starting xEngine Service"), "the migration's end", 300);
        }

        // Clicks the grid's Facility cell of every row and picks "North Clinic" (the editor lists "<Select>", Main Lab, North Clinic).
        private static void AssignAll(Site s, string grid, int col) => s.Do(() =>
        {
            var fg = s.Get<C1FlexGrid>(grid);
            // Row 0 is the caption row, so data rows start at 1.
            for (int row = 1; row < fg.Rows.Count; row++)
            {
                // ClickCell opens the column's editor, a GenericComboBoxEx. Index 2 skips
                // "<Select>" and Main Lab, so every row gets North Clinic, the facility 2 that the
                // FacilityDetails test then checks in the tables.
                fg.ClickCell(row, col);
                ((GenericComboBoxEx)fg.Cols[col].Editor).SelectedIndex = 2;
            }
        });

        // What the grid raises after a user typed in row 1's text cell of column 1 (no editor): the facility stays as it was.
        private static void EditText(Site s, string grid) => s.Do(() =>
        {
            var fg = s.Get<C1FlexGrid>(grid);
            // The event's private delegate field is read and called with row 1, column 1, as the
            // grid does when an edit ends. The facility read just before must come through
            // unchanged, because editing a text column must not touch the assignment.
            object facility = fg.Rows[1]["FacilityId"];
            ((RowColEventHandler)typeof(C1FlexGrid).GetField("AfterEdit", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fg))(fg, new RowColEventArgs(1, 1));
            Assert.Equal(facility, fg.Rows[1]["FacilityId"]);
        });

        // Edits a text cell, clicks the page's Next while something is unassigned (its label must show), assigns
        // everything, clicks it again.
        private static void NextPage(Site s, string grid, int col, string next, string error, string nextPage)
        {
            // Makes the page refuse first: after the text edit, Next must show the error label
            // because rows are still unassigned. Only then does it assign every row and require
            // the next page's group box.
            EditText(s, grid);
            s.Click(next);
            s.WaitFor(() => Visible(s, error), error);
            AssignAll(s, grid, col);
            s.Click(next);
            s.WaitFor(() => Visible(s, nextPage), nextPage);
        }

        /// <summary>
        /// Clicking column 1 of a facility row opens the first-administrator panel. The user name
        /// joins the row and the code, so row 1 with "MAIN1" gives "admin1MAIN1" and each call
        /// differs.
        /// </summary>
        private static void NewAdmin(Site s, int row, string ucode, string password, string confirm)
        {
            s.Do(() => s.Get<C1FlexGrid>("fg_Facilities").ClickCell(row, 1));
            s.Do(() =>
            {
                s.Get<TextBox>("tb_Ucode").Text = ucode;
                s.Get<TextBox>("tb_Fname").Text = "First" + row;
                s.Get<TextBox>("tb_Lname").Text = "Admin";
                s.Get<TextBox>("tb_User").Text = "admin" + row + ucode;
                s.Get<TextBox>("tb_Password").Text = password;
                s.Get<TextBox>("tb_ConfirmPW").Text = confirm;
            });
            s.Click("btn_NewAdminDone");
        }

        /// <summary>
        /// The ErrorProvider's message for the control; "" means the control has no mark.
        /// </summary>
        private static string Error(Site s, string control) => Site.OnUi(() => s.Get<ErrorProvider>("err").GetError(s.Get<Control>(control)));

        private static bool Visible(Site s, string control) => s.Get<Control>(control).Visible;

        [Fact]
        public void Start_ShowsTheFirstPageWithCustomersAndFacilities()
        {
            using (var s = new Site())
            {
                Assert.Contains("Acme", s.Get<ComboBox>("cb_UpdateCustomer").Items.Cast<object>());
                Assert.Equal(3, s.Get<C1FlexGrid>("fg_PickFacility").Rows.Count);   // caption + two facilities
                Assert.Equal("Migrate Customer", s.Get<Button>("btnContinue").Text);
                // The facility pick panel stays hidden until Migrate Customer is clicked.
                Assert.False(Visible(s, "gb_PickFacility"));
                s.Click("btn_Step1Cancel");
                // Accepts a closed window whether the form was disposed or only hidden.
                s.WaitFor(() => Site.OnUi(() => s.Form.IsDisposed || !s.Form.Visible), "the window to close");
            }
        }

        /// <summary>
        /// Two ways of failing at start: the facilities table is gone, or the versions table holds
        /// a row with major version 21. Each case runs the built program as its own process under
        /// mono, so that its exit code can be checked.
        /// </summary>
        [Theory]
        [InlineData("DROP TABLE facilities")]
        [InlineData("INSERT INTO versions VALUES (3, 21, 0, 0, NOW())")]   // already past version 20
        public void Start_RefusesWhenTheFacilitiesCannotBeReadOrTheVersionIsNewer(string sqlBeforeStart)
        {
            // A folder of its own, apart from Site's WorkDir.
            string work = Path.Combine(Path.GetTempPath(), "xlab-test-refusal");
            Site.LayOut(work, sqlBeforeStart);
            var program = Process.Start(new ProcessStartInfo("mono", $"\"{Site.Repo}/src/bin/Debug/net48/MigrateToxLab20.exe\"")
                { WorkingDirectory = work, UseShellExecute = false });
            // The shell loop tries up to 60 times, a second apart, to focus the window titled
            // exactly ERROR and press Return; Sh asserts that the loop ended with 0.
            try
            {
                // the refusal's box: focus fails until the window is viewable, so try again
                Site.Sh("bash", "-c \"for i in $(seq 60); do xdotool search --name '^ERROR$' windowfocus --sync key Return && exit 0; sleep 1; done; exit 1\"");
                Assert.True(program.WaitForExit(30000), "the program to exit");
                // Exit code 1 is the refusal; the box alone does not prove it.
                Assert.Equal(1, program.ExitCode);
            }
            finally
            {
                // Kills the program if an assertion failed before it exited, so it does not live
                // on into the next test.
                if (!program.HasExited) program.Kill();
            }
        }

        [Fact]
        public void Migrate_RunsToClickNextAndInstallsVersion20()
        {
            using (var s = new Site())
            {
                Migrate(s);
                Assert.Contains("CLICK NEXT", s.Log);
                Assert.True(Visible(s, "btn_NextToDetail"));

                // The data dumps are expected as one gzip file per database, named after the
                // database, in a backup folder beside the version 19 install.
                string backups = Directory.GetParent(Site19).FullName;
                foreach (string db in new[] { "xLab", "portal", "wpclient_acme" })
                    Assert.NotEmpty(Directory.GetFiles(Path.Combine(backups, "xLabDataBackup"), db + "_*.sql.gz"));
                Assert.True(Directory.Exists(Path.Combine(backups, "xLabProgramBackup", "xLab", "bin")));
                // No base table in xLab may keep a collation outside utf8.
                Assert.Equal(0, Site.Count("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = 'xLab' AND TABLE_TYPE = 'BASE TABLE' AND TABLE_COLLATION NOT LIKE 'utf8%'"));
                // Containers whose sample no longer exists must be gone, as must output rows whose
                // device is missing.
                Assert.Equal(0, Site.Count("SELECT COUNT(*) FROM container LEFT JOIN samples ON s_id = cont_sid WHERE s_id IS NULL"));
                Assert.Equal(0, Site.Count("SELECT COUNT(*) FROM ooutlist oo LEFT JOIN devices d ON d.dev_id = oo.oo_devid WHERE d.dev_id IS NULL"));
                Assert.Equal(1, Site.Count("SELECT COUNT(*) FROM mainmenu WHERE m_Item = 'cSyncMonitor'"));   // the root scripts ran, xlab- first
                Assert.Equal(1, Site.Count("SELECT COUNT(*) FROM paramsys WHERE `type` = 'portal' AND `value` = '20041901'"));
                Assert.Equal(1, Site.Count("SELECT COUNT(*) FROM wpclient_acme.wp_migrations"));
                // On this host "C:\" is just a folder name under WorkDir, so the Windows install
                // path ends up inside the work folder.
                Assert.True(File.Exists(Path.Combine(s.WorkDir, "C:\\", "Program Files", "TorsaLor", "SyncServer", "bin", "FENVELIXSync.exe")));
                Assert.Contains("https://+:9001", File.ReadAllText(Path.Combine(Site19, "WpDsPortal", "app", "appsettings.Production.json")));
                Assert.Contains("\"10020\"", File.ReadAllText(Path.Combine(Site19, "WpDsPortal", "app", "wpds-settings.json")));
                Assert.Contains("State=Running", s.Service("QueryServer"));
                Assert.Contains("State=Running", s.Service("SyncServer"));
                Assert.Contains("FENVELIX-WPDS", s.Service("WPDS"));
                // The rules file is tab-separated, so each port is matched with a tab on both
                // sides and cannot match inside a longer number.
                string rules = File.ReadAllText(Path.Combine(s.WorkDir, "WindowsHost", "firewall.rules"));
                foreach (string port in new[] { "\t9001\t", "\t10020\t", "\t10010\t", "\t10030\t" })
                    Assert.Contains(port, rules);
                Assert.Equal(4, Site.Count("SELECT COUNT(*) FROM xdataserver WHERE xds_name IN ('XLABDS', 'XLABDB', 'WPDS', 'WPDS-API')"));
                Assert.Equal(2, Site.Count("SELECT COUNT(*) FROM users WHERE ucode IN ('{DataServer}', 'FENVELIX')"));
                // paramsys.value is text; Count turns it into a number, here 4 licenses.
                Assert.Equal(4, Site.Count("SELECT `value` FROM paramsys WHERE `type` = 'workstation' AND `key` = 'licenses'"));
                Assert.Equal(0, Site.Count("SELECT COUNT(*) FROM xoets WHERE xoe_tab <> 1"));
            }
        }
        [Fact]
        public void FacilityDetails_SavesTheAdministratorsAndEveryAssignedFacility()
        {
            using (var s = new Site())
            {
                // The facility pages open only after the main migration has shown its Next button.
                Migrate(s);
                s.Click("btn_NextToDetail");
                s.WaitFor(() => Visible(s, "gb_FacilityInfo"), "the facilities page");
                Assert.Equal(3, s.Get<C1FlexGrid>("fg_Facilities").Rows.Count);
                // Next with no administrator yet must show the facility error.
                s.Click("btn_FacilitySpecificNext");
                s.WaitFor(() => Visible(s, "lbl_FacilityError"), "the missing administrator's message");
                NewAdmin(s, 1, "MAIN1", "pw1", "pw1");
                NewAdmin(s, 2, "NORTH1", "pw2", "pw2");
                // Completed holds a boxed bool or nothing, so "is true" waits safely until the
                // second administrator is saved.
                s.WaitFor(() => s.Get<C1FlexGrid>("fg_Facilities").Rows[2]["Completed"] is true, "both administrators");
                s.Click("btn_FacilitySpecificNext");
                s.WaitFor(() => Visible(s, "gb_Devices"), "the devices page");
                // Each call names the grid, the column of its facility editor, its Next button,
                // its error label and the group box of the page after it; the clients grid comes
                // on the page after physicians and leads to Finish.
                NextPage(s, "fg_Devices", 3, "btn_DevicesNext", "lbl_Error", "gb_FacilityUsers");
                NextPage(s, "fg_Users", 3, "btn_UserNext", "lbl_UserError", "gb_Locations");
                NextPage(s, "fg_Locations", 5, "btn_LocationNext", "lbl_LocationError", "gb_Physicians");
                NextPage(s, "fg_Physicians", 6, "btn_PhysicianNext", "lbl_PhysicianError", "gb_UserStations");
                NextPage(s, "fg_Clients", 2, "btn_ClientNext", "lbl_ClientError", "gb_Finish");

                s.Click("btn_Finish");
                // Finish without a default facility must mark the combo box instead of moving on.
                s.WaitFor(() => Error(s, "gcb_DefaultFacility") != "", "the missing default facility's mark");
                s.Do(() => s.Get<GenericComboBoxEx>("gcb_DefaultFacility").SelectedIndex = 2);   // "?", "<Select>", Main Lab
                // The mark must clear as soon as a facility is picked, with no further click.
                Assert.Equal("", Error(s, "gcb_DefaultFacility"));
                s.Click("btn_Finish");
                s.WaitFor(() => Visible(s, "gb_MigrationDone"), "the done page");

                Assert.True(File.Exists(s.Get<Label>("lbl_LogFile").Text));
                Assert.Equal(2, Site.Count("SELECT COUNT(*) FROM users u JOIN usergroups g ON g.grp_id = u.ugroup WHERE g.grp_name = 'Administration' AND u.ucode IN ('MAIN1', 'NORTH1') AND u.facility IN (1, 2)"));
                // The null-safe operator <=> counts NULL as a mismatch, so every row must hold
                // facility 2. In users, type 4 rows and the two new administrators are left out of
                // the check.
                foreach (string sql in new[] { "SELECT COUNT(*) FROM devices WHERE NOT dev_facility <=> 2", "SELECT COUNT(*) FROM locations WHERE NOT loc_facility <=> 2",
                    "SELECT COUNT(*) FROM physicians WHERE NOT doc_facility <=> 2", "SELECT COUNT(*) FROM xclient WHERE NOT xclient_facility <=> 2",
                    "SELECT COUNT(*) FROM users WHERE UType <> 4 AND ucode NOT IN ('MAIN1', 'NORTH1') AND NOT facility <=> 2" })
                    Assert.True(Site.Count(sql) == 0, sql);
                // Done must close the wizard.
                s.Click("btn_Done");
                s.WaitFor(() => Site.OnUi(() => s.Form.IsDisposed || !s.Form.Visible), "the window to close");
            }
        }

        [Fact]
        public void NewAdministrator_RefusesEmptyFieldsMismatchedPasswordsAndAnExistingUserCode()
        {
            using (var s = new Site())
            {
                // The port is set by hand because the main migration, which sets it in the other
                // tests, is skipped here.
                SetPort(s, "10030");
                s.Do(() => s.Get<Button>("btn_NextToDetail").Visible = true);   // as after Migrate's "CLICK NEXT"
                s.Click("btn_NextToDetail");
                s.WaitFor(() => Visible(s, "gb_FacilityInfo"), "the facilities page");
                // All-empty fields must mark at least the code and the password.
                NewAdmin(s, 1, "", "", "");
                s.WaitFor(() => Error(s, "tb_Ucode") != "", "the empty fields' marks");
                Assert.NotEqual("", Error(s, "tb_Password"));
                // "AA" is a user code that already exists on the site, so it must be refused.
                NewAdmin(s, 1, "AA", "pw1", "pw1");   // Ada Admin's code
                s.WaitFor(() => Error(s, "tb_Ucode").Contains("already exists"), "the existing code's mark");
                NewAdmin(s, 1, "MAIN1", "pw1", "pw2");
                s.WaitFor(() => Error(s, "tb_ConfirmPW").Contains("do not match"), "the mismatch's mark");
                // After any refusal the panel stays open and row 1 is not marked complete.
                Assert.True(Visible(s, "gb_FirstAdmin"));
                Assert.False(s.Get<C1FlexGrid>("fg_Facilities").Rows[1]["Completed"] is true);
            }
        }
        /// <summary>
        /// Sets the item by its text, which works because the combo box holds plain strings
        /// (checked by the first test).
        /// </summary>
        private static void ChooseCustomer(Site s) => s.Do(() => s.Get<ComboBox>("cb_UpdateCustomer").SelectedItem = "Acme");

        [Fact]
        public void MigrateCustomer_PicksTheFacilityRunsEveryStepAndLeavesVersion20()
        {
            using (var s = new Site())
            {
                ChooseCustomer(s);
                SetPort(s, "10030");
                s.Click("btnContinue");
                // With two facilities, Continue first opens the pick panel instead of running the
                // steps.
                s.WaitFor(() => Visible(s, "gb_PickFacility"), "the facility pick panel");
                s.Do(() =>
                {
                    var fg = s.Get<C1FlexGrid>("fg_PickFacility");
                    fg.ClickCell(1, 1);   // Main Lab, then North Clinic: one row stays checked
                    fg.ClickCell(2, 1);
                    // Picking North Clinic unchecks Main Lab, so at most one row is checked.
                    Assert.False(fg.Rows[1]["Select"] is true);
                    fg.ClickCell(2, 1);   // unchecked: no default facility
                });
                // With no row checked, the pick must be refused.
                s.Click("btn_PickFacility");
                s.WaitFor(() => Visible(s, "lbl_PickFacilityError"), "the pick's refusal");
                s.Do(() => s.Get<C1FlexGrid>("fg_PickFacility").ClickCell(1, 1));   // Main Lab
                s.Click("btn_PickFacility");
                s.WaitFor(() => !Visible(s, "gb_PickFacility"), "the pick panel to close");
                // With the facility picked, Continue now runs the steps.
                s.Click("btnContinue");
                s.WaitFor(() => s.Log.Contains("ALL DONE AT"), "the steps' end", 300);
                // The log is saved before the message box is closed, because Log gives "" once the
                // form is disposed.
                string log = s.Log;
                Assert.Equal("The update has been completed", s.CloseMessageBox());
                s.WaitFor(() => Site.OnUi(() => s.Form.IsDisposed || !s.Form.Visible), "the window to close");

                Assert.Contains("STARTING AT", log);
                Assert.DoesNotContain("FAILED", log);
                // Each pair is a query and its expected number, with the steps it checks named
                // beside it. The expected value for the interface messages is counted when the
                // array is built, so the equality means every message has facility 1.
                foreach (var (sql, expected) in new[]
                {
                    ("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = 'stat'", 0L),                                   // RemoveTablesFromStatDatabase
                    ("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = 'xLab' AND (TABLE_NAME LIKE 'stat\\_%' OR TABLE_NAME LIKE '%\\_old' OR TABLE_NAME LIKE '%\\_bak')", 0L),   // DropStatTables, RemoveObsoleteTables
                    ("SELECT COUNT(*) FROM xdataserver WHERE xds_name = 'SYNC-API' AND xds_port = '10030' OR xds_name = 'REDCAP' AND xds_guid = '0123456789ABCDEF0123456789ABCDEF'", 2L),   // CreateSyncApiUrl, GetRedcapCredentials, HandleRedCap
                    ("SELECT COUNT(*) FROM paramsys WHERE `type` = 'redcap'", 0L),
                    ("SELECT COUNT(*) FROM acme_panels WHERE ap_name = 'Acme Tox Panel'", 1L),                                         // RunUpdateScripts
                    ("SELECT `value` FROM paramsys WHERE `type` = 'ports' AND `key` = 'SyncServer'", 10030L),                           // ModifyPortNumbers
                    ("SELECT COUNT(*) FROM samplepdf WHERE `key` IN ('A0003', 'A0004')", 2L),                                           // UpdateSamplePdf
                    ("SELECT COUNT(*) FROM samplereports", 0L),                                                                         // migrateReports
                    ("SELECT COUNT(*) FROM devices WHERE dev_facility IS NULL OR dev_facility = 0", 0L),                               // RepairFacilityFunctions
                    ("SELECT COUNT(*) FROM xclient WHERE xclient_facility = 1", 2L),                                                    // RepairFacilityFunctions, Fix10960
                    ("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = 'xLab' AND TABLE_TYPE = 'BASE TABLE' AND ENGINE <> 'InnoDB'", 0L),   // UpdateTableEngines
                    ("SELECT COUNT(*) FROM versions WHERE ver_major = 20 AND ver_minor = 0", 1L),                                       // DoRestoreDatabase20
                    ("SELECT COUNT(*) FROM container WHERE cont_sid = 99", 0L),                                                         // ApplyDataBaseFixes
                    ("SELECT r_operatorid FROM results WHERE r_id = 1", 2L),                                                            // DoRecalculateOperator1, DoRecalculateOperatorId
                    ("SELECT COUNT(*) FROM automation a, patients p, inventory i WHERE a.au_facility IS NULL OR p.pat_facility IS NULL OR i.inv_facility IS NULL", 0L),   // DoRepairFacilityAutomation, UpdatePatient, UpdateInventory
                    ("SELECT rt_facility FROM runticket WHERE rt_id = 1", 2L),                                                          // UpdateRunTicket
                    ("SELECT COUNT(*) FROM refrngnum WHERE refrng_dev = -3", 2L),                                                       // UpdateAnalysis
                    ("SELECT (SELECT COUNT(*) FROM jobbatch) + (SELECT COUNT(*) FROM printerque)", 0L),                                 // HandleJobBatch, HandlePrinterQue
                    ("SELECT COUNT(*) FROM interface.if_hl7messages WHERE msg_facility = 1", Site.Count("SELECT COUNT(*) FROM interface.if_hl7messages")),   // InterfaceDbUpdate, RenameInterfaceDbTables
                    ("SELECT COUNT(*) FROM users WHERE urole IS NULL", 0L),                                                             // SetDefaultUserRoleMarker
                    ("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = 'xLab' AND TABLE_NAME IN ('fields', 'offline', 'hl7log')", 2L),   // CreateFieldsTable, CreateOfflineTable, DropHl7LogTable
                    ("SELECT COUNT(*) FROM orders WHERE o_sid = 1 AND o_collected = 1 AND o_collectedby = 'BT'", 2L),                  // Update_MoveSamples
                    ("SELECT COUNT(*) FROM patients WHERE BINARY pat_lname IN ('Smith', 'Jones', 'Durand')", 3L),   // Update_PatientTable_capitalize_names
                    ("SELECT COUNT(*) FROM xrsars WHERE x_devid = 2", 2L),                                                              // UpdateScanner
                })
                    Assert.True(Site.Count(sql) == expected, sql);
                // The query server must be installed under the Windows-style path inside the work
                // folder.
                Assert.True(File.Exists(Path.Combine(s.WorkDir, "C:\\", "Program Files", "TorsaLor", "xQueryServer", "bin", "QueryServer.exe")));
                Assert.True(File.Exists(Path.Combine(Site19, "WpDsPortal", "app", "wpds-settings.json")));
                foreach (string key in new[] { "A0001", "A0004" })   // a v19 sample PDF and a report turned into one (UpdateSamplePdf)
                    Assert.True(File.Exists((string)Site.Scalar($"SELECT `file` FROM samplepdf WHERE `key` = '{key}'")), key);
            }
        }

        [Fact]
        public void FirstPage_RefusesWithoutCustomerOrSyncServerPort()
        {
            using (var s = new Site())
            {
                // Continue with no customer chosen must refuse with a message box.
                s.Click("btnContinue");
                Assert.Equal("You must select a Customer to update!", s.CloseMessageBox());
                ChooseCustomer(s);
                s.Click("btnContinue");
                // With a customer but an empty port, Continue must mark the port and leave the
                // pick panel closed.
                s.WaitFor(() => Error(s, "ntb_SyncServerPort") != "", "the port's mark (Migrate Customer)");
                Assert.False(Visible(s, "gb_PickFacility"));
                // The mark is cleared by hand so that the next wait sees a new mark set by the
                // other button.
                s.Do(() => s.Get<ErrorProvider>("err").SetError(s.Get<Control>("ntb_SyncServerPort"), ""));
                s.Click("btn_ConfirmationNext");
                // The Migrate path's Next button must check the port as well; up to 300 s is
                // allowed.
                s.WaitFor(() => Error(s, "ntb_SyncServerPort") != "", "the port's mark (Migrate)", 300);
            }
        }

        [Fact]
        public void MigrateCustomer_AFailingStepStopsTheChain()
        {
            // One facility: it is the default without the pick panel. No paramsys: ModifyPortNumbers fails.
            using (var s = new Site("DELETE FROM facilities WHERE fid = 2; DROP TABLE paramsys"))
            {
                ChooseCustomer(s);
                SetPort(s, "10030");
                s.Click("btnContinue");
                // The failure message can take up to 300 s, while the steps run up to the failing
                // one.
                Assert.Equal("The update has NOT been completed.  See the log for the step that failed.", s.CloseMessageBox(300));
                string log = s.Log;
                Assert.Contains("FAILED", log);
                Assert.DoesNotContain("ALL DONE AT", log);
                // The window must stay open after a failure.
                Assert.True(Site.OnUi(() => s.Form.Visible));   // the log stays on screen
                // Together these two lines show that the steps run in order and stop at the first
                // failure: a step before the failing one left its row, and the final step left
                // none.
                Assert.Equal(1, Site.Count("SELECT COUNT(*) FROM xdataserver WHERE xds_name = 'SYNC-API'"));   // CreateSyncApiUrl ran
                Assert.Equal(0, Site.Count("SELECT COUNT(*) FROM versions WHERE ver_major = 20"));             // DoRestoreDatabase20 did not
            }
        }
    }
}
