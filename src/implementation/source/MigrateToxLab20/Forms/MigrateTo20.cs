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
        private async Task MigrateAsync(string wpDefaultSource, string wpDefaultDest)
        {
            this.InvokeIfRequired(code =>
            {
                Pb_Download.Visible = true;
                m_LogP.rtbAdd("Calculating Disk Space Requirements", tsm.Default);
            });
            if (!await CalculateDiskSpaceRequirements())
            {
                this.InvokeIfRequired(code => m_LogP.rtbAdd("Insufficient free disk space to perform the Migration", tsm.Error));
                return;
            }

            // Back up the data directory
            this.InvokeIfRequired(code => m_LogP.rtbAdd($"Removing Data Directory to {m_ProgramDataBackup}", false));
            if (Directory.Exists(m_ProgramDataBackup))
            {
                Directory.Delete(m_ProgramDataBackup, true);
            }
            this.InvokeIfRequired(code => m_LogP.rtbAdd($"Copying the TorsaLor Data Directory to {m_ProgramDataBackup}", false));
            if (!await CloneDirectory.CloneDirAsync(m_ProgramDataPath, m_ProgramDataBackup, stateChanged))
            {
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
            if (!await CloneDirectory.CloneDirAsync(Path.Combine(m_ProgramFilesPath, "TorsaLor"), m_ProgramFilesBackup, stateChanged))
            {
                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Failed Copying the TorsaLor Program Directory to {m_ProgramFilesBackup}", tsm.Error));
                return;
            }

            // Back up the database
            if (ckb_Backup.Checked)
            {
                this.InvokeIfRequired(code => m_LogP.rtbAdd("Backing up Database", tsm.Default));
                DbBackupResp backupResp = await DbBackup(m_DbRootCn, m_ProgramDataBackup);
                if (!backupResp.Success)
                {
                    this.InvokeIfRequired(code => m_LogP.rtbAdd("Failed to backup database", tsm.Error));
                    return;
                }
            }

            // Convert the database to Utf8
            string utf8Script = await CreateUtf8Script(string.Format("server=127.0.0.1;port={0};uid= xLab;pwd=<db-password>;database=xLab", m_MySqlPortI));
            if (string.IsNullOrWhiteSpace(utf8Script))
            {
                return;
            }
            this.InvokeIfRequired(code => m_LogP.rtbAdd("Updating DataBase to Utf8", tsm.Default));
            BackUp backUp = new BackUp(this, true);
            bool utf8Updated = await backUp.RunScriptDb("xlab", utf8Script);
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
            List<string> scripts = GetUpdateScripts(Path.Combine(m_UpdateScriptsPath, cust));
            foreach (string script in scripts)
            {
                if (!script.Contains("xlab-"))
                {
                    continue;
                }
                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Running {script}", false));
                if (!await backUp.RunScriptDb("xlab", script))
                {
                    this.InvokeIfRequired(code => m_LogP.rtbAdd($"Failed Running {script}", true));
                    return;
                }
            }
            foreach (string script in scripts)
            {
                if (script.Contains("xlab-"))
                {
                    continue;
                }
                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Running {script}", false));
                if (!await backUp.RunScriptDb("xlab", script))
                {
                    this.InvokeIfRequired(code => m_LogP.rtbAdd($"Failed Running {script}", true));
                    return;
                }
            }

            this.InvokeIfRequired(code => m_LogP.rtbAdd("Updating Wp Default Script", false));
            if (!Directory.Exists(Path.GetDirectoryName(wpDefaultDest)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(wpDefaultDest));
            }
            File.Copy(wpDefaultSource, wpDefaultDest, true);

            if (m_HasPortal)
            {
                List<string> portalScripts = GetUpdateScripts(Path.Combine(m_UpdateScriptsPath, cust, "WepPortalScripts"));
                foreach (string script in portalScripts)
                {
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

            this.InvokeIfRequired(code =>
            {
                btn_ConfirmationNext.Enabled = false;
                btn_NextToDetail.Visible = false;
            });

                foreach (var app in m_CopyApps)
                {
                    this.InvokeIfRequired(code => m_LogP.rtbAdd($"Copying {app.DestPath}", false));
                    if (!await CloneDirectory.CloneDirAsync(app.SourcePath, app.DestPath, stateChanged))
                    {
                        this.InvokeIfRequired(code => m_LogP.rtbAdd($"Failed Copying {app.DestPath}", true));
                        return;
                    }
                }
                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Creating or Updating {m_WebPortal_json}", false));
                if (!CreateJson.CreateProductionJson(m_WebPortal_json, m_wpdsHttpPort.ToString(), null, null, null, false))
                {
                    this.InvokeIfRequired(code => m_LogP.rtbAdd($"Exception creating appsettings:{Environment.NewLine}{CreateJson.JsonError}", true));
                    return;
                }
                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Creating or Updating {m_wbds_Settings_json}", false));
                if (!CreateJson.CreateWpDsSettings(m_wbds_Settings_json, m_wpdsSocketPort.ToString()))
                {
                    this.InvokeIfRequired(code => m_LogP.rtbAdd($"Exception creating appsettings:{Environment.NewLine}{CreateJson.JsonError}", true));
                    return;
                }

                this.InvokeIfRequired(code => m_LogP.rtbAdd("Checking Query Server", false));
                string queryServerExe = Path.Combine(m_TorsaLorProgramPath, "xQueryServer", "bin", "QueryServer.exe");
                // Install Services
                try
                {
                    if (!ServiceInstaller.ServiceIsInstalled("QueryServer"))
                    {
                        this.InvokeIfRequired(code => m_LogP.rtbAdd("Installing QueryServer Service", false));
                        ServiceInstaller.Install("QueryServer", "FENVELIX-QueryServer", queryServerExe, "", false);
                    }
                    this.InvokeIfRequired(code => m_LogP.rtbAdd("Starting QueryServer Service", false));
                    ServiceInstaller.StartService("QueryServer");

                    this.InvokeIfRequired(code => m_LogP.rtbAdd("Installing WPDS", false));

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
                if (!firewallSuccess)
                {
                    return;
                }

                using (MySqlClientProxy mcp = new MySqlClientProxy())
                {
                string qry;

                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Reading old xdataserver record to obtain url and update name", false));

                qry = $@"
SELECT
    *
FROM
    xdataserver
WHERE
    xds_port = '10000'
";

                DataTable dtxDataServer = mcp.DtQuery(qry);

                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Updating old xdataserver record name", false));

                qry = $@"
UPDATE
    xdataserver
SET
    xds_name = 'XLABDS'
WHERE
    xds_id = @ID";

                mcp.ClearParameters();
                mcp.SetAndAdd("@ID", dtxDataServer.Rows[0].ToInt("xds_id", true), mcp);
                mcp.Update(qry);

                string myGuid = Guid.NewGuid().ToString("D");

                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Creating xdataserver record for the DataBase", false));

                qry = @"
INSERT INTO xDataServer
SET
    xds_guid = @Guid,
    xds_ip = @URL,
    xds_port = @Port,
    xds_dtcreated = @DtCreated,
    xds_name = @Name,
    xds_tls = @Tls";
                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Inserting new xdataserver record for the DataBase", false));
                mcp.ClearParameters();
                mcp.SetAndAdd("@Guid", myGuid, mcp);
                mcp.SetAndAdd("@URL", dtxDataServer.Rows[0].ToDbString("xds_ip"), mcp);
                mcp.SetAndAdd("@Port", "3306", mcp);
                mcp.SetAndAdd("@DtCreated", DateTime.Now, mcp);
                mcp.SetAndAdd("@Name", "XLABDB", mcp);
                mcp.SetAndAdd("@Tls", false, mcp);
                this.InvokeIfRequired(code => mcp.DmpCmds());
                mcp.Insert(qry);

                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Inserting new WPDS Records", false));
                mcp.ClearParameters();
                mcp.SetAndAdd("@Guid", Guid.NewGuid().ToString("B"), mcp);
                mcp.SetAndAdd("@URL", dtxDataServer.Rows[0].ToDbString("xds_ip"), mcp);
                mcp.SetAndAdd("@Port", "10020", mcp);
                mcp.SetAndAdd("@DtCreated", DateTime.Now, mcp);
                mcp.SetAndAdd("@Name", "WPDS", mcp);
                mcp.SetAndAdd("@Tls", true, mcp);
                this.InvokeIfRequired(code => mcp.DmpCmds());
                mcp.Insert(qry);

                mcp.ClearParameters();
                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Inserting new WPDS-API Records", false));
                mcp.SetAndAdd("@Guid", Guid.NewGuid().ToString("B"), mcp);
                mcp.SetAndAdd("@URL", @"local.webportal.example", mcp);
                mcp.SetAndAdd("@Port", "9011", mcp);
                mcp.SetAndAdd("@DtCreated", DateTime.Now, mcp);
                mcp.SetAndAdd("@Name", "WPDS-API", mcp);
                mcp.SetAndAdd("@Tls", true, mcp);
                this.InvokeIfRequired(code => mcp.DmpCmds());
                mcp.Insert(qry);

                qry = @"
SELECT 
    m_id
FROM mainmenu
 WHERE
    m_Item = 'cOrderEntry'
";

                int mid = mcp.GetScalarInt(qry);

                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Inserting DataServer User", false));

                qry = @"
INSERT INTO
 users
SET
    UFname = @UFname,
    ULname = @ULname,
    ULogin = @ULogin,
    UPassword = @UPassword,
    UPermission = @UPermission,
    UType = @UType,
    USignPass = @USignPass,
    ucode = @Ucode,
    ugroup = @Ugroup,
    ustartup = @UStartup,
    clientUID = @ClientUid,
    lastmodified = @Lastmodified,
    uDNU = @UDNU";

                mcp.ClearParameters();
                mcp.SetAndAdd("@UFname", "DataServer", mcp);
                mcp.SetAndAdd("@ULname", "DataServer", mcp);
                mcp.SetAndAdd("@ULogin", "ds", mcp);
                mcp.SetAndAdd("@UPassword", "<DATASERVER_USER_PASSWORD>", mcp);
                mcp.SetAndAdd("@UPermission", 0, mcp);
                mcp.SetAndAdd("@UType", 4, mcp);
                mcp.SetAndAdd("@USignPass", "", mcp);
                mcp.SetAndAdd("@Ucode", "{DataServer}", mcp);
                mcp.SetAndAdd("@Ugroup", 4, mcp);
                mcp.SetAndAdd("@UStartup", mid, mcp);
                mcp.SetAndAdd("@ClientUid", "", mcp);
                mcp.SetAndAdd("@UDNU", true, mcp);
                mcp.SetAndAdd("@Lastmodified", DateTime.Now, mcp);
                this.InvokeIfRequired(code => mcp.DmpCmds());
                mcp.Insert(qry);

                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Inserting FENVELIX User", false));

                qry = @"
INSERT INTO
 users
SET
    UFname = @UFname,
    ULname = @ULname,
    ULogin = @ULogin,
    UPassword = @UPassword,
    UPermission = @UPermission,
    UType = @UType,
    USignPass = @USignPass,
    ucode = @Ucode,
    ugroup = @Ugroup,
    ustartup = @UStartup,
    clientUID = @ClientUid,
    lastmodified = @Lastmodified,
    uDNU = @UDNU";

                mcp.ClearParameters();
                mcp.SetAndAdd("@UFname", "FENVELIX", mcp);
                mcp.SetAndAdd("@ULname", "Support", mcp);
                mcp.SetAndAdd("@ULogin", "FENVELIX", mcp);
                mcp.SetAndAdd("@UPassword", "<SUPPORT_USER_PASSWORD>", mcp);
                mcp.SetAndAdd("@UPermission", 0, mcp);
                mcp.SetAndAdd("@UType", 4, mcp);
                mcp.SetAndAdd("@USignPass", "", mcp);
                mcp.SetAndAdd("@Ucode", "FENVELIX", mcp);
                mcp.SetAndAdd("@Ugroup", 4, mcp);
                mcp.SetAndAdd("@UStartup", mid, mcp);
                mcp.SetAndAdd("@ClientUid", "", mcp);
                mcp.SetAndAdd("@UDNU", false, mcp);
                mcp.SetAndAdd("@Lastmodified", DateTime.Now, mcp);
                this.InvokeIfRequired(code => mcp.DmpCmds());
                mcp.Insert(qry);

                qry = @"
INSERT INTO `paramsys`
(`type`,`key`,`value`,lastmodified)
VALUES ('workstation','licenses',@Count,NOW());";

                string qry2 = @"
SELECT
    Count(*)
FROM `xclient`
";
                int iCount = mcp.GetScalarInt(qry2);

                mcp.ClearParameters();
                mcp.SetAndAdd("@Count", iCount, mcp);
                mcp.Insert(qry);

                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Updating xoets tabs", false));

                qry = @"
UPDATE
    `xoets`
SET
    `xoe_tab` = 1";
                mcp.Update(qry);
                }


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
