/*
 * Holds the SQL and file steps that the Migrate Customer run performs on the form. Most steps go
 * through RunStep, which logs the step name, opens a MySqlClientProxy, runs the work, disposes the
 * proxy and returns an already-completed Task<bool>: true on success, or false after logging the
 * exception message. The other steps (file copies, JSON settings, update scripts and the initial
 * xdataserver records) use their own try/catch and log in the same way. GetRedcapCredentials fills
 * two fields that HandleRedCap reads, so it has to run first. Reads of form controls go through
 * InvokeIfRequired, so the steps can run off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using BackUpMySqlDb;
using DirectoryClone;
using Extensions;
using MySqlClient;
using xEngine.Framework;
using xLab.Common;

namespace MigrateToxLab20
{
    // The steps of "Migrate Customer" (btnContinue_Click); each logs, works, and returns false after logging a failure.
    public partial class MigrateTo20 : Form, IBackupCallBack, ICloneCallBack
    {
        /// <summary>
        /// Shared insert for xdataserver rows, used by InsertXdataServer and CreateInitialXdata.
        /// All six parameters must be bound before Insert is called.
        /// </summary>
        private const string XdsInsert = @"
INSERT INTO xDataServer
SET
    xds_guid = @Guid,
    xds_ip = @URL,
    xds_port = @Port,
    xds_dtcreated = @DtCreated,
    xds_name = @Name,
    xds_tls = @Tls";

        /// <summary>
        /// Set by GetRedcapCredentials and read by HandleRedCap. A null scalar is stored as an
        /// empty string, and an empty URL makes HandleRedCap skip its work.
        /// </summary>
        private string m_RedcapUrl = string.Empty;
        private string m_RedcapToken = string.Empty;

        /// <summary>
        /// Runs synchronously; the returned Task has already finished. The proxy exists only for
        /// this one call, so statements in one step share a connection, but separate steps do not.
        /// </summary>
        private Task<bool> RunStep(string what, Action<MySqlClientProxy> work)
        {
            // Logged before the work, so the pane shows which step was running if it throws.
            this.InvokeIfRequired(code => m_LogP.rtbAdd(what, false));
            try
            {
                // The using disposes the proxy whether the work returns normally or throws into
                // the catch below.
                using (var mcp = new MySqlClientProxy())
                {
                    work(mcp);
                }
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                // The message that the catch logs carries the step name plus the exception text,
                // and it passes true, as every failure line in this file does.
                this.InvokeIfRequired(code => m_LogP.rtbAdd($"{what} FAILED: {ex.Message}", true));
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Reads the control on the UI thread into a captured local. If the result is null,
        /// ToString() at the call sites gives an empty string. For example, 5000 is written as
        /// "5000".
        /// </summary>
        private int? SyncServerPort()
        {
            int? port = null;
            this.InvokeIfRequired(code => port = ntb_SyncServerPort.Value);
            return port;
        }

        /// <summary>
        /// Drops, one at a time, each base table of the schema that matches the where fragment.
        /// Views are excluded. The fragment is pasted in verbatim, and the parentheses keep an OR
        /// inside it from escaping the TABLE_SCHEMA test.
        /// </summary>
        private static void DropTables(MySqlClientProxy mcp, string schema, string where)
        {
            var dt = mcp.DtQuery($"SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = '{schema}' AND TABLE_TYPE = 'BASE TABLE' AND ({where})");
            foreach (DataRow dr in dt.Rows)
                mcp.NonQuery($"DROP TABLE `{schema}`.`{dr.ToDbString("TABLE_NAME")}`");
        }

        /// <summary>
        /// Alters the table only when information_schema has no such column, so a second run finds
        /// the column and does nothing.
        /// </summary>
        private static void AddColumnIfMissing(MySqlClientProxy mcp, string schema, string table, string column, string type)
        {
            if (mcp.GetScalarInt($"SELECT COUNT(*) FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = '{schema}' AND TABLE_NAME = '{table}' AND COLUMN_NAME = '{column}'") == 0)
                mcp.NonQuery($"ALTER TABLE `{schema}`.`{table}` ADD COLUMN `{column}` {type}");
        }

        /// <summary>
        /// Only rows whose column is NULL get m_DefaultFacility; rows that already have a facility
        /// keep it. The table name is pasted verbatim, so callers may pass a schema-qualified,
        /// backticked name.
        /// </summary>
        private void SetDefaultFacility(MySqlClientProxy mcp, string table, string column)
        {
            mcp.ClearParameters();
            mcp.SetAndAdd("@Facility", m_DefaultFacility, mcp);
            mcp.NonQuery($"UPDATE {table} SET {column} = @Facility WHERE {column} IS NULL");
        }

        /// <summary>
        /// Upsert: inserts the row, or, when the insert hits an existing key, overwrites value and
        /// lastmodified.
        /// </summary>
        private static void SetParamSys(MySqlClientProxy mcp, string type, string key, string value)
        {
            mcp.ClearParameters();
            mcp.SetAndAdd("@Type", type, mcp);
            mcp.SetAndAdd("@Key", key, mcp);
            mcp.SetAndAdd("@Value", value, mcp);
            mcp.NonQuery("INSERT INTO `paramsys` (`type`,`key`,`value`,lastmodified) VALUES (@Type,@Key,@Value,NOW()) ON DUPLICATE KEY UPDATE `value` = @Value, lastmodified = NOW()");
        }

        /// <summary>
        /// xds_dtcreated gets the local time at the moment of the call.
        /// </summary>
        private static void InsertXdataServer(MySqlClientProxy mcp, string guid, string url, string port, string name, bool tls)
        {
            mcp.ClearParameters();
            mcp.SetAndAdd("@Guid", guid, mcp);
            mcp.SetAndAdd("@URL", url, mcp);
            mcp.SetAndAdd("@Port", port, mcp);
            mcp.SetAndAdd("@DtCreated", DateTime.Now, mcp);
            mcp.SetAndAdd("@Name", name, mcp);
            mcp.SetAndAdd("@Tls", tls, mcp);
            mcp.Insert(XdsInsert);
        }

        /// <summary>
        /// Copies run in list order and stop at the first failure, so later apps are not copied. An
        /// empty list returns true.
        /// </summary>
        private async Task<bool> CopyApplications()
        {
            foreach (var app in m_CopyApps)
            {
                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Copying {app.DestPath}", false));
                if (!await CloneDirectory.CloneDirAsync(app.SourcePath, app.DestPath, stateChanged))
                {
                    this.InvokeIfRequired(code => m_LogP.rtbAdd($"Failed Copying {app.DestPath}", true));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Starts from m_wpdsHttpPort, but an existing file's HTTPS port wins, so rewriting the
        /// file keeps the site's port. For example, with no file and m_wpdsHttpPort 8443, the file
        /// is written with "8443". A read error returns false before anything is written.
        /// </summary>
        private async Task<bool> HandleProductionJson()
        {
            string httpsPort = m_wpdsHttpPort.ToString();
            try
            {
                if (File.Exists(m_WebPortal_json))
                {
                    CreateJson.Read(m_WebPortal_json);
                    httpsPort = CreateJson.GetHttpsPort();
                }
            }
            catch (Exception ex)
            {
                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Exception reading {m_WebPortal_json}: {ex.Message}", true));
                return false;
            }
            this.InvokeIfRequired(code => m_LogP.rtbAdd($"Creating or Updating {m_WebPortal_json}", false));
            if (!CreateJson.CreateProductionJson(m_WebPortal_json, httpsPort, null, null, null, false))
            {
                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Exception creating appsettings:{Environment.NewLine}{CreateJson.JsonError}", true));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same pattern as HandleProductionJson: the port_number of an existing file replaces
        /// m_wpdsSocketPort. A failed read or key lookup inside the try is logged and returns
        /// false.
        /// </summary>
        private async Task<bool> HandleWpDsJson()
        {
            string socketPort = m_wpdsSocketPort.ToString();
            try
            {
                if (File.Exists(m_wpds_Settings_json))
                {
                    CreateJson.Read(m_wpds_Settings_json);
                    socketPort = CreateJson.WpDsToDictionary()["port_number"];
                }
            }
            catch (Exception ex)
            {
                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Exception reading {m_wpds_Settings_json}: {ex.Message}", true));
                return false;
            }
            this.InvokeIfRequired(code => m_LogP.rtbAdd($"Creating or Updating {m_wpds_Settings_json}", false));
            if (!CreateJson.CreateWpDsSettings(m_wpds_Settings_json, socketPort))
            {
                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Exception creating appsettings:{Environment.NewLine}{CreateJson.JsonError}", true));
                return false;
            }
            return true;
        }

        /// <summary>
        /// The fragment "TRUE" matches every base table in the stat schema.
        /// </summary>
        private Task<bool> RemoveTablesFromStatDatabase() =>
            RunStep("Removing the tables of the stat database", mcp => DropTables(mcp, "stat", "TRUE"));

        /// <summary>
        /// The backslash makes the underscore literal in LIKE: stat_daily matches, but statistics
        /// does not.
        /// </summary>
        private Task<bool> DropStatTables() =>
            RunStep("Dropping the stat_ tables", mcp => DropTables(mcp, "xLab", "TABLE_NAME LIKE 'stat\\_%'"));

        /// <summary>
        /// Inserts only when no SYNC-API row exists, so a rerun adds no duplicate. The "B" format
        /// wraps the GUID in braces.
        /// </summary>
        private Task<bool> CreateSyncApiUrl() =>
            RunStep("Creating the SYNC-API xdataserver record", mcp =>
            {
                if (mcp.GetScalarInt("SELECT COUNT(*) FROM xdataserver WHERE xds_name = 'SYNC-API'") == 0)
                    InsertXdataServer(mcp, Guid.NewGuid().ToString("B"), GetLocalIPAddress(), SyncServerPort().ToString(), "SYNC-API", true);
            });

        /// <summary>
        /// For example, results_old and orders_bak are dropped. A name such as gold is kept because
        /// the underscore is required.
        /// </summary>
        private Task<bool> RemoveObsoleteTables() =>
            RunStep("Removing obsolete tables", mcp => DropTables(mcp, "xLab", "TABLE_NAME LIKE '%\\_old' OR TABLE_NAME LIKE '%\\_bak'"));

        // Runs the .sql scripts of a folder on xLab: xlab- scripts first, then the rest
        private async Task<bool> RunScriptsIn(string folder, BackUp backUp)
        {
            // The "xlab-" test is a substring match on the whole returned string, not only its
            // start. Both passes run against the "xlab" database in list order. The first failure
            // stops the run, and scripts that already ran stay applied.
            List<string> scripts = GetUpdateScripts(folder);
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
                    return false;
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
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The customer name is read from the combo box on the UI thread. With the name "SiteA",
        /// the scripts folder becomes m_UpdateScriptsPath\SiteA; an empty name leaves Path.Combine
        /// returning m_UpdateScriptsPath itself.
        /// </summary>
        private async Task<bool> RunUpdateScripts()
        {
            string customer = string.Empty;
            this.InvokeIfRequired(code => customer = cb_UpdateCustomer.Text);
            try
            {
                // Any exception thrown while the scripts are listed or run ends up in the catch
                // below.
                return await RunScriptsIn(Path.Combine(m_UpdateScriptsPath, customer), new BackUp(this, true));
            }
            catch (Exception ex)
            {
                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Running the update scripts of {customer} FAILED: {ex.Message}", true));
                return false;
            }
        }

        /// <summary>
        /// Writes five "ports" rows through the upsert. The SyncServer value is empty when the
        /// control yields null.
        /// </summary>
        private Task<bool> ModifyPortNumbers() =>
            RunStep("Modifying port numbers", mcp =>
            {
                SetParamSys(mcp, "ports", "QueryServer", m_QsPortNumber.ToString());
                SetParamSys(mcp, "ports", "DataServer", m_DsPort);
                SetParamSys(mcp, "ports", "WPDS", m_wpdsSocketPort.ToString());
                SetParamSys(mcp, "ports", "WPDS-HTTP", m_wpdsHttpPort.ToString());
                SetParamSys(mcp, "ports", "SyncServer", SyncServerPort().ToString());
            });

        /// <summary>
        /// The stored path is m_ProgramDataPath joined with ReportCache.
        /// </summary>
        private Task<bool> UpdateReports() =>
            RunStep("Updating the report path", mcp => SetParamSys(mcp, "system", "ReportPath", Path.Combine(m_ProgramDataPath, "ReportCache")));

        /// <summary>
        /// The type name is qualified because this method has the same name. RunStep supplies the
        /// logging and turns the object's exceptions into false.
        /// </summary>
        private Task<bool> UpdateSamplePdf() =>
            RunStep("Updating sample PDFs", mcp => new MigrateToxLab20.UpdateSamplePdf().SamplePdfUpdate());

        /// <summary>
        /// All five updates share one proxy. If one throws, the earlier tables stay updated and the
        /// later ones are not touched.
        /// </summary>
        private Task<bool> RepairFacilityFunctions() =>
            RunStep("Repairing facilities", mcp =>
            {
                SetDefaultFacility(mcp, "devices", "dev_facility");
                SetDefaultFacility(mcp, "users", "facility");
                SetDefaultFacility(mcp, "locations", "loc_facility");
                SetDefaultFacility(mcp, "physicians", "doc_facility");
                SetDefaultFacility(mcp, "xclient", "xclient_facility");
            });

        /// <summary>
        /// Renames the old data-server row to XLABDS, adds XLABDB, WPDS and WPDS-API rows, adds two
        /// users, records a workstation license count and sets the xoets tab. Statements are sent
        /// one by one, so a failure partway logs and returns false after the statements before it
        /// were already sent.
        /// </summary>
        private async Task<bool> CreateInitialXdata()
        {
            try
            {
                using (MySqlClientProxy mcp = new MySqlClientProxy())
                {
                string qry;

                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Reading old xdataserver record to obtain url and update name", false));

                // m_DsPort is compared as a quoted string.
                qry = $@"
SELECT
    *
FROM
    xdataserver
WHERE
    xds_port = '{m_DsPort}'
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
                // Needs at least one row on m_DsPort; with none, the indexing throws and the catch
                // reports the failure.
                mcp.SetAndAdd("@ID", dtxDataServer.Rows[0].ToInt("xds_id", true), mcp);
                mcp.Update(qry);

                // The "D" format has hyphens but no braces, unlike the "B" GUIDs used for the
                // other rows.
                string myGuid = Guid.NewGuid().ToString("D");

                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Creating xdataserver record for the DataBase", false));

                // qry is reused for three inserts. Each insert clears and rebinds all six
                // parameters first.
                qry = XdsInsert;
                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Inserting new xdataserver record for the DataBase", false));
                mcp.ClearParameters();
                mcp.SetAndAdd("@Guid", myGuid, mcp);
                // The URL is copied from the old row, so the new record points at the same host.
                mcp.SetAndAdd("@URL", dtxDataServer.Rows[0].ToDbString("xds_ip"), mcp);
                mcp.SetAndAdd("@Port", m_MySqlPortI.ToString(), mcp);
                mcp.SetAndAdd("@DtCreated", DateTime.Now, mcp);
                mcp.SetAndAdd("@Name", "XLABDB", mcp);
                mcp.SetAndAdd("@Tls", false, mcp);
                this.InvokeIfRequired(code => mcp.DmpCmds());
                mcp.Insert(qry);

                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Inserting new WPDS Records", false));
                mcp.ClearParameters();
                mcp.SetAndAdd("@Guid", Guid.NewGuid().ToString("B"), mcp);
                mcp.SetAndAdd("@URL", dtxDataServer.Rows[0].ToDbString("xds_ip"), mcp);
                mcp.SetAndAdd("@Port", m_wpdsSocketPort.ToString(), mcp);
                mcp.SetAndAdd("@DtCreated", DateTime.Now, mcp);
                mcp.SetAndAdd("@Name", "WPDS", mcp);
                mcp.SetAndAdd("@Tls", true, mcp);
                this.InvokeIfRequired(code => mcp.DmpCmds());
                mcp.Insert(qry);

                mcp.ClearParameters();
                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Inserting new WPDS-API Records", false));
                mcp.SetAndAdd("@Guid", Guid.NewGuid().ToString("B"), mcp);
                // URL and port for this row are literals rather than values taken from the form.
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

                // mid becomes ustartup for both users inserted below.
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

                // The two users differ only in name, login, ucode and uDNU (true here, false for
                // the second).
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

                // The support user uses the same column list as the DataServer user, with uDNU set
                // to false.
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
                // The license count equals the xclient rows present now. For example, 12
                // workstations store 12.
                int iCount = mcp.GetScalarInt(qry2);

                mcp.ClearParameters();
                mcp.SetAndAdd("@Count", iCount, mcp);
                mcp.Insert(qry);

                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Updating xoets tabs", false));

                // There is no WHERE clause, so every xoets row gets tab 1.
                qry = @"
UPDATE
    `xoets`
SET
    `xoe_tab` = 1";
                mcp.Update(qry);
                }
            }
            catch (Exception ex)
            {
                this.InvokeIfRequired(code => m_LogP.rtbAdd($"Creating the v20 records FAILED: {ex.Message}", true));
                return false;
            }
            return true;
        }

        /// <summary>
        /// The ENGINE != 'InnoDB' test also leaves out rows whose ENGINE is NULL.
        /// </summary>
        private Task<bool> UpdateTableEngines() =>
            RunStep("Updating table engines to InnoDB", mcp =>
            {
                var dt = mcp.DtQuery("SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = 'xLab' AND TABLE_TYPE != 'VIEW' AND ENGINE != 'InnoDB'");
                foreach (DataRow dr in dt.Rows)
                    mcp.NonQuery($"ALTER TABLE `{dr.ToDbString("TABLE_NAME")}` ENGINE=InnoDB");
            });

        /// <summary>
        /// Must run before DoRecalculateOperatorId, which writes this column.
        /// </summary>
        private Task<bool> DoRecalculateOperator1() =>
            RunStep("Adding results.r_operatorid", mcp => AddColumnIfMissing(mcp, "xLab", "results", "r_operatorid", "INT NULL"));

        /// <summary>
        /// Appends a row, so each run adds another 20.0.0 version entry.
        /// </summary>
        private Task<bool> DoRestoreDatabase20() =>
            RunStep("Setting the database version to 20.0", mcp => mcp.Insert("INSERT INTO versions (ver_major, ver_minor, ver_build, ver_dt) VALUES (20, 0, 0, NOW())"));

        private async Task<bool> ApplyDataBaseFixes()
        {
            // The application config must hold a connection string named xLab.
            return await RunPre20Update(ConfigurationManager.ConnectionStrings["xLab"].ConnectionString);
        }

        /// <summary>
        /// The inner join leaves results unchanged when no user's ucode equals r_operator.
        /// </summary>
        private Task<bool> DoRecalculateOperatorId() =>
            RunStep("Recalculating operator ids", mcp => mcp.NonQuery("UPDATE results r JOIN users u ON u.ucode = r.r_operator SET r.r_operatorid = u.UID"));

        private Task<bool> DoRepairFacilityAutomation() =>
            RunStep("Repairing automation facilities", mcp => SetDefaultFacility(mcp, "automation", "au_facility"));

        /// <summary>
        /// A ticket takes its device's facility. Tickets with no matching device, or whose device
        /// has no facility, stay NULL.
        /// </summary>
        private Task<bool> UpdateRunTicket() =>
            RunStep("Updating run tickets", mcp => mcp.NonQuery("UPDATE runticket rt JOIN devices d ON d.dev_id = rt.rt_devid SET rt.rt_facility = d.dev_facility WHERE rt.rt_facility IS NULL"));

        private Task<bool> UpdateAnalysis() =>
            RunStep("Updating reference ranges", mcp =>
            {
                // Cleared first so a second run does not insert the ranges from an earlier run
                // again. The loop then inserts whatever InitRR leaves in the list.
                m_UpdateRrList.Clear();
                InitRR(mcp.DtQuery("SELECT rr.*, rs.rs_id FROM refrngnum rr JOIN resultstatic rs ON rs.rs_id = rr.refrng_rsid WHERE rr.refrng_dev IS NULL"));
                foreach (var rr in m_UpdateRrList)
                {
                    mcp.ClearParameters();
                    mcp.Insert(SetReferenceRangeQuery(rr, mcp, "INSERT INTO refrngnum", true));
                }
            });

        private Task<bool> UpdatePatient() =>
            RunStep("Updating patient facilities", mcp => SetDefaultFacility(mcp, "patients", "pat_facility"));

        /// <summary>
        /// Deletes every queued job without any condition.
        /// </summary>
        private Task<bool> HandleJobBatch() =>
            RunStep("Removing queued jobs", mcp => mcp.Delete("DELETE FROM jobbatch"));

        /// <summary>
        /// Deletes every queued print without any condition.
        /// </summary>
        private Task<bool> HandlePrinterQue() =>
            RunStep("Removing queued prints", mcp => mcp.Delete("DELETE FROM printerque"));

        private Task<bool> InterfaceDbUpdate() =>
            RunStep("Updating the interface database", mcp =>
            {
                // Without an interface schema the lambda returns early, and the step still reports
                // true.
                if (mcp.GetScalarInt("SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = 'interface'") == 0)
                    return;
                // Uses the unprefixed name hl7messages, so this step has to run before
                // RenameInterfaceDbTables.
                AddColumnIfMissing(mcp, "interface", "hl7messages", "msg_facility", "INT NULL");
                SetDefaultFacility(mcp, "`interface`.`hl7messages`", "msg_facility");
            });

        /// <summary>
        /// Keeps the lowest xclient_id for each name. For example, ids 3, 7 and 9 named LAB1 delete
        /// 7 and 9 and keep 3.
        /// </summary>
        private Task<bool> Fix10960() =>
            RunStep("Removing duplicate workstations", mcp => mcp.Delete("DELETE x1 FROM xclient x1 JOIN xclient x2 ON x1.xclient_name = x2.xclient_name AND x1.xclient_id > x2.xclient_id"));

        private Task<bool> SetDefaultUserRoleMarker() =>
            RunStep("Setting the default user role", mcp => mcp.NonQuery("UPDATE users SET urole = 'user' WHERE urole IS NULL"));

        private Task<bool> RenameInterfaceDbTables() =>
            RunStep("Renaming the interface tables", mcp =>
            {
                // NOT LIKE 'if\_%' skips tables that already carry the prefix, so a rerun renames
                // nothing twice. For example, hl7messages becomes if_hl7messages.
                var dt = mcp.DtQuery("SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = 'interface' AND TABLE_NAME NOT LIKE 'if\\_%'");
                foreach (DataRow dr in dt.Rows)
                    mcp.NonQuery($"RENAME TABLE `interface`.`{dr.ToDbString("TABLE_NAME")}` TO `interface`.`if_{dr.ToDbString("TABLE_NAME")}`");
            });

        private Task<bool> GetRedcapCredentials() =>
            RunStep("Reading the REDCap credentials", mcp =>
            {
                m_RedcapUrl = mcp.GetScalarString("SELECT `value` FROM paramsys WHERE `type` = 'redcap' AND `key` = 'url'") ?? string.Empty;
                m_RedcapToken = mcp.GetScalarString("SELECT `value` FROM paramsys WHERE `type` = 'redcap' AND `key` = 'token'") ?? string.Empty;
            });

        private Task<bool> HandleRedCap() =>
            RunStep("Moving the REDCap credentials", mcp =>
            {
                // With no stored URL there is nothing to move.
                if (string.IsNullOrEmpty(m_RedcapUrl))
                    return;
                // The token goes into xds_guid and the URL into xds_ip, with an empty port. The
                // insert comes before the delete, so if it throws, the paramsys rows are left in
                // place.
                InsertXdataServer(mcp, m_RedcapToken, m_RedcapUrl, string.Empty, "REDCAP", true);
                mcp.Delete("DELETE FROM paramsys WHERE `type` = 'redcap'");
            });

        private Task<bool> UpdateInventory() =>
            RunStep("Updating inventory facilities", mcp => SetDefaultFacility(mcp, "inventory", "inv_facility"));

        /// <summary>
        /// IF NOT EXISTS leaves an existing table as it is, even if its columns differ.
        /// </summary>
        private Task<bool> CreateFieldsTable() =>
            RunStep("Creating the fields table", mcp => mcp.NonQuery("CREATE TABLE IF NOT EXISTS fields (fld_id INT AUTO_INCREMENT PRIMARY KEY, fld_table VARCHAR(64), fld_name VARCHAR(64), fld_caption VARCHAR(128))"));

        /// <summary>
        /// The reverse of DoRecalculateOperatorId. IFNULL makes both NULL and empty operators
        /// qualify: r_operatorid 5 gives r_operator the ucode of user 5.
        /// </summary>
        private Task<bool> DoRecalculateOperator() =>
            RunStep("Recalculating operators", mcp => mcp.NonQuery("UPDATE results r JOIN users u ON u.UID = r.r_operatorid SET r.r_operator = u.ucode WHERE IFNULL(r.r_operator, '') = ''"));

        private Task<bool> CreateOfflineTable() =>
            RunStep("Creating the offline table", mcp => mcp.NonQuery("CREATE TABLE IF NOT EXISTS offline (off_id INT AUTO_INCREMENT PRIMARY KEY, off_clientuid VARCHAR(64), off_data LONGTEXT, off_dt DATETIME)"));

        private Task<bool> DropHl7LogTable() =>
            RunStep("Dropping hl7log", mcp => mcp.NonQuery("DROP TABLE IF EXISTS hl7log"));

        private Task<bool> Update_MoveSamples() =>
            RunStep("Moving sample collection data", mcp =>
            {
                // The facility is set before FixOutLists runs on the UI thread.
                QSCommonEnv.Facility = m_DefaultFacility;
                this.InvokeIfRequired(code => FixOutLists());
            });

        private Task<bool> UpdateScanner() =>
            RunStep("Updating scanner results", mcp =>
            {
                // Every xrsars row with no device is passed to UpdateXrsars with the Scanner
                // device's id.
                int devid = mcp.GetScalarInt("SELECT dev_id FROM devices WHERE dev_name = 'Scanner'");
                foreach (DataRow dr in mcp.DtQuery("SELECT x_idx FROM xrsars WHERE x_devid IS NULL").Rows)
                    UpdateXrsars(dr, mcp, devid);
            });

        /// <summary>
        /// Only report rows whose accno matches a samplepdf key are removed.
        /// </summary>
        private Task<bool> migrateReports() =>
            RunStep("Removing sample reports stored as PDF files", mcp => mcp.Delete("DELETE sr FROM samplereports sr JOIN samplepdf sp ON sp.`key` = sr.accno"));
    }

    /// <summary>
    /// Runs without the form, so failures go to standard error instead of the log pane.
    /// </summary>
    internal static class utilities
    {
        public static Task<bool> Update_PatientTable_capitalize_names()
        {
            try
            {
                using (var mcp = new MySqlClientProxy())
                {
                    // Uppercases the first letter and lowercases the rest of both names for every
                    // patient. For example, "mCDONALD" becomes "Mcdonald". A NULL name stays NULL
                    // because CONCAT with NULL gives NULL.
                    mcp.NonQuery("UPDATE patients SET pat_fname = CONCAT(UPPER(LEFT(pat_fname, 1)), LOWER(SUBSTRING(pat_fname, 2))), pat_lname = CONCAT(UPPER(LEFT(pat_lname, 1)), LOWER(SUBSTRING(pat_lname, 2)))");
                }
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Capitalizing patient names FAILED: " + ex.Message);
                return Task.FromResult(false);
            }
        }
    }
}
