/*
 * Runs a one-way migration as a chain of steps, each of which must succeed before the next starts.
 * It checks disk space, replaces backup copies of the data and program directories, optionally
 * backs up the database, and converts the database to UTF-8. It then runs the pre-update, update
 * and portal scripts, copies applications and configuration, installs services and adds firewall
 * rules. Progress goes to m_LogP through InvokeIfRequired, so log and control updates run on the
 * UI thread. A failing step logs an error and returns early, so only a full run reaches the final
 * block that reveals btn_NextToDetail.
 */
using BackUpMySqlDb;
using DirectoryClone;
using Extensions;
using LoggingAndProgress;
using MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using xEngine.Framework;
using xLab.Enums;
using xWidgets;


namespace MigrateToxLab20
{
    public partial class MigrateTo20 : Form, IBackupCallBack, ICloneCallBack
    {
        /// <summary>
        /// Reports failure only through log messages and an early return, never through the
        /// returned Task. wpDefaultSource is copied over wpDefaultDest part-way through, after the
        /// update scripts have run.
        /// </summary>
        private async Task MigrateAsync(string wpDefaultSource, string wpDefaultDest)
        {
            // The progress bar shown here is hidden only by the final success block, so it stays
            // visible after any early return.
            this.InvokeIfRequired(code =>
            {
                Pb_Download.Visible = true;
                m_LogP.rtbAdd("Calculating Disk Space Requirements", tsm.Default);
            });
            // Disk space is checked before anything is deleted, so an insufficient-space result
            // leaves the existing backups untouched.
            if (!await CalculateDiskSpaceRequirements())
            {
                this.InvokeIfRequired(code => m_LogP.rtbAdd("Insufficient free disk space to perform the Migration", tsm.Error));
                return;
            }

            // Back up the data directory
            this.InvokeIfRequired(code => m_LogP.rtbAdd($"Removing Data Directory to {m_ProgramDataBackup}", false));
            // The old backup is deleted recursively so the clone starts from an empty target. The
            // previous backup is gone even if the clone below then fails.
            if (Directory.Exists(m_ProgramDataBackup))
            {
                Directory.Delete(m_ProgramDataBackup, true);
            }
            this.InvokeIfRequired(code => m_LogP.rtbAdd($"Copying the TorsaLor Data Directory to {m_ProgramDataBackup}", false));
            if (!await CloneDirectory.CloneDirAsync(m_ProgramDataPath, m_ProgramDataBackup, stateChanged))
            {
                // Unlike the other failures, this one writes straight to rtb_Progress through
                // tsm.rtbAdd instead of going through m_LogP and InvokeIfRequired.
                tsm.rtbAdd(rtb_Progress, $"Failed Copying the TorsaLor Data Directory to {m_ProgramDataBackup}", tsm.Error, true);
                return;
            }

            // Back up the program directory
            this.InvokeIfRequired(code => m_LogP.rtbAdd($"Removing Data Directory to {m_ProgramFilesBackup}", false));
            if (Directory.Exists(m_ProgramFilesBackup))
            {
                Directory.Delete(m_ProgramFilesBackup, true);
            }
            this.InvokeIfRequired(code => m_LogP.rtbAdd($"Copying the TorsaLor Program Directory to {m_ProgramFilesBackup}", tsm.Default));
            // Only the TorsaLor subfolder of m_ProgramFilesPath is cloned, and it is placed
            // directly into m_ProgramFilesBackup.
            if (!await CloneDirectory.CloneDirAsync(Path.Combine(m_ProgramFilesPath, "TorsaLor"), m_ProgramFilesBackup, stateChanged))
            {
                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Failed Copying the TorsaLor Program Directory to {m_ProgramFilesBackup}", tsm.Error));
                return;
            }

            // Back up the database
            if (ckb_Backup.Checked)
            {
                this.InvokeIfRequired(code => m_LogP.rtbAdd("Backing up Database", tsm.Default));
                // The database backup is written into m_ProgramDataBackup, which was just
                // recreated, so it sits alongside the cloned data directory.
                DbBackupResp backupResp = await DbBackup(m_DbRootCn, m_ProgramDataBackup);
                if (!backupResp.Success)
                {
                    this.InvokeIfRequired(code => m_LogP.rtbAdd("Failed to backup database", tsm.Error));
                    return;
                }
            }

            // Convert the database to Utf8
            string utf8Script = await CreateUtf8Script(string.Format("server=127.0.0.1;port={0};uid= xLab;pwd=<db-password>;database=xLab", m_MySqlPortI));
            // An empty or whitespace script ends the migration here without any log entry.
            if (string.IsNullOrWhiteSpace(utf8Script))
            {
                return;
            }
            this.InvokeIfRequired(code => m_LogP.rtbAdd("Updating DataBase to Utf8", tsm.Default));
            // The form itself is passed as the IBackupCallBack. This single BackUp instance runs
            // the UTF-8 script and is reused for every later update and portal script.
            BackUp backUp = new BackUp(this, true);
            bool utf8Updated = await backUp.RunScriptDb("xlab", utf8Script);
            // Built with the same format string as the one given to CreateUtf8Script, and used
            // afterwards for RunPre20Update.
            string connectionString = string.Format("server=127.0.0.1;port={0};uid= xLab;pwd=<db-password>;database=xLab", m_MySqlPortI);
            if (!utf8Updated)
            {
                this.InvokeIfRequired(code => m_LogP.rtbAdd("Utf8 Update Failed", tsm.Error));
                return;
            }

            this.InvokeIfRequired(code => m_LogP.rtbAdd("Running Pre20Update", tsm.Default));
            if (!await RunPre20Update(connectionString))
            {
                this.InvokeIfRequired(code => m_LogP.rtbAdd("Failed Pre20Update", tsm.Error));
                return;
            }

            // Update scripts: xlab- scripts first, then the rest
            string cust = string.Empty;
            // Because cust is empty, Path.Combine returns m_UpdateScriptsPath unchanged. A false
            // result ends the migration without a message from this method.
            if (!await RunScriptsIn(Path.Combine(m_UpdateScriptsPath, cust), backUp))
            {
                return;
            }

            this.InvokeIfRequired(code => m_LogP.rtbAdd("Updating Wp Default Script", false));
            // The destination's parent folder is created when missing, because File.Copy does not
            // create directories. The true argument lets an existing file be overwritten.
            if (!Directory.Exists(Path.GetDirectoryName(wpDefaultDest)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(wpDefaultDest));
            }
            File.Copy(wpDefaultSource, wpDefaultDest, true);

            // Portal scripts are selected by a substring match on the file path. Any file in
            // WepPortalScripts that matches neither name is skipped.
            if (m_HasPortal)
            {
                List<string> portalScripts = GetUpdateScripts(Path.Combine(m_UpdateScriptsPath, cust, "WepPortalScripts"));
                foreach (string script in portalScripts)
                {
                    // This script runs once, against the xlab database only.
                    if (script.Contains("20041901.sql"))
                    {
                        this.InvokeIfRequired(code => m_LogP.rtbAdd($"Running {script}", false));
                        if (!await backUp.RunScriptDb("xlab", script))
                        {
                            return;
                        }
                    }
                    else if (script.Contains("C-2020-09-22-1.sql"))
                    {
                        // This script runs once per entry in m_ClientDbs. If one database fails,
                        // the method stops and the databases already processed keep their changes.
                        foreach (string clientDb in m_ClientDbs)
                        {
                            this.InvokeIfRequired(code => m_LogP.rtbAdd($"Running {script}", false));
                            if (!await backUp.RunScriptDb(clientDb, script))
                            {
                                return;
                            }
                        }
                    }
                }
            }

            // The confirmation and next buttons are kept unusable while the remaining install
            // steps run.
            this.InvokeIfRequired(code =>
            {
                btn_ConfirmationNext.Enabled = false;
                btn_NextToDetail.Visible = false;
            });

                // Each helper returns false to stop the migration and does its own logging, since
                // no message is written here.
                if (!await CopyApplications()) return;
                if (!await HandleProductionJson()) return;
                if (!await HandleWpDsJson()) return;

                this.InvokeIfRequired(code => m_LogP.rtbAdd("Checking Query Server", false));
                string queryServerExe = Path.Combine(m_TorsaLorProgramPath, "xQueryServer", "bin", "QueryServer.exe");
                // Install Services
                try
                {
                    // The service is installed only when it is absent, but StartService is called
                    // in both cases.
                    if (!ServiceInstaller.ServiceIsInstalled("QueryServer"))
                    {
                        this.InvokeIfRequired(code => m_LogP.rtbAdd("Installing QueryServer Service", false));
                        ServiceInstaller.Install("QueryServer", "FENVELIX-QueryServer", queryServerExe, "", false);
                    }
                    this.InvokeIfRequired(code => m_LogP.rtbAdd("Starting QueryServer Service", false));
                    ServiceInstaller.StartService("QueryServer");

                    this.InvokeIfRequired(code => m_LogP.rtbAdd("Installing WPDS", false));

                    // The WPDS executable path is a fixed literal and is not derived from
                    // m_ProgramDataPath.
                    string wpDSExe = Path.Combine(@"C:\ProgramData\TorsaLor\WpDsPortal\app", @"WPDS.exe");
                    if (!ServiceInstaller.ServiceIsInstalled("WPDS"))
                    {
                        ServiceInstaller.Install(m_wpdsService, m_wpdsServiceName, wpDSExe, null, false);
                        this.InvokeIfRequired(code => m_LogP.rtbAdd("Service successfully installed and started", false));
                    }

                    this.InvokeIfRequired(code => m_LogP.rtbAdd("Installing SyncService Service", false));

                    InstallSyncServer();
                }
                catch (ApplicationException ex)
                {
                    this.InvokeIfRequired(code => m_LogP.rtbAdd($"Startup Error: {ex.Message}", true));
                    return;
                }
                catch (Exception ex)
                {
                    this.InvokeIfRequired(code => m_LogP.rtbAdd($"Exception Error: {ex.Message}", true));
                    return;
                }
                // Add Firewall Rules
                var firewallSuccess = true;
                // All three firewall rules are attempted even when an earlier one fails.
                // firewallSuccess records any failure so that every problem is logged before the
                // migration stops.
                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Creating Portal DataServer Https Firewall Rule for Port {m_wpdsHttpPort}", false));

                if (!AddFirewallRule.AddFireWallRule(m_wpdsHttpPort, "PortalDataServerHttp"))
                {
                    this.InvokeIfRequired(code =>
                    {
                        m_LogP.rtbAdd($"Failed to add Firewall Rule for Port {m_wpdsHttpPort}", true);
                        m_LogP.rtbAdd("You will need to manually add the FilreWall Rule", true);
                    });
                    firewallSuccess = false;
                }
                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Creating Portal DataServer Socket Server Firewall Rule for Port {m_wpdsSocketPort}", false));

                if (!AddFirewallRule.AddFireWallRule(m_wpdsSocketPort, "PortalDataServerSocket"))
                {
                    this.InvokeIfRequired(code =>
                    {
                        m_LogP.rtbAdd($"Failed to add Firewall Rule for Port {m_wpdsSocketPort}", true);
                        m_LogP.rtbAdd("You will need to manually add the FilreWall Rule", true);
                    });
                    firewallSuccess = false;
                }
                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Creating Firewall Rule for Query Server Port {m_QsPortNumber}", false));

                if (!AddFirewallRule.AddFireWallRule(m_QsPortNumber, "xQueryServer"))
                {
                    this.InvokeIfRequired(code =>
                    {
                        m_LogP.rtbAdd($"Failed to add Firewall Rule for Port {m_QsPortNumber}", true);
                        m_LogP.rtbAdd("You will need to manually add the Firewall Rule", true);
                    });
                    firewallSuccess = false;
                }
                // If any rule failed, the run stops here, so CreateInitialXdata runs only when all
                // three rules were added.
                if (!firewallSuccess)
                {
                    return;
                }

                if (!await CreateInitialXdata()) return;


                // Reached only when every step has succeeded. It swaps the buttons so the user can
                // move on to the next page.
                this.InvokeIfRequired(code =>
                {
                    m_LogP.rtbAdd("CLICK NEXT", false);
                    btn_NextToDetail.Visible = true;
                    Pb_Download.Visible = false;
                    btn_ConfirmationNext.Visible = false;
                });
        }
    }
}
