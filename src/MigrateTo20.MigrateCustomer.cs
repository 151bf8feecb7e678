/*
 * Runs the customer migration when Continue is clicked. It first checks the customer selection,
 * the SyncServer port and the default facility, then stops services and fills the list of
 * applications to copy. A fixed chain of async steps then runs on a worker thread, and the chain
 * stops at the first step that returns false. The user is told whether the migration finished, and
 * the form closes only on success. SetCopyApps fills the shared m_CopyApps list, which is rebuilt
 * from scratch on each call.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BackUpMySqlDb;
using DirectoryClone;
using xEngine.Framework;
using xLab.Common;
using xLab.Types;

namespace MigrateToxLab20
{
    public partial class MigrateTo20:Form, IBackupCallBack, ICloneCallBack
    {
        #region Updating
        // -----------------------------------------------------
        //      Migrate Customer
        // -----------------------------------------------------
        private async void btnContinue_Click(object sender, EventArgs e)
        {
            // The customer that needs to be updated
            if (cb_UpdateCustomer.SelectedIndex < 1)
            {
                // Rejects index 0 as well as -1 (no selection), so the first entry in the list can
                // never be used as a customer.
                MessageBox.Show("You must select a Customer to update!");
                return;
            }

            // Make sure there is a port number available for the FENVELIXSync service
            err.SetError(ntb_SyncServerPort, "");

            // The error was cleared on the line above, so fixing the value removes the old
            // warning. A null Value means the port box is empty.
            if (ntb_SyncServerPort.Value == null)
            {
                err.SetError(ntb_SyncServerPort, "A SyncServer port # is required");
                return;
            }

            // Make sure the user is okay with the facility list to recalculate
            if (m_DefaultFacility == null)
            {
                // This click migrates nothing: the facility picker is shown and the handler
                // returns, so Continue must be pressed again once m_DefaultFacility is set.
                gb_PickFacility.Visible = true;
                return;
            }

            // For stability, stop all TorsaLor services.
            btn_ConfirmationNext.Enabled = false;
            StopService();

            // Only the m_CopyApps side effect is needed here; the WpClientDefault.sql paths are
            // discarded.
            SetCopyApps(out _, out _);

            m_LogP.rtbAdd("STARTING AT: " + DateTime.Now.ToString(), false);

            // Captured by the lambda and read after the await; it becomes true only if every step
            // succeeds.
            bool completed = false;
            // Task.Run keeps the UI thread free while the steps run one after another. A step
            // returning false exits the lambda, so later steps never run and completed stays
            // false.
            await Task.Run(async () =>
            {
                //  The await operator is applied to a task in an asynchronous method to suspend the execution.
                //  the method can't continue until the awaited task is completed. 

                if (!await CopyApplications()) return;

                if (!await HandleProductionJson()) return;

                if (!await HandleWpDsJson()) return;

                if (!await RemoveTablesFromStatDatabase()) return;

                if (!await DropStatTables()) return;

                if (!await CreateSyncApiUrl()) return;

                if (!await RemoveObsoleteTables()) return;

                if (!await RunUpdateScripts()) return;

                if (!await ModifyPortNumbers()) return;

                if (!await UpdateReports()) return;

                if (!await UpdateSamplePdf()) return;

                if (!await RepairFacilityFunctions()) return;

                if (!await CreateInitialXdata()) return;

                if (!await UpdateTableEngines()) return;

                if (!await DoRecalculateOperator1()) return;

                if (!await DoRestoreDatabase20()) return;

                if (!await ApplyDataBaseFixes()) return;

                // Blocks the worker thread, not the UI, for one second between ApplyDataBaseFixes
                // and DoRecalculateOperatorId.
                Thread.Sleep(1000);

                if (!await DoRecalculateOperatorId()) return;

                if (!await DoRepairFacilityAutomation()) return;

                if (!await UpdateRunTicket()) return;

                if (!await UpdateAnalysis()) return;

                if (!await UpdatePatient()) return;

                if (!await HandleJobBatch()) return;

                if (!await HandlePrinterQue()) return;

                if (!await InterfaceDbUpdate()) return;

                if (!await Fix10960()) return;

                if (!await SetDefaultUserRoleMarker()) return;

                if (!await RenameInterfaceDbTables()) return;

                if (!await GetRedcapCredentials()) return;

                if (!await HandleRedCap()) return;

                if (!await UpdateInventory()) return;

                if (!await CreateFieldsTable()) return;

                if (!await DoRecalculateOperator()) return;

                if (!await CreateOfflineTable()) return;

                if (!await DropHl7LogTable()) return;

                if (!await Update_MoveSamples()) return;

                // This is the only step called on utilities rather than on this form; like the
                // others, it ends the chain when it returns false.
                if (!await utilities.Update_PatientTable_capitalize_names()) return;

                if (!await UpdateScanner()) return;

                if (!await migrateReports()) return;

                // Reached only when all the steps above have returned true.
                completed = true;
            });

            // The await resumes on the UI thread the handler started on, so the message boxes and
            // Close run there.
            if (!completed)
            {
                MessageBox.Show("The update has NOT been completed.  See the log for the step that failed.", "ERROR");
                return;
            }

            m_LogP.rtbAdd("ALL DONE AT: " + DateTime.Now.ToString(), false);

            MessageBox.Show("The update has been completed");

            // Set the update to be complete
            this.Close();

        }
        // Fills m_CopyApps and the WpClientDefault.sql paths; shared by Migrate and Migrate Customer.
        private void SetCopyApps(out string wpDefaultSource, out string wpDefaultDest)
        {
            // Cleared first so that repeated calls do not add duplicate copy entries.
            m_CopyApps.Clear();
            // The Copy Applications...

            // LIS Software
            string xLabSource = Path.Combine(m_Redistributables, "xLab", "xLab");
            string xLabDest = Path.Combine(m_TorsaLorProgramPath, "xLab", "bin");
            // xLab is the only application added conditionally, when ApplicationExists finds
            // xLab.exe in the destination; every other entry is always added.
            if (ApplicationExists(xLabDest, "xLab.exe"))
            {
                xCopyApps xLabApp = new xCopyApps
                {
                    SourcePath = xLabSource,
                    DestPath = xLabDest,
                };
                m_CopyApps.Add(xLabApp);
            }
            // QueryServer StandAlone Server
            string xQsServerSource = Path.Combine(m_Redistributables, "QueryServer", "QueryServer");
            // Sources repeat the folder name, e.g. m_Redistributables\QueryServer\QueryServer.
            // Program destinations go under m_TorsaLorProgramPath in a bin subfolder.
            string xQsServerDest = Path.Combine(m_TorsaLorProgramPath, "xQueryServer", "bin");
            xCopyApps xQsApp = new xCopyApps
            {
                SourcePath = xQsServerSource,
                DestPath = xQsServerDest,
            };
            m_CopyApps.Add(xQsApp);

            // xDataServer StandAlone Server
            string xDsServerSource = Path.Combine(m_Redistributables, "DataServer", "DataServer");
            string xDsServerDest = Path.Combine(m_TorsaLorProgramPath, "xDataServer", "bin");

            xCopyApps xDsApp = new xCopyApps
            {
                SourcePath = xDsServerSource,
                DestPath = xDsServerDest,
            };
            m_CopyApps.Add(xDsApp);

            // FENVELIXSync.exe -- FENVELIXSync Service to Install
            string xSyncServerSource = Path.Combine(m_Redistributables, "SyncServer", "SyncServer");
            string xSyncServerDest = Path.Combine(m_TorsaLorProgramPath, "SyncServer", "bin");
            xCopyApps xSyncServer = new xCopyApps
            {
                SourcePath = xSyncServerSource,
                DestPath = xSyncServerDest,
            };
            m_CopyApps.Add(xSyncServer);

            // WPDS Service to be installed...
            string xWpDsSource = Path.Combine(m_Redistributables, "WPDS", "WPDS");
            // Unlike the servers, WPDS is placed under m_ProgramDataPath, in WpDsPortal\app.
            string xWpDsDest = Path.Combine(m_ProgramDataPath, "WpDsPortal", "app");
            xCopyApps xWpDsApp = new xCopyApps
            {
                SourcePath = xWpDsSource,
                DestPath = xWpDsDest,
            };
            m_CopyApps.Add(xWpDsApp);

            // xEngine
            string xEngineSource = Path.Combine(m_Redistributables, "xEngine", "xEngine");
            string xEngineDest = Path.Combine(m_TorsaLorProgramPath, "xEngine", "bin");
            xCopyApps xEngineApp = new xCopyApps
            {
                SourcePath = xEngineSource,
                DestPath = xEngineDest
            };
            m_CopyApps.Add(xEngineApp);

            // xLab Help files
            string xEngineHelpSource = Path.Combine(m_Redistributables, "xLabHelp", "xLabHelp");
            // Help and the report templates below go to folders under m_ProgramDataPath, not to
            // the program folder.
            string xEngineHelpDest = Path.Combine(m_ProgramDataPath, "Help");
            xCopyApps xEngineHelpApp = new xCopyApps
            {
                SourcePath = xEngineHelpSource,
                DestPath = xEngineHelpDest
            };
            m_CopyApps.Add(xEngineHelpApp);

            // ---------------------- Copy the Report Template and libraries into the ProgramData -----------

            string xReportsSource = Path.Combine(m_Redistributables, "Reports", "Reports");
            string xReportsDest = Path.Combine(m_ProgramDataPath, "ReportCache");
            xCopyApps xReportsApp = new xCopyApps
            {
                SourcePath = xReportsSource,
                DestPath = xReportsDest
            };
            m_CopyApps.Add(xReportsApp);

            // Copy WpClientDefault.sql that will create the Webpane cient database scheme.
            wpDefaultSource = Path.Combine(m_Redistributables, "DbMigrationScripts", "DbMigrationScripts", "migrations", "v20.0.0", "Create", "WpClientDefault.sql");
            wpDefaultDest = Path.Combine(m_ProgramDataPath, "xPortalWeb", "WpClientDefault.sql");
        }
        #endregion
    }
}
