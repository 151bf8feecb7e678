/*
 * Runs a Windows Forms wizard that migrates an existing installation and its MySQL database to
 * version 20. When the form is first shown, it checks that the MySQL service is installed, lays
 * out the wizard panels, builds file paths, starts the shared log, fills the customer list, reads
 * the facilities to find a default facility, and stops if the installed version is already 20.1 or
 * later. The confirmation button then runs the database steps strictly in order: orphan-row
 * cleanup, the migration, and a character-set script that runs only if it was written. All steps
 * share one connection string and one logger, both set up in the Shown handler, so that handler
 * must run first.
 */
using BackUpMySqlDb;
using C1.Win.C1FlexGrid;
using DirectoryClone;
using Extensions;
using LoggingAndProgress;
using ManagerTextStyle;
using MySql.Conn;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using xEngine.Framework;
using xLab.Common;
using xLab.Enums;
using xWidgets;

namespace MigrateToxLab20
{
    public partial class MigrateTo20 : Form, IBackupCallBack, ICloneCallBack
    {
        /// <summary>
        /// Null until the facilities query finds exactly one facility or the user ticks one in the
        /// pick grid. Unticking the chosen row sets it back to null.
        /// </summary>
        private int? m_DefaultFacility;
        /// <summary>
        /// True when the portal check query returns at least one row. Only then is m_ClientDbs
        /// filled.
        /// </summary>
        private bool m_HasPortal;
        private TextStyleManager tsm;
        private IContainer components;
        private ErrorProvider err;
        private RichTextBox rtb_Progress;
        private Button btn_Step1Cancel;
        private Button btn_ConfirmationNext;
        private ProgressBar Pb_Download;
        private Button btn_NextToDetail;
        private GroupBox gb_FacilityInfo;
        private Label label4;
        private C1FlexGrid fg_Facilities;
        private GroupBox gb_FirstAdmin;
        private Label lbl_NewUserError;
        private TextBox tb_Ucode;
        private Label label27;
        private Button btn_NewAdmin;
        private Label label28;
        private Label label30;
        private Label label31;
        private Label label32;
        private Label label33;
        private TextBox tb_Fname;
        private TextBox tb_Lname;
        private Label label34;
        private TextBox tb_ConfirmPW;
        private TextBox tb_Password;
        private TextBox tb_User;
        private Button btn_NewAdminDone;
        private GroupBox gb_FacilityUsers;
        private C1FlexGrid fg_Users;
        private Label label5;
        private Button btn_FacilitySpecificNext;
        private Button btn_UserNext;
        private Label lbl_UserError;
        private GroupBox gb_Locations;
        private C1FlexGrid fg_Locations;
        private Button btn_LocationNext;
        private Label label6;
        private Label lbl_LocationError;
        private GroupBox gb_Migration;
        private Label label7;
        private Label lbl_FacilityError;
        private GroupBox gb_Physicians;
        private C1FlexGrid fg_Physicians;
        private Button btn_PhysicianNext;
        private Label lbl_PhysicianError;
        private GroupBox gb_Finish;
        private Button btn_Finish;
        private Label label1;
        private GroupBox gb_UserStations;
        private C1FlexGrid fg_Clients;
        private Button btn_ClientNext;
        private Label lbl_ClientError;
        private Label label2;
        private Label label9;
        private Label label8;
        private ProgressBar pb_Item;
        private Label lbl_SetDefaultFacility3;
        private GenericComboBoxEx gcb_DefaultFacility;
        private Label lbl_SetDefaultFacility2;
        private Label lbl_SetDefaultFacility1;
        private GroupBox gb_MigrationDone;
        private Label label14;
        private Button btn_Done;
        private Label label15;
        private Label label16;
        private Label lbl_LogFile;
        private Label label17;
        private GroupBox gb_PickFacility;
        private C1FlexGrid fg_PickFacility;
        private Label label18;
        private Button btn_PickFacility;
        private Label lbl_PickFacilityError;
        private CheckBox ckb_Backup;
        private GroupBox gb_Devices;
        private Label lbl_Error;
        private Button btn_DevicesNext;
        private Label label3;
        private C1FlexGrid fg_Devices;
        private Button btnContinue;
        private C1FlexGrid c1FlexGrid1;
        private Label label19;
        private ComboBox cb_UpdateCustomer;
        private numericTextBox ntb_SyncServerPort;
        private Label label10;

        /// <summary>
        /// Working paths, all empty until the Shown handler fills them; code that runs before that
        /// handler sees empty strings.
        /// </summary>
        private List<xCopyApps> m_CopyApps = new List<xCopyApps>();
        private string m_ProgramDataPath = string.Empty;
        private string m_ProgramFilesPath = string.Empty;
        private string m_TorsaLorProgramPath = string.Empty;
        private string m_xQueryServerXmlPath = string.Empty;
        private string m_xSyncServerXmlPath = string.Empty;
        private string m_xQueryClientXmlPath = string.Empty;
        private string m_xDataServerXmlPath = string.Empty;
        private string m_xLabXmlPath = string.Empty;
        private string m_LogFile = string.Empty;
        private string m_ProgramDataBackup = string.Empty;
        private string m_ProgramFilesBackup = string.Empty;
        private string m_MigrationScript = string.Empty;
        private string m_Redistributables = string.Empty;
        private string m_UpdateScriptsPath = string.Empty;
        private string m_BackUpZip = string.Empty;
        /// <summary>
        /// Default ports and host names; hosts start as this machine's name.
        /// </summary>
        private int m_QsPortNumber = 10010;
        private string m_QsUrl = Environment.MachineName;
        private int m_MySqlPortI = 3306;
        private string m_DsPort = "10000";
        private string m_wpdsService = "WPDS";
        private string m_wpdsServiceName = "FENVELIX-WPDS";
        private int m_wpdsHttpPort = 9001;
        private int m_wpdsSocketPort = 10020;
        private string m_wpdsUrl = Environment.MachineName;
        private string m_WebPortal_json = string.Empty;
        private string m_wpds_Settings_json = string.Empty;
        private string m_WebPortal_app = string.Empty;
        /// <summary>
        /// Installed version parts stay -1 until the Shown handler parses them from the version
        /// info.
        /// </summary>
        private int ver_major = -1;
        private int ver_minor = -1;
        private int ver_build = -1;
        private List<UserDto> m_NewUsers = new List<UserDto>();
        private int m_CurrentFacility = -1;
        /// <summary>
        /// Connection string built in the Shown handler and passed to every database step.
        /// </summary>
        private string m_DbRootCn = string.Empty;
        private string m_MachineName = string.Empty;
        /// <summary>
        /// Database names of portal clients, one per row of the client query, collected only when a
        /// portal exists.
        /// </summary>
        private List<string> m_ClientDbs = new List<string>();
        private string m_PortalBackup = string.Empty;
        private string m_PortalUpdateScripts = string.Empty;
        /// <summary>
        /// Shared logger that writes to the progress text box, the download progress bar and a log
        /// file; it is wired up in the Shown handler.
        /// </summary>
        private LogProg m_LogP = new LogProg();

        public MigrateTo20(string[] args)
        {
            InitializeComponent();
        }
        /// <summary>
        /// Runs once, when the form first appears. Each fatal check calls Environment.Exit, which
        /// ends the process at once, so no later setup runs after a failed check.
        /// </summary>
        private void MigrateTo20_Shown(object sender, EventArgs e)
        {
            m_MachineName = Environment.MachineName;
            tsm = new TextStyleManager(rtb_Progress);
            if (!ServiceInstaller.ServiceIsInstalled("MYSQL_TORSALOR"))
            {
                MessageBox.Show("MySQL Service is NOT on this machine."
                                + "  Migration cannot be performed", "ERROR");
                Environment.Exit(1);
            }

            //---------------------------------------------------------
            //  Control Placement
            //---------------------------------------------------------
            rtb_Progress.Location = new Point(12, 286);
            rtb_Progress.Size = new Size(979, 358);


            // Every wizard panel gets its place and size here and starts hidden; the wizard moves
            // between steps by toggling Visible.
            gb_PickFacility.Visible = false;
            gb_Migration.Location = new Point(29, 365);
            gb_Migration.Size = new Size(905, 298);
            gb_Migration.Location = new Point(12, 75);
            gb_Migration.Size = new Size(978, 180);
            btn_NextToDetail.Visible = false;
            btn_Step1Cancel.Visible = true;


            // Most step panels share the origin (12, 75), so they overlap and only one should be
            // visible at a time.
            gb_Finish.Location = new Point(12, 75);
            gb_Finish.Size = new Size(984, 302);
            gb_Finish.Visible = false;
            gb_MigrationDone.Location = new Point(12, 75);
            gb_MigrationDone.Size = new Size(984, 302);
            gb_MigrationDone.Visible = false;
            gb_Devices.Location = new Point(12, 75);
            gb_Devices.Size = new Size(981, 628);
            gb_Devices.Visible = false;

            gb_FacilityInfo.Location = new Point(12, 75);
            gb_FacilityInfo.Size = new Size(981, 628);
            gb_FacilityInfo.Visible = false;
            gb_FirstAdmin.Location = new Point(23, 336);
            gb_FirstAdmin.Size = new Size(522, 286);
            gb_FirstAdmin.Visible = false;
            gb_FacilityUsers.Location = new Point(12, 75);
            gb_FacilityUsers.Size = new Size(981, 628);
            gb_FacilityUsers.Visible = false;
            gb_Locations.Location = new Point(12, 75);
            gb_Locations.Size = new Size(981, 628);
            gb_Locations.Visible = false;
            gb_Physicians.Location = new Point(12, 75);
            gb_Physicians.Size = new Size(981, 628);
            gb_Physicians.Visible = false;
            gb_UserStations.Location = new Point(12, 75);
            gb_UserStations.Size = new Size(981, 628);
            gb_UserStations.Visible = false;

            //---------------------------------------------------------
            //  Paths
            //---------------------------------------------------------
            m_ProgramDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TorsaLor");
            m_PortalBackup = Path.Combine(m_ProgramDataPath, "WP_Backups");
            m_xQueryServerXmlPath = Path.Combine(m_ProgramDataPath, "xQueryServer");
            m_xSyncServerXmlPath = Path.Combine(m_ProgramDataPath, "SyncServer");
            m_xQueryClientXmlPath = Path.Combine(m_ProgramDataPath, "xQueryClient");
            m_xDataServerXmlPath = Path.Combine(m_ProgramDataPath, "xDataServer");
            m_xLabXmlPath = Path.Combine(m_ProgramDataPath, "xLab");
            // Program Files is a fixed drive-C path here, not a special-folder lookup, so an
            // installation on another drive is not found.
            m_ProgramFilesPath = Path.Combine("C:\\", "Program Files");
            m_TorsaLorProgramPath = Path.Combine(m_ProgramFilesPath, "TorsaLor");
            m_ProgramDataBackup = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "xLabDataBackup");
            m_ProgramFilesBackup = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "xLabProgramBackup");
            m_Redistributables = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TorsaLor", "Version20");
            //---------------------------------------------------------
            //  Logging
            //---------------------------------------------------------
            m_LogP.rtb_Progress = rtb_Progress;
            m_LogP.Pb = Pb_Download;
            // The log file path must be set before createLogFile is called, because createLogFile
            // builds the file from it.
            m_LogP.m_LogFilePath = Path.Combine(m_ProgramDataPath, "MigrateLog");
            m_LogP.createLogFile("Migrate");
            var myPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            m_LogP.rtbAdd("Working Dir: " +  myPath, false);

            //---------------------------------------------------------
            //  Database Migration Scripts
            //---------------------------------------------------------
            m_UpdateScriptsPath = Path.Combine(m_Redistributables, "DbMigrationScripts", "dbMigrationScripts", "migrations", "v19To20");
            m_PortalUpdateScripts = Path.Combine(m_UpdateScriptsPath, "WepPortalScripts");
            var customers = GetUpdateCustomers(m_UpdateScriptsPath);
            // Each returned entry is cut down to its last path segment, so a folder ending in
            // ...\v19To20\CustomerA appears as "CustomerA". Index 0 is a placeholder, so a
            // selected index of 0 means no customer has been chosen.
            cb_UpdateCustomer.Items.Clear();
            cb_UpdateCustomer.Items.Add("<Select Customer>");

            foreach (string c in customers)
            {
                cb_UpdateCustomer.Items.Add(Path.GetFileName(c));
            }
            cb_UpdateCustomer.SelectedIndex = 0;


            //---------------------------------------------------------
            //  Web Portal
            //---------------------------------------------------------
            m_WebPortal_app = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TorsaLor", "WpDsPortal", "app");
            m_WebPortal_json = Path.Combine(m_WebPortal_app, "appsettings.Production.json");
            m_wpds_Settings_json = Path.Combine(m_WebPortal_app, "wpds-settings.json");
            // CreateDirectory does nothing when the folder already exists, so running the form
            // again does not fail here.
            Directory.CreateDirectory(m_PortalBackup);

            //---------------------------------------------------------
            //  Facility Info
            //---------------------------------------------------------
            m_DbRootCn = string.Format("server={0};port={1};uid= xLab;pwd=DB_PASSWORD_PLACEHOLDER", m_MachineName, m_MySqlPortI);
            try
            {
                var dtf = MySqlCon.dtQuery(m_DbRootCn, "Select * from `xLab`.`facilities`;");
                // With exactly one facility, its fid becomes the default right away and no pick
                // grid is needed.
                if (dtf.Rows.Count == 1)
                {
                    m_DefaultFacility = dtf.Rows[0].ToInt("fid", true);
                }
                else if (dtf.Rows.Count > 1)
                {
                    bool PickFacility = false;
                    foreach (DataRow r in dtf.Rows)
                    {
                        int? ft = r.ToInt("ftype", true);
                        if (ft == 1) //command center facility
                        {
                            PickFacility = false;
                            break;
                        }
                    }

                    if (!PickFacility)
                    {
                        // Row 0 of the grid holds the headers. The hidden column 0 keeps each
                        // source DataRow so the check handler can read its fid. Typing the Select
                        // column as bool makes it show as a checkbox.
                        fg_PickFacility.Rows.Count = 1;
                        fg_PickFacility.Cols.Count = 4;
                        fg_PickFacility.Cols[0].Name = "object";
                        fg_PickFacility.Cols[1].Name = "Select";
                        fg_PickFacility.Cols[2].Name = "Name";
                        fg_PickFacility.Cols[3].Name = "Address";
                        fg_PickFacility.Rows[0]["Select"] = "Select";
                        fg_PickFacility.Rows[0]["Name"] = "Facility Name";
                        fg_PickFacility.Rows[0]["Address"] = "Address";
                        fg_PickFacility.Cols[0].Visible = false;
                        fg_PickFacility.Cols["Select"].DataType = typeof(bool);
                        foreach (DataRow dr in dtf.Rows)
                        {
                            fg_PickFacility.Rows.Add();
                            fg_PickFacility.Rows[fg_PickFacility.Rows.Count - 1]["object"] = dr;
                            fg_PickFacility.Rows[fg_PickFacility.Rows.Count - 1]["Select"] = false;
                            fg_PickFacility.Rows[fg_PickFacility.Rows.Count - 1]["Name"] = dr.ToDbString("fname");
                            // The address joins three fields with single spaces, for example "12
                            // Main St" + " " + "Springfield" + " " + "IL".
                            fg_PickFacility.Rows[fg_PickFacility.Rows.Count - 1]["Address"]
                                = dr.ToDbString("faddr1") + " " + dr.ToDbString("fcity") + " " + dr.ToDbString("fstate");
                        }
                        // The check handler is subscribed only when there is more than one
                        // facility, so the grid reacts to ticks only then.
                        fg_PickFacility.CellChecked += Fg_PickFacility_CellChecked;
                    }
                }
                else
                {
                    // A database with no facility rows ends the process with exit code -1. This
                    // differs from the code 1 used by the other fatal checks.
                    MessageBox.Show("This Database has no Facilities defined");
                    Environment.Exit(-1);
                }

                m_HasPortal = MySqlCon.dtQuery(m_DbRootCn, sqlCheckForPortal).Rows.Count > 0;
                if (m_HasPortal)
                {
                    foreach (DataRow client in MySqlCon.dtQuery(m_DbRootCn, sqlGetClients).Rows)
                        m_ClientDbs.Add(client.ToDbString("db_name"));
                }

            }
            catch (Exception ex)
            {
                // Any failure while querying ends the process with code 1, including a connection
                // failure or a missing table.
                MessageBox.Show("Reading the Facilities failed (" + ex.Message + ")."
                                + "  Migration cannot be performed", "ERROR");
                Environment.Exit(1);
            }

            // Only looks for the executable under Program Files\bin. If the user picks Cancel
            // instead of Retry, the handler returns here, leaves the form open and skips the
            // version check below.
            if (ApplicationExists(Path.Combine(m_ProgramFilesPath, "bin"), "xLab.exe"))
            {
                m_LogP.rtbAdd("Verifying that xLab is not running ->", false);
                while (IsProcessOpen("xLab"))
                {
                    if (MessageBox.Show("xLab is currently running.  Please close xLab.", "WARNING", MessageBoxButtons.RetryCancel)
                        != DialogResult.Retry)
                    {
                        return;
                    }
                }
            }
            // Example: parts "19", "4", "12" give 19, 4, 12 and pass. For "20", "0", "5", 20 > 20
            // is false and 0 > 0 is false, so it passes too. For "20", "1", any build, the second
            // test is true and the process exits.
            string[] ver = this.GetVersionInfo();
            ver_major = ver[0].OtoInt();
            ver_minor = ver[1].OtoInt();
            ver_build = ver[2].OtoInt();
            if (ver_major > 20 || ver_major == 20 && ver_minor > 0)
            {
                MessageBox.Show("Your current Version of xLab is already at Version 20.1 or higher.  Migration cannot be performed", "ERROR");
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Makes the Select column act like radio buttons. Every other data row is cleared,
        /// starting at row 1 so the header is skipped. The default follows the clicked row: ticking
        /// row 2 and then row 3 clears row 2 and takes row 3's fid, and unticking row 3 leaves no
        /// default.
        /// </summary>
        private void Fg_PickFacility_CellChecked(object sender, RowColEventArgs e)
        {
            DataRow dr = (DataRow)fg_PickFacility.Rows[e.Row]["object"];
            bool picked = fg_PickFacility.Rows[e.Row]["Select"] is true;
            for (int row = 1; row < fg_PickFacility.Rows.Count; row++)
                if (row != e.Row) fg_PickFacility.Rows[row]["Select"] = false;   // one default facility
            m_DefaultFacility = picked ? dr.ToInt("fid", true) : null;
        }

        /// <summary>
        /// Each phase is awaited, so the phases run one after another on the UI context, and the
        /// progress bar moves one step between them. If the script could not be written,
        /// CreateUtf8Script returns an empty string; File.Exists returns false for that, so the
        /// character-set step is skipped.
        /// </summary>
        private async void btn_ConfirmationNext_Click(object sender, EventArgs e)
        {
            m_LogP.IncProgress();
            await RunPre20Update(m_DbRootCn);
            m_LogP.IncProgress();
            await RunMigration();
            m_LogP.IncProgress();
            string utf8Script = await CreateUtf8Script(m_DbRootCn);
            if (System.IO.File.Exists(utf8Script))
            {
                RunUtf8Update(utf8Script);
            }
            StartServices();
        }
        /// <summary>
        /// Progress callback. SetUpBegin resets the progress bar with v1 as the new total, and
        /// SetupNametIncrement advances it by one; every other state is ignored. InvokeIfRequired
        /// moves the update onto the UI thread when the callback arrives from another thread.
        /// </summary>
        private void stateChanged(State state, string msg, long v1, long v2)
        {
            switch (state)
            {
                case State.SetUpBegin:
                    this.InvokeIfRequired(code => m_LogP.ResetProgress((int)v1));
                    break;
            }

            switch (state)
            {
                case State.SetupNametIncrement:
                    this.InvokeIfRequired(code => m_LogP.IncProgress());
                    break;
            }
        }
        #region sql database updates
        /// <summary>
        /// Removes orphan rows: child rows whose parent key no longer exists. Each block uses a
        /// LEFT JOIN with an IS NULL test to find them, then deletes them one by one. For example,
        /// a container row whose cont_sid is 55, with no sample 55, is found and deleted. Each
        /// delete is its own statement, so if an exception stops the method and it returns false,
        /// the rows already deleted stay deleted. It returns true only when every block finishes.
        /// </summary>
        private async Task<bool> RunPre20Update(string cn_)
        {
            MySqlCon dbApi = new MySqlCon();
            try
            {
                this.InvokeIfRequired(code => m_LogP.rtbAdd("Processing Containers", false));
                // The \r\n sequences inside the SQL are only whitespace between clauses.
                DataTable dt = await dbApi.DtQueryAsync(cn_, "Select cont_idx\r\nFrom container\r\nLeft Join samples on s_id = cont_sid\r\nWhere s_id is null");
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        await dbApi.NonQueryAsync(cn_, string.Format("Delete From container where cont_idx = {0} ", dr.ToInt("cont_idx", true)));
                    }
                }

                this.InvokeIfRequired(code => m_LogP.rtbAdd("Processing drugspecimeninterp", false));
                dt = await dbApi.DtQueryAsync(cn_, "SELECT di.dsvi_idx\r\nFROM drugspecimeninterp di\r\nLEFT JOIN drugspecimenvalidity sv ON sv.dsv_idx = di.dsvi_dsv_idx\r\nWHERE sv.dsv_idx IS NULL");
                foreach (DataRow dr in dt.Rows)
                {
                    await dbApi.NonQueryAsync(cn_, string.Format("Delete From drugspecimeninterp Where dsvi_idx = {0}", dr.ToInt("dsvi_idx", true)));
                }
                this.InvokeIfRequired(code => m_LogP.rtbAdd("Processing ooutlist devices", false));
                // The ooutlist table is cleaned twice: first for missing devices, then for missing
                // orders. A row that passes the first check can still be deleted by the second.
                dt = await dbApi.DtQueryAsync(cn_, "SELECT oo.oo_idx \r\nFROM ooutlist oo\r\nLEFT JOIN devices d ON d.dev_id = oo.oo_devid\r\nWHERE d.dev_id IS NULL");
                foreach (DataRow dr in dt.Rows)
                {
                    await dbApi.NonQueryAsync(cn_, string.Format("Delete From ooutlist Where oo_idx = {0}", dr.ToInt("oo_idx", true)));
                }

                this.InvokeIfRequired(code => m_LogP.rtbAdd("Processing ooutlist Orders", false));
                dt = await dbApi.DtQueryAsync(cn_, "SELECT oo.oo_idx \r\nFROM ooutlist oo\r\nLEFT JOIN orders o ON o.o_id = oo.oo_oid\r\nWHERE o.o_id IS NULL");
                foreach (DataRow dr in dt.Rows)
                {
                    await dbApi.NonQueryAsync(cn_, string.Format("Delete From ooutlist Where oo_idx = {0}", dr.ToInt("oo_idx", true)));
                }

                this.InvokeIfRequired(code => m_LogP.rtbAdd("Processing soutlist devices", false));
                dt = await dbApi.DtQueryAsync(cn_, "SELECT so.so_idx \r\nFROM soutlist so\r\nLEFT JOIN devices d ON d.dev_id = so.so_devid\r\nWHERE d.dev_id IS NULL");
                foreach (DataRow dr in dt.Rows)
                {
                    await dbApi.NonQueryAsync(cn_, string.Format("Delete From soutlist Where so_idx = {0}", dr.ToInt("so_idx", true)));
                }

                this.InvokeIfRequired(code => m_LogP.rtbAdd("Processing xrspr Results", false));
                dt = await dbApi.DtQueryAsync(cn_, "SELECT xr.x_idx\r\nFROM xrspr xr\r\nLEFT JOIN resultstatic rs ON rs_id = xr.x_rs\r\nWHERE rs.rs_id IS NULL");
                foreach (DataRow dr in dt.Rows)
                {
                    await dbApi.NonQueryAsync(cn_, string.Format("Delete From xrspr Where x_idx = {0}", dr.ToInt("x_idx", true)));
                }

                this.InvokeIfRequired(code => m_LogP.rtbAdd("Processing xrsref Refrngnum", false));
                // Rows of xrsref are identified by the pair (x_refrng, x_rs), so the delete
                // matches both values; matching only one could remove rows that still have a valid
                // range.
                dt = await dbApi.DtQueryAsync(cn_, "SELECT xr.x_refrng, xr.x_rs\r\nFROM xrsref xr\r\nLEFT JOIN refrngnum rr ON rr.refrng_id = xr.x_refrng\r\nWHERE rr.refrng_id IS NULL");
                foreach (DataRow dr in dt.Rows)
                {
                    await dbApi.NonQueryAsync(cn_, string.Format("Delete From xrsref Where x_refrng = {0} AND x_rs = {1}", dr.ToInt("x_refrng", true), dr.ToInt("x_rs", true)));
                }

                this.InvokeIfRequired(code => m_LogP.rtbAdd("Processing Print Order cref", false));
                dt = await dbApi.DtQueryAsync(cn_, "SELECT xp.x_idx\r\nFROM xtspo xp\r\nLEFT JOIN teststatic ts ON ts.ts_id = xp.x_pts\r\nWHERE ts.ts_id IS NULL");
                foreach (DataRow dr in dt.Rows)
                {
                    await dbApi.NonQueryAsync(cn_, string.Format("Delete From xtspo Where x_idx = {0}", dr.ToInt("x_idx", true)));
                }
            }
            catch (Exception ex)
            {
                this.InvokeIfRequired(code => m_LogP.rtbAdd("Exception: " + ex.Message, false));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes a SQL script that converts the database default and every base table to utf8 with
        /// the utf8_general_ci collation. Foreign key checks are off while the script runs, so
        /// tables linked by keys can be converted one at a time. It returns the script path on
        /// success and an empty string on any failure; the confirmation handler relies on that
        /// empty value to skip the run.
        /// </summary>
        private async Task<string> CreateUtf8Script(string cn_)
        {
            MySqlCon dbApi = new MySqlCon();
            // This folder is a fixed C:\ProgramData path, not the special-folder lookup used for
            // the other paths.
            string scriptPath = Path.Combine(@"C:\ProgramData\TorsaLor", @"Migration", "xLabUtf.sql");
            try
            {
                if (!Directory.Exists(Path.Combine(@"C:\ProgramData\TorsaLor", @"Migration")))
                {
                    Directory.CreateDirectory(Path.Combine(@"C:\ProgramData\TorsaLor", @"Migration"));
                }

                this.InvokeIfRequired(code => m_LogP.rtbAdd("Creating CHARACTER SET Script", false));

                var sb = new StringBuilder();
                sb.AppendLine("SET FOREIGN_KEY_CHECKS=0;");
                sb.AppendLine("ALTER DATABASE `xlab` CHARACTER SET utf8 COLLATE utf8_general_ci;");
                this.InvokeIfRequired(code => m_LogP.rtbAdd("Setting Up MySql Connection", false));
                // MySQL builds one statement per table itself, for example "ALTER TABLE orders
                // CONVERT TO CHARACTER SET utf8 COLLATE utf8_general_ci;". Views are left out
                // because they have no storage to convert.
                string qry =
                    "\r\nSELECT CONCAT('ALTER TABLE ', TABLE_NAME, ' CONVERT TO CHARACTER SET utf8 COLLATE utf8_general_ci;') AS Script\r\nFROM information_schema.TABLES\r\nWHERE TABLE_SCHEMA = 'xLab' AND TABLE_TYPE != 'VIEW';\r\n";
                this.InvokeIfRequired(code => m_LogP.rtbAdd("Obtaining Tables to Update", false));
                DataTable dt = await dbApi.DtQueryAsync(cn_, qry);

                foreach (DataRow dr in dt.Rows)
                {
                    string sqlscript = dr.ToDbString("script");
                    sb.AppendLine(sqlscript);
                }

                this.InvokeIfRequired(code => m_LogP.rtbAdd("SET FOREIGN_KEY_CHECKS=0", false));
                // Turning the checks back on as the script's last line restores normal key
                // checking once every table has been converted.
                sb.AppendLine("SET FOREIGN_KEY_CHECKS=1;");

                this.InvokeIfRequired(code => m_LogP.rtbAdd("Writing Script to " + scriptPath, false));
                // WriteAllText replaces any script left by an earlier run, so the file always
                // matches the current table list.
                File.WriteAllText(scriptPath, sb.ToString());
            }
            catch (Exception ex)
            {
                this.InvokeIfRequired(code => m_LogP.rtbAdd("Error: " + ex.Message, true));
                return string.Empty;
            }
            return scriptPath;
        }

        #endregion
    }
}
