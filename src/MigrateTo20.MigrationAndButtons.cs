/*
 * Performs the wizard's final steps. RunMigration chooses the copy source and destination, then
 * awaits MigrateAsync. RunUtf8Update runs a script against the "xlab" database. InstallSyncServer
 * registers the service and opens its firewall port. The button handlers check the facility
 * choices, then Finish saves the new administrator accounts and every grid's rows through the
 * model classes. It advances the progress bar between saves and finally shows the completion panel
 * with the log file path.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using BackUpMySqlDb;
using C1.Win.C1FlexGrid;
using DirectoryClone;
using Extensions;
using xEngine.Framework;
using xLab.Common;

namespace MigrateToxLab20
{
    public partial class MigrateTo20 : Form, IBackupCallBack, ICloneCallBack
    {
        private async Task RunMigration()
        {
            SetCopyApps(out string wpDefaultSource, out string wpDefaultDest);
            await MigrateAsync(wpDefaultSource, wpDefaultDest);
        }

        /// <summary>
        /// RunScriptDb returns false on failure instead of throwing, so the logged error is the
        /// only sign of failure; being async void, callers cannot await completion.
        /// </summary>
        private async void RunUtf8Update(string path)
        {
            m_LogP.rtbAdd("Updating DataBase to Utf8", false);
            if (!await new BackUp(this, true).RunScriptDb("xlab", path))
            {
                m_LogP.rtbAdd($"Utf8 Update Failed: {path}", true);
            }
        }

        private void InstallSyncServer()
        {
            string syncServerExe = Path.Combine(m_TorsaLorProgramPath, "SyncServer", "bin", "FENVELIXSync.exe");
            // The service is registered only when absent, so repeated runs skip installation but
            // still check the port and add the firewall rule.
            if (!ServiceInstaller.ServiceIsInstalled("SyncServer"))
                ServiceInstaller.Install("SyncServer", "FENVELIX-SyncServer", syncServerExe, "", false);
            int? port = SyncServerPort();
            if (port == null)
            {
                // This may run off the UI thread, so the error icon is set through
                // InvokeIfRequired before the exception aborts the step.
                this.InvokeIfRequired(code => err.SetError(ntb_SyncServerPort, "A SyncServer port # is required"));
                throw new ApplicationException("A SyncServer port # is required");
            }
            this.InvokeIfRequired(code => m_LogP.rtbAdd($"Creating Firewall Rule for SyncServer Port {port}", false));
            if (!AddFirewallRule.AddFireWallRule(port.Value, "SyncServer"))
            {
                throw new ApplicationException($"Failed to add Firewall Rule for Port {port}: {AddFirewallRule.AddRuleError}");
            }
        }

        private void btn_Step1Cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btn_PickFacility_Click(object sender, EventArgs e)
        {
            // Row 0 is the grid header. The first checked row hides the picker and clears the
            // error; if no row is checked, the error label stays visible.
            for (int row = 1; row < fg_PickFacility.Rows.Count; row++)
            {
                // A null or non-bool cell counts as unchecked.
                if (fg_PickFacility.Rows[row]["Select"] is true)
                {
                    lbl_PickFacilityError.Visible = false;
                    gb_PickFacility.Visible = false;
                    return;
                }
            }
            lbl_PickFacilityError.Visible = true;
        }

        private void btn_Finish_Click(object sender, EventArgs e)
        {
            if (gcb_DefaultFacility.Visible)
            {
                int facility = gcb_DefaultFacility.GetSelected(eBsAdditions.QuestionMarked).OtoInt();
                // An unchanged QuestionMarked selection stops Finish before anything is saved.
                if (facility == (int)eBsAdditions.QuestionMarked)
                {
                    err.SetError(gcb_DefaultFacility, "Please select the default Facility");
                    return;
                }
                m_DefaultFacility = facility;
            }
            // Progress advances once per new user and once per grid, so five grid steps follow the
            // users.
            FinishReset();
            m_LogP.rtbAdd("Saving Facility Administrator Accounts", false);
            foreach (UserDto user in m_NewUsers)
            {
                UserModel.InsertOrUpdate(user);
                FinishInc();
            }
            SaveRows<DeviceDto>(fg_Devices, "Devices", dto => DeviceModel.InsertOrUpdate(dto));
            SaveRows<UserDto>(fg_Users, "Users", dto => UserModel.InsertOrUpdate(dto));
            SaveRows<LocationDto>(fg_Locations, "Locations", dto => LocationModel.InsertOrUpdate(dto));
            SaveRows<PhysicianDto>(fg_Physicians, "Physicians", dto => PhysicianModel.InsertOrUpdate(dto));
            SaveRows<ClientDto>(fg_Clients, "User Stations", dto => ClientModel.InsertOrUpdate(dto));
            lbl_LogFile.Text = m_LogP.LogFile;
            gb_Finish.Visible = false;
            gb_MigrationDone.Visible = true;
        }

        private void SaveRows<T>(C1FlexGrid fg, string what, Action<T> save)
        {
            m_LogP.rtbAdd($"Saving {what}", false);
            for (int row = 1; row < fg.Rows.Count; row++)
            {
                // Each data row carries its DTO in the "object" column; a different type there
                // throws InvalidCastException.
                save((T)fg.Rows[row]["object"]);
            }
            FinishInc();
        }

        private void btn_Done_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
