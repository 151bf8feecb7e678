/*
 * Backs up the MySQL databases, stops and starts the platform's Windows services, and runs the
 * wizard steps that give each facility an administrator and each device a facility, all inside the
 * migration form. btn_NextToDetail_Click reloads the persistent models and fills the grids. With a
 * default facility it applies every update at once and jumps to the finish panel. Otherwise the
 * user opens each facility row, enters its admin, then assigns devices before UpdateDevices runs.
 * The steps share m_CurrentFacility, m_NewUsers, m_DefaultFacility and the m_LogP progress log.
 */
using C1.Win.C1FlexGrid;
using System;
using System.Collections.Generic; //Dictionary
using System.Data;
using System.IO;
using System.Windows.Forms;
using xEngine.Framework; //kvPersistent
using Extensions;
using xLab.Common;
using xLab.Enums; //eStatus
using MySql.Conn;
using BackUpMySqlDb;
using DirectoryClone;
using Newtonsoft.Json;
using System.Threading.Tasks;
using LoggingAndProgress;

namespace MigrateToxLab20
{
    public partial class MigrateTo20 : System.Windows.Forms.Form, IBackupCallBack, ICloneCallBack
    {
        #region services

        /// <summary>
        /// Stops xEngine, xDataServer, WPDS and QueryServer in that order, each only if it is
        /// installed. Log calls go through InvokeIfRequired so the method can run off the UI
        /// thread. The first exception skips the remaining services and returns false; services
        /// already stopped stay stopped.
        /// </summary>
        private bool StopService()
        {
            try
            {
                this.InvokeIfRequired((code) =>
                {
                    m_LogP.rtbAdd($"Stopping xEngine Service if it is installed", false);
                });
                if (xEngine.Framework.ServiceInstaller.ServiceIsInstalled("xEngine"))
                    xEngine.Framework.ServiceInstaller.StopService("xEngine");
                this.InvokeIfRequired((code) =>
                {
                    m_LogP.rtbAdd($"Stopping DataServer Service if it is installed", false);
                });
                if (xEngine.Framework.ServiceInstaller.ServiceIsInstalled("xDataServer"))
                    xEngine.Framework.ServiceInstaller.StopService("xDataServer");
                this.InvokeIfRequired((code) =>
                {
                    m_LogP.rtbAdd($"Stopping WPDS Service if it is installed", false);
                });
                if (xEngine.Framework.ServiceInstaller.ServiceIsInstalled("WPDS"))
                    xEngine.Framework.ServiceInstaller.StopService("WPDS");
                this.InvokeIfRequired((code) =>
                {
                    m_LogP.rtbAdd($"Stopping QueryServer Service if it is installed", false);
                });
                if (xEngine.Framework.ServiceInstaller.ServiceIsInstalled("QueryServer"))
                    xEngine.Framework.ServiceInstaller.StopService("QueryServer");

            }
            catch (Exception err)
            {
                this.InvokeIfRequired((code) =>
                {
                    m_LogP.rtbAdd($"Failed to stop one of the services\r\n{err.Message}", true);
                });
                return false;
            }
            return true;
        }
        /// <summary>
        /// Starts QueryServer, xDataServer, SyncServer and xEngine in that order, each only if
        /// installed. This set differs from the one StopService stops: SyncServer is started here
        /// and WPDS is not. It logs through m_LogP directly rather than through InvokeIfRequired,
        /// and the first exception stops the sequence and returns false.
        /// </summary>
        private bool StartServices()
        {
            try
            {
                m_LogP.rtbAdd($"Starting QueryServer Service if it is installed", false);
                if (xEngine.Framework.ServiceInstaller.ServiceIsInstalled("QueryServer"))
                    xEngine.Framework.ServiceInstaller.StartService("QueryServer");
                m_LogP.rtbAdd($"Starting DataServer Service if it is installed", false);
                if (xEngine.Framework.ServiceInstaller.ServiceIsInstalled("xDataServer"))
                    xEngine.Framework.ServiceInstaller.StartService("xDataServer");
                m_LogP.rtbAdd($"Starting SyncServer Service if it is installed", false);
                if (xEngine.Framework.ServiceInstaller.ServiceIsInstalled("SyncServer"))
                    xEngine.Framework.ServiceInstaller.StartService("SyncServer");
                m_LogP.rtbAdd($"Starting xEngine Service if it is installed", false);
                if (xEngine.Framework.ServiceInstaller.ServiceIsInstalled("xEngine"))
                    xEngine.Framework.ServiceInstaller.StartService("xEngine");
            }
            catch (Exception err)
            {
                m_LogP.rtbAdd($"Failed to start one of the services\r\n{err.Message}", true);
                return false;
            }
            return true;
        }
        #endregion
        #region update files
        /// <summary>
        /// Lists the full paths of the .sql files directly inside path; subfolders are not
        /// searched. The order is whatever Directory.GetFiles returns, with no sorting. A missing
        /// path throws rather than giving an empty list.
        /// </summary>
        public static List<string> GetUpdateScripts(string path)
        {
            List<string> files = new List<string>();
            string[] list = System.IO.Directory.GetFiles(path, "*.sql");
            foreach(var file in list)
            {
                files.Add(file);
            }
            return files;
        }
        /// <summary>
        /// Lists the full paths of the immediate subdirectories of path, unsorted. Like
        /// GetUpdateScripts, a missing path throws.
        /// </summary>
        public static List<string> GetUpdateCustomers(string path)
        {
            List<string> files = new List<string>();
            string[] list = System.IO.Directory.GetDirectories(path);
            foreach (var file in list)
            {
                files.Add(file);
            }
            return files;
        }
        #endregion
        /// <summary>
        /// Entry into the detail steps; a SyncServer port is required before anything else happens.
        /// </summary>
        private void btn_NextToDetail_Click(object sender, EventArgs e)
        {
            // Clears any earlier error first, so a message left from a previous click is gone once
            // the port is filled in.
            err.SetError(ntb_SyncServerPort, "");
            if (ntb_SyncServerPort.Value == null)
            {
                err.SetError(ntb_SyncServerPort, "A SyncServer port # is required");
                return;
            }
            m_LogP.rtbAdd($"Reading Models");
            // Gives ReadAllPersistent a fresh model dictionary, so each click reloads the models.
            BuildPersistent.s_ModelDict = new Dictionary<kvPersistent, Func<object>>();
            BuildPersistent.ReadAllPersistent();
            // The facility grid is only needed when no default facility exists, because only then
            // does each facility need its own admin.
            if(m_DefaultFacility == null)
                SetUpFgFacilities();
            SetUpFgDevices();
            SetUpFgUsers();
            SetUpFgLocations();
            SetUpFgPhysicians();
            SetupFgClients();
            gb_Migration.Visible = false;
            rtb_Progress.Visible = false;
            // With a default facility, devices, users, locations, physicians and clients are all
            // updated straight away and the facility and default-facility controls are hidden.
            if (m_DefaultFacility != null)
            {
                UpdateDevices();
                UpdateUsers();
                UpdateLocations();
                UpdatePhysicians();
                UpdateClients();
                lbl_SetDefaultFacility1.Visible = false;
                lbl_SetDefaultFacility2.Visible = false;
                lbl_SetDefaultFacility3.Visible = false;
                gcb_DefaultFacility.Visible = false;
                gb_Finish.Visible = true;
            }
            else
                gb_FacilityInfo.Visible = true;
        }
        /// <summary>
        /// Returns one row when a schema named portal exists on the server, otherwise none.
        /// </summary>
        private const string sqlCheckForPortal = "\r\nSELECT SCHEMA_NAME\r\n  FROM INFORMATION_SCHEMA.SCHEMATA\r\n WHERE SCHEMA_NAME = 'portal'";
        private const string defaultClientDb = "_Def";
        /// <summary>
        /// Lists the database names of every client in portal.clients except the default client
        /// database named by defaultClientDb.
        /// </summary>
        private const string sqlGetClients = $"\r\nSELECT\r\n    `db_name`\r\nFROM\r\n    `portal`.`clients`\r\nWHERE\r\n    `db_name` != '{defaultClientDb}'";
        /// <summary>
        /// Dumps xLab, then, if a portal schema exists, portal and each listed client database, all
        /// into backupPath. The same BackUp object, given this form as its callback, does every
        /// dump. A missing table count on xLab or portal, or any failed dump, returns a failed
        /// response at once, and dumps already written are left in place.
        /// </summary>
        private async Task<DbBackupResp> DbBackup(string cn_, string backupPath)
        {
            string dbName = "xLab";
            this.InvokeIfRequired((code) =>
            {
                m_LogP.rtbAdd($"----Backing up {dbName}", false);
            });
            // dbName is a literal here, so building the SQL by concatenation involves no outside
            // text.
            string sqlGetCount = "\r\nSELECT COUNT(*) AS TOTALNUMBEROFTABLES\r\n    FROM INFORMATION_SCHEMA.TABLES\r\n    WHERE TABLE_SCHEMA = '" + dbName + "';";
            var tblCount = MySqlCon.dtQuery(cn_, sqlGetCount);
            if (tblCount.Rows.Count == 0 || tblCount.Rows[0].ToInt("TOTALNUMBEROFTABLES") == 0)
            {
                return new DbBackupResp { Success = false, Message = $"{dbName} conains no tables" };
            }
            this.InvokeIfRequired((code) =>
            {
                // The progress bar is reset to the table count before each dump. For example, 40
                // tables gives a range of 40.
                m_LogP.ResetProgress(tblCount.Rows[0].ToInt("TOTALNUMBEROFTABLES").Value);
                m_LogP.rtbAdd($"Backing up {tblCount.Rows[0].ToInt("TOTALNUMBEROFTABLES")} tables.  MAY TAKE SEVERAL MINUTES, BE PATIENT", false);
            });
            BackUp backup = new BackUp(this, false);
            if (!await backup.DumpDbCompressed(dbName, backupPath))
            {
                this.InvokeIfRequired((code) =>
                {
                    m_LogP.rtbAdd($"Backing up {dbName} FAILED!", true);
                });
                return new DbBackupResp { Success = false, Message = $"Backing up {dbName} FAILED!" };
            }

            // Portal and the client databases are only backed up when the portal schema is
            // present.
            if (MySqlCon.dtQuery(cn_, sqlCheckForPortal).Rows.Count>0)
            {
                dbName = "portal";
                this.InvokeIfRequired((code) =>
                {
                    m_LogP.rtbAdd($"----Backing up {dbName}", false);
                });
                string sqlGetportalCount = "\r\nSELECT COUNT(*) AS TOTALNUMBEROFTABLES\r\n    FROM INFORMATION_SCHEMA.TABLES\r\n    WHERE TABLE_SCHEMA = '" + dbName + "';";
                var ptblCount = MySqlCon.dtQuery(cn_, sqlGetportalCount);
                if (ptblCount.Rows.Count == 0 || ptblCount.Rows[0].ToInt("TOTALNUMBEROFTABLES") == 0)
                {
                    return new DbBackupResp { Success = false, Message = $"{dbName} conains no tables" };
                }
                this.InvokeIfRequired((code) =>
                {
                    m_LogP.ResetProgress(ptblCount.Rows[0].ToInt("TOTALNUMBEROFTABLES").Value);
                });
                if (!await backup.DumpDbCompressed(dbName, backupPath))
                {
                    this.InvokeIfRequired((code) =>
                    {
                        m_LogP.rtbAdd($"Backing up {dbName} FAILED!", true);
                    });
                    return new DbBackupResp { Success = false, Message = $"Backing up {dbName} FAILED!" };
                }
                // Unlike the other queries in this method, the client list is read through
                // m_DbRootCn, not cn_.
                var clientDt = MySqlCon.dtQuery(m_DbRootCn, sqlGetClients);
                foreach(DataRow client in clientDt.Rows)
                {
                    dbName = client.ToDbString("db_name");
                    this.InvokeIfRequired((code) =>
                    {
                        m_LogP.rtbAdd($"----Backing up {dbName}", false);
                    });
                    // The client name comes from table data, so backslashes and single quotes are
                    // escaped before it goes into the SQL literal, and a null name becomes empty.
                    string sqlGetClientsCount = "\r\nSELECT COUNT(*) AS TOTALNUMBEROFTABLES\r\n    FROM INFORMATION_SCHEMA.TABLES\r\n    WHERE TABLE_SCHEMA = '" + (dbName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''") + "';";
                    var ctblCount = MySqlCon.dtQuery(cn_, sqlGetClientsCount);
                    if (ctblCount.Rows.Count == 0 || ctblCount.Rows[0].ToInt("TOTALNUMBEROFTABLES") == 0)
                    {
                        //don't raise an error, if the db doesn't have any tables, just don't back it up.
                    }
                    else
                    {
                        this.InvokeIfRequired((code) =>
                        {
                            m_LogP.ResetProgress(ctblCount.Rows[0].ToInt("TOTALNUMBEROFTABLES").Value);
                        });
                        // A client dump failure ends the whole backup; the remaining clients are
                        // not attempted.
                        if (!await backup.DumpDbCompressed(dbName, backupPath))
                        {
                            this.InvokeIfRequired((code) =>
                            {
                                m_LogP.rtbAdd($"Backing up {dbName} FAILED!", true);
                            });
                            return new DbBackupResp { Success = false, Message = $"Backing up {dbName} FAILED!" };
                        }
                    }
                }
            }
            this.InvokeIfRequired((code) =>
            {
                m_LogP.rtbAdd($"BACKUP COMPLETE!", false);
            });
            return new DbBackupResp { Success = true, Message = $"BACKUP COMPLETE!" };
        }
        /// <summary>
        /// Adds the lengths of all files under d, recursing into every subdirectory. For example,
        /// files of 100 and 50 bytes plus a subfolder holding a 30 byte file give 180. An
        /// unreadable folder throws instead of being skipped.
        /// </summary>
        private long DirSize(DirectoryInfo d)
        {
            long size = 0;
            // Add file sizes.
            FileInfo[] fis = d.GetFiles();
            foreach (FileInfo fi in fis)
            {
                size += fi.Length;
            }
            // Add subdirectory sizes.
            DirectoryInfo[] dis = d.GetDirectories();
            foreach (DirectoryInfo di in dis)
            {
                size += DirSize(di);
            }
            return size;
        }
        /// <summary>
        /// Runs on the thread pool and returns true only if the drive holding m_ProgramFilesPath
        /// has room for the data folder, the TorsaLor program folder and a margin of 1,024,000,000
        /// bytes. For example, 2 GB of data plus 0.5 GB of program plus the margin is about 3.52
        /// GB, so 3 GB free gives false.
        /// </summary>
        private async Task<Boolean> CalculateDiskSpaceRequirements()
        {
            return await Task.Run(() =>
            {
                DirectoryInfo di = new DirectoryInfo(m_ProgramDataPath);
                long dataSize = DirSize(di);
                di = new DirectoryInfo(Path.Combine(m_ProgramFilesPath, @"TorsaLor"));
                long programSize = DirSize(di);
                DriveInfo[] drives = DriveInfo.GetDrives();
                long driveSize = 0, free = 0;
                foreach (DriveInfo drive in drives)
                {
                    if (drive.IsReady == true)
                    {
                        // The drive is matched by comparing its root, such as C:\, with the root
                        // of the full program files path.
                        if (drive.Name == Path.GetPathRoot(Path.GetFullPath(m_ProgramFilesPath)))
                        {
                            free = drive.AvailableFreeSpace;
                            driveSize = drive.TotalSize;
                        }
                    }
                }
                // If no ready drive matches, free stays 0 and the check fails.
                if ((dataSize + programSize + 1024000000) > free)
                    return false;
                return true;
            });
        }
        /// <summary>
        /// Empties only direct children whose type is exactly TextBox; subclasses and controls
        /// inside nested containers are left alone.
        /// </summary>
        private void ResetFields(GroupBox gb)
        {
            foreach(var control in gb.Controls)
            {
                if(control.GetType()==typeof(TextBox))
                {
                    ((TextBox)control).Text = string.Empty;
                }
            }
        }
        /// <summary>
        /// Clears error marks on direct TextBox and GenericComboBoxEx children, matching exact
        /// types only, as ResetFields does.
        /// </summary>
        private void ResetErrors(GroupBox gb)
        {
            foreach (var control in gb.Controls)
            {
                if (control.GetType() == typeof(TextBox))
                {
                    err.SetError((System.Windows.Forms.TextBox)control, "");
                }
                if (control.GetType() == typeof(xWidgets.GenericComboBoxEx))
                {
                    err.SetError((xWidgets.GenericComboBoxEx)control, "");
                }
            }
        }
        /// <summary>
        /// Prepares the admin panel for a new facility, so neither old text nor old errors carry
        /// over.
        /// </summary>
        private void ClearNewAdmin()
        {
            ResetErrors(gb_FirstAdmin);
            ResetFields(gb_FirstAdmin);
        }
        private void Fg_Facilities_MouseClick(object sender, MouseEventArgs e)
        {
            //only accept mouse clicks on unfilled rows
            int row = fg_Facilities.MouseRow;
            // Row 0 is the header, and MouseRow is -1 when the click misses the cells, so both are
            // ignored.
            if (row < 1)
                return;
            // Completed facilities already have an admin, so clicking them again does nothing.
            if ((bool)fg_Facilities.Rows[row]["Completed"])
                return;
            //clear all fields
            ClearNewAdmin();
            // Remembers the facility row so that btn_NewAdminDone_Click knows which FacilityDto
            // the new user belongs to.
            m_CurrentFacility = row;
            //display admin panel
            gb_FirstAdmin.Text = "New System Administrator for " + fg_Facilities.Rows[row]["Name"].ToString();
            gb_FirstAdmin.Visible = true;
            tb_Ucode.Focus();
        }
        /// <summary>
        /// Leaves the facility step only when every data row, header excluded, is marked Completed;
        /// otherwise the error label is shown.
        /// </summary>
        private void btn_FacilitySpecificNext_Click(object sender, EventArgs e)
        {
            lbl_FacilityError.Visible = false;
            //go through grid, make sure all rows are marked completed, if not raise error
            for (int row = 1; row < fg_Facilities.Rows.Count; row++)
            {
                if (!(bool)(fg_Facilities.Rows[row]["Completed"]))
                {
                    lbl_FacilityError.Visible = true;
                    return;
                }
            }
            gb_FacilityInfo.Visible = false;
            gb_Devices.Visible = true;
        }
        /// <summary>
        /// Fills the facility grid with one row per FacilityModel.Persistent entry. The hidden
        /// object column keeps the FacilityDto for later lookup, and Completed starts false, is
        /// read-only in the grid, and is set only by btn_NewAdminDone_Click.
        /// </summary>
        private void SetUpFgFacilities()
        {
            // -1 means no facility row has been chosen yet.
            m_CurrentFacility = -1;  //to start next row is 1
            fg_Facilities.Rows.Count = 1;
            fg_Facilities.Cols.Count = 6;
            fg_Facilities.Cols[0].Name = "object";
            fg_Facilities.Cols[1].Name = "Name";
            fg_Facilities.Cols[2].Name = "Address";
            fg_Facilities.Cols[3].Name = "City";
            fg_Facilities.Cols[4].Name = "State";
            fg_Facilities.Cols[5].Name = "Completed";
            fg_Facilities.Rows[0]["Name"] = "Name";
            fg_Facilities.Rows[0]["Address"] = "Address";
            fg_Facilities.Rows[0]["City"] = "City";
            fg_Facilities.Rows[0]["State"] = "State";
            fg_Facilities.Rows[0]["Completed"] = "Completed";
            foreach (var fac in FacilityModel.Persistent)
            {
                fg_Facilities.Rows.Add();
                fg_Facilities.Rows[fg_Facilities.Rows.Count - 1]["object"] = fac;
                fg_Facilities.Rows[fg_Facilities.Rows.Count - 1]["Name"] = fac.fname;
                fg_Facilities.Rows[fg_Facilities.Rows.Count - 1]["Address"] = fac.faddr1;
                fg_Facilities.Rows[fg_Facilities.Rows.Count - 1]["City"] = fac.fcity;
                fg_Facilities.Rows[fg_Facilities.Rows.Count - 1]["State"] = fac.fstate;
                fg_Facilities.Rows[fg_Facilities.Rows.Count - 1]["Completed"] = false;
            }
            fg_Facilities.Cols["object"].Visible = false;
            fg_Facilities.Cols["Completed"].AllowEditing = false;
            fg_Facilities.AutoSizeCols();
            fg_Facilities.MouseClick += Fg_Facilities_MouseClick;
        }
        /// <summary>
        /// Validates the admin panel and, on success, queues a UserDto for the chosen facility in
        /// m_NewUsers and marks that row Completed. A validation failure returns early and keeps
        /// the panel open. An exception is shown in a message box and the panel is then hidden
        /// without marking the row.
        /// </summary>
        private void btn_NewAdminDone_Click(object sender, EventArgs e)
        {
            //do edit check for admin info
            try
            {
                // The same error clearing as ResetErrors, repeated inline.
                foreach (var control in gb_FirstAdmin.Controls)
                {
                    if (control.GetType() == typeof(TextBox))
                    {
                        err.SetError((TextBox)control, "");
                    }
                    if (control.GetType() == typeof(xWidgets.GenericComboBoxEx))
                    {
                        err.SetError((xWidgets.GenericComboBoxEx)control, "");
                    }
                }
                if (IsNewUserValid() == false)
                    return;
                m_LogP.rtbAdd($"Creating Facility Administrator Accounts", false);
                UserDto user = new UserDto();
                user.ucode = tb_Ucode.Text;
                user.ULname = tb_Lname.Text;
                user.UFname = tb_Fname.Text;
                user.ULogin = tb_User.Text;
                user.Password = tb_Password.Text;
                user.ustartup = 60; //overview
                // The facility id is taken from the FacilityDto stored in the hidden object column
                // of the row remembered in m_CurrentFacility.
                user.facility = ((FacilityDto)fg_Facilities.Rows[m_CurrentFacility]["object"]).fid;
                // The new user is placed in the group named Administration and given permission
                // "1".
                GroupDto group = GroupModel.FromName("Administration");
                user.ugroup = group.grp_id;
                user.UPermission = "1";
                m_NewUsers.Add(user);
                fg_Facilities.Rows[m_CurrentFacility]["Completed"] = true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error");
            }
            gb_FirstAdmin.Visible = false;
        }
        /// <summary>
        /// Runs every check instead of stopping at the first failure, so all faulty fields are
        /// marked at once. The user code must be non-blank and unknown to UserModel.ReadUser.
        /// </summary>
        private bool IsNewUserValid()
        {
            bool result = true;
            if (string.IsNullOrWhiteSpace(tb_Ucode.Text)==false)
            {
                if (UserModel.ReadUser(tb_Ucode.Text) != null)
                {
                    err.SetError(tb_Ucode, "User Code already exists, enter a different User Code");
                    result = false;
                }
            }
            if (string.IsNullOrWhiteSpace(tb_Ucode.Text))
            {
                err.SetError(tb_Ucode, $"You must enter a User Code.");
                result = false;
            }        
            if (string.IsNullOrWhiteSpace(tb_Lname.Text))
            {
                err.SetError(tb_Lname, $"Please enter a User Last Name.");
                result = false;
            }
            if (string.IsNullOrWhiteSpace(tb_Fname.Text))
            {
                err.SetError(tb_Fname, $"Please enter a User First Name.");
                result = false;
            }
            if (string.IsNullOrWhiteSpace(tb_User.Text))
            {
                err.SetError(tb_User, $"Please enter a Log in");
                result = false;
            }
            if (string.IsNullOrWhiteSpace(tb_Password.Text))
            {
                err.SetError(tb_Password, $"Please enter a Password.");
                result = false;
            }
            if (string.IsNullOrWhiteSpace(tb_ConfirmPW.Text))
            {
                err.SetError(tb_ConfirmPW, $"Please enter a Confirm Password");
                result = false;
            }
            // The mismatch check runs only when both passwords are filled in, so a blank field
            // gets its own message rather than a mismatch message.
            if ((string.IsNullOrWhiteSpace(tb_Password.Text) == false) && (string.IsNullOrWhiteSpace(tb_ConfirmPW.Text) == false))
            {
                if (tb_ConfirmPW.Text != tb_Password.Text)
                {
                    result = false;
                    err.SetError(tb_Password, $"Password and Confirm Password do not match.");
                    err.SetError(tb_ConfirmPW, $"Password and Confirm Password do not match.");
                }
            }
            return result;
        }
        /// <summary>
        /// Fills the device grid from DeviceModel.Persistent. The Facility column edits through the
        /// combo box from GetFacilities, and the hidden FacilityId column holds the chosen id. When
        /// a device has no facility and no default facility exists, FacilityId gets
        /// eBsAdditions.blank - 1 as a not-yet-chosen marker.
        /// </summary>
        private void SetUpFgDevices()
        {
            fg_Devices.Rows.Count = 1;
            fg_Devices.Cols.Count = 5;
            fg_Devices.Cols[0].Name = "object";
            fg_Devices.Cols[1].Name = "Alias";
            fg_Devices.Cols[2].Name = "Name";
            fg_Devices.Cols[3].Name = "Facility";
            fg_Devices.Cols[3].Editor = GetFacilities();
            fg_Devices.Cols[4].Name = "FacilityId";
            fg_Devices.Rows[0]["Alias"] = "Alias";
            fg_Devices.Rows[0]["Name"] = "Device";
            fg_Devices.Rows[0]["Facility"] = "Facility";
            fg_Devices.Cols["object"].Visible = false;
            fg_Devices.Cols["FacilityId"].Visible = false;
            foreach (var dev in DeviceModel.Persistent)
            {
                fg_Devices.Rows.Add();
                fg_Devices.Rows[fg_Devices.Rows.Count - 1]["object"] = dev;
                fg_Devices.Rows[fg_Devices.Rows.Count - 1]["Alias"] = dev.dev_alias;
                fg_Devices.Rows[fg_Devices.Rows.Count - 1]["Name"] = dev.dev_name;
                if (dev.dev_facility == null)
                {
                    if (m_DefaultFacility == null)
                        fg_Devices.Rows[fg_Devices.Rows.Count - 1]["FacilityId"] = eBsAdditions.blank - 1;
                    else
                        fg_Devices.Rows[fg_Devices.Rows.Count - 1]["FacilityId"] = m_DefaultFacility;
                }
                else
                {
                    fg_Devices.Rows[fg_Devices.Rows.Count - 1]["FacilityId"] = dev.dev_facility;
                }
                // The shown facility text comes from the device's own facility, even where
                // FacilityId was filled from m_DefaultFacility.
                fg_Devices.Rows[fg_Devices.Rows.Count - 1]["Facility"] = SetFacility(dev.dev_facility);
            }
            fg_Devices.AutoSizeCols();
            fg_Devices.ExtendLastCol = true;
            fg_Devices.AfterEdit += Fg_Devices_AfterEdit;
        }
        /// <summary>
        /// Only the Facility column has a GenericComboBoxEx editor, so edits to other columns are
        /// ignored. GetSelected falls back to the not-yet-chosen marker, which keeps
        /// btn_DevicesNext_Click blocking.
        /// </summary>
        private void Fg_Devices_AfterEdit(object sender, RowColEventArgs e)
        {
            xWidgets.GenericComboBoxEx ce = fg_Devices.Cols[e.Col].Editor as xWidgets.GenericComboBoxEx;
            if (ce == null) return;   // not the Facility column
            fg_Devices.Rows[e.Row]["FacilityId"] = ce.GetSelected(eBsAdditions.blank - 1);
        }
        /// <summary>
        /// Stops at the first device still carrying the eBsAdditions.blank - 1 marker and shows the
        /// error label; otherwise applies the device updates and moves on to the users step.
        /// </summary>
        private void btn_DevicesNext_Click(object sender, EventArgs e)
        {
            for (int i = 1; i < fg_Devices.Rows.Count; i++)
            {
                if (fg_Devices.Rows[i]["FacilityId"].OtoInt() == (int)eBsAdditions.blank - 1)
                {
                    lbl_Error.Visible = true;
                    return;
                }
                else
                    lbl_Error.Visible = false;
            }
            gb_Devices.Visible = false;
            rtb_Progress.Visible = true;
            UpdateDevices();
            m_LogP.rtbAdd($"Updating Devices", false);
            gb_FacilityUsers.Visible = true;
        }
        /// <summary>
        /// Writes a facility into each device's DeviceDto and sets its status to kModified; nothing
        /// is saved here. With a default facility, every device gets it, replacing any facility it
        /// already had; otherwise the grid's FacilityId value is used.
        /// </summary>
        private void UpdateDevices()
        {
            m_LogP.rtbAdd($"Updating Devices", false);
            for (int row = 1; row < fg_Devices.Rows.Count; row++)
            {
                var d = (DeviceDto)fg_Devices.Rows[row]["object"];
                if(m_DefaultFacility==null)
                    d.dev_facility = fg_Devices.Rows[row]["FacilityId"].OtoInt();
                else
                    d.dev_facility = m_DefaultFacility;
                d.Status = eStatus.kModified;
                m_LogP.rtbAdd($"Updating Facility for {d.dev_name} to {fg_Devices.Rows[row]["Facility"].OtoString()}", false);
            }
        }
    }
}
