/*
 * Rebuilds the output-list rows of every sample and its orders, and copies each sample's
 * collection data onto its orders and containers; it also holds small static helpers for the
 * migration form. FixOutLists reads all sample ids, then for each sample builds new sample-level
 * and order-level output items from the facility's output devices, the portal client tied to the
 * sample's order location, and its reference lab. Send times from the old rows are carried over
 * before those rows are deleted and the new ones inserted. Other helpers update an xrsars device,
 * stage reference ranges, check files and processes, and read version and facility data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using BackUpMySqlDb;
using DirectoryClone;
using LoggingAndProgress;
using MySql.Conn;
using MySqlClient;
using xEngine.Framework;
using xLab.Common;
using xLab.Enums;
using xWidgets;
namespace MigrateToxLab20 
{
    public partial class MigrateTo20 : Form, IBackupCallBack, ICloneCallBack
    {
        //Maintain Outlist items: needs to be called after all Samples do have set their Orders correctly.
        private void FixOutLists()
        {
            // One proxy serves every query in this method and is disposed when the method returns,
            // so parameters set for one command stay attached until ClearParameters is called.
            using var dbSQL = new MySqlClientProxy();
            var cmdText = @"
SELECT
    `s_id`
FROM
    `samples`
";
            // Only sample ids are read here; the row count sets the progress total and each full
            // sample is loaded later, one per row.
            var dt =dbSQL.DtQuery(cmdText);
            ItemReset(dt.Rows.Count, @"Updating sample Outlist");
            // This routine creates outlist items from Dto sets by a few rules that can be changed at any time:
            // All output devices listed by DeviceModel.ReadOutputDevices() have associated outlist item with given sample.
            // If the sample's order has a set order location (ie an external portal) a specific outlist item gets set for that affiliate.
            // If the sample's order does have a set referencelab an outlist item gets set for that affiliate.
            List<SoutListDto> CreateNewOutListItems(SampleDto sampleDto_)
            {
                // Local Function.
                var outPut = new List<SoutListDto>();
                // The device list is queried again on every call, so once for each sample.
                var devList = DeviceModel.ReadOutputDevices(QSCommonEnv.Facility, [
                    kvDeviceType.ePortal,
                    kvDeviceType.eReferenceLab,
                    kvDeviceType.ePrinter,
                    kvDeviceType.eSmtp,
                    kvDeviceType.eFax
                ]);
                foreach (var device in devList)
                {
                    // Keeps each device id to one item; if the query returns device 5 twice, only
                    // one item for device 5 is made.
                    if (outPut.Find(me =>me.so_devid == device.dev_id) != null) continue;
                    // A so_dt of DateTime.MinValue means no send time yet; a real time may be
                    // copied in later from the sample's old rows.
                    var itm = new SoutListDto
                    {
                        so_devid = device.dev_id,
                        so_dt = DateTime.MinValue,
                        so_outtype = OutType.eAuto,
                        so_rpttype = OutRptType.eAll,
                        so_sid = sampleDto_.s_id
                    };
                    outPut.Add(itm);
                }
                // If the sample have an associated order location defined then create output item
                var clientDto = PortalClientModel.Persistent.Find(c => c.location_id == sampleDto_.s_orderlocation);
                // The portal client is matched on the sample's order location, and its device on
                // dev_guid equal to the client's ClientUid; either lookup failing adds nothing.
                if (clientDto != null)
                {
                    var device = DeviceModel.Persistent.Find(d => d.dev_guid == clientDto.ClientUid);
                    // Only create a new output item if it does not already exist 
                    if (device != null && outPut.Find(me => me.so_devid == device.dev_id) == null)
                    {
                        var itm = new SoutListDto
                        {
                            so_devid = device.dev_id,
                            so_dt = DateTime.MinValue,
                            so_outtype = OutType.eAuto,
                            so_rpttype = OutRptType.eAll,
                            so_sid = sampleDto_.s_id
                        };
                        outPut.Add(itm);
                    }
                }
                // If the Sample's order have a ReferenceLab then create that item unless it exists
                if (!sampleDto_.s_referencelab.HasValue) return outPut;
                {
                    // A reference lab id with no matching lab, or whose device is already listed,
                    // returns the list unchanged.
                    var refLab = ReferenceLabModel.Persistent.Find(r => r.ref_idx == sampleDto_.s_referencelab);
                    // Only create a new output item if it does not already exist 
                    if (refLab == null || outPut.Find(me =>me.so_devid == refLab.ref_devid ) != null) return outPut;
                    // The reference lab's item uses the lab's ref_devid as its device.
                    var itm = new SoutListDto
                    {
                        so_devid = refLab.ref_devid,
                        so_dt = DateTime.MinValue,
                        so_outtype = OutType.eAuto,
                        so_rpttype = OutRptType.eAll,
                        so_sid = sampleDto_.s_id
                    };
                    outPut.Add(itm);
                }
            return outPut;
            }
            // This routine creates Order output list item sets by a few rules that may be changed at any time:
            // All output devices listed by DeviceModel.ReadOutputDevices() have associated outlist items.
            // If the sample's order have an associated portall location a specific output item gets set for that affiliate.
            // If the sample have a reference lab assigned an output item gets created to that affiliate.
            List<OOutListDto> CreateNewOoutList(SampleDto sampleDto_)
            {
                // Local function
                var oOutput = new List<OOutListDto>();
                // Items are built per order and deduplicated on the device and order id pair, so
                // the same device appears once for each order; 2 orders and 3 devices give 6 items
                // before the portal and lab checks.
                var orders = sampleDto_.SampleOrders;
                var devList = DeviceModel.ReadOutputDevices(QSCommonEnv.Facility, [
                    kvDeviceType.ePortal,
                    kvDeviceType.eReferenceLab,
                    kvDeviceType.ePrinter,
                    kvDeviceType.eSmtp,
                    kvDeviceType.eFax
                ]);
                foreach (var order in orders)
                {
                    foreach (var device in devList)
                    {
                        if (
                            oOutput.Find(
                                me => me.oo_devid == device.dev_id && me.oo_oid == order.o_id
                            ) != null) continue;
                        // Order-level items are created with OutType.eManual, while the
                        // sample-level items above use OutType.eAuto.
                        var itm = new OOutListDto
                        {
                            oo_oid = order.o_id,
                            oo_devid = device.dev_id,
                            oo_dt = DateTime.MinValue,
                            oo_outtype = OutType.eManual,
                            oo_rpttype = OutRptType.eAll,
                        };
                        oOutput.Add(itm);
                    }

                    // If the sample have an associated order location defined then create output item
                    if (sampleDto_.s_orderlocation.HasValue)
                    {
                        // The portal client and its device are looked up again for every order, so
                        // each order gets its own portal item.
                        var clientDto =
                            PortalClientModel.Persistent.Find(c => c.location_id == sampleDto_.s_orderlocation);
                        if (clientDto != null)
                        {
                            var device = DeviceModel.Persistent.Find(d => d.dev_guid == clientDto.ClientUid);
                            // Only create a new output item if it does not already exist 
                            if (device != null && oOutput.Find(me => me.oo_devid == device.dev_id && me.oo_oid == order.o_id) ==
                                null)
                            {
                                var itmx = new OOutListDto
                                {
                                    oo_oid = order.o_id,
                                    oo_devid = device.dev_id,
                                    oo_dt = DateTime.MinValue,
                                    oo_outtype = OutType.eManual,
                                    oo_rpttype = OutRptType.eAll,
                                };
                                oOutput.Add(itmx);
                            }
                        }
                    }
                    // If the Sample's order have a ReferenceLab then create that item unless it exists
                    if (!sampleDto_.s_referencelab.HasValue) continue;
                    // The continue on a missing lab or an existing pair only skips the lab step,
                    // since it is the last step for the order.
                    var refLab = ReferenceLabModel.Persistent.Find(r => r.ref_idx == sampleDto_.s_referencelab);
                    if (refLab == null || oOutput.Find(me =>
                            me.oo_devid == refLab.ref_devid && me.oo_oid == order.o_id) != null) continue;
                    {
                        var itm = new OOutListDto
                        {
                            oo_oid = order.o_id,
                            oo_devid = refLab.ref_devid,
                            oo_dt = DateTime.MinValue,
                            oo_outtype = OutType.eManual,
                            oo_rpttype = OutRptType.eAll,
                        };
                        oOutput.Add(itm);
                    }
                }

                return oOutput;
            }

            // Holds the sample of the current row and is reassigned on every pass.
            SampleDto sampleDto = null;
            foreach (DataRow dr in dt.Rows)
            {
                // The loaded sample supplies the old soutList and ooutList rows and the
                // SampleOrders that the builders and the carry-over below read.
                sampleDto = SampleModel.Read(DataRowExtensions.ToInt(dr, @"s_id"));
                m_LogP.rtbAdd(@"Update Outlists for Sample: " + sampleDto.s_accno, false);
                var outList = CreateNewOutListItems(sampleDto);
                // Carry-over rule: one old row for the device gives its time, even MinValue;
                // several old rows give the first time that is set; none leaves MinValue. Old rows
                // at MinValue and a set time keep the set time.
                foreach (var itm in outList)
                {
                    var itm1 = itm;
                    var drs = sampleDto.soutList.FindAll(so =>so.so_devid == itm1.so_devid);
                    if (drs.Count == 1)
                    {
                        itm.so_dt = drs[0].so_dt;
                    } else if (drs.Count > 1)
                    {
                        var tf = drs.Find(so => so.so_dt != DateTime.MinValue);
                        if (tf != null) itm.so_dt = tf.so_dt;
                    }
                }

                // Delete out list for given sample from database
                cmdText = $@"
DELETE FROM `soutlist`
WHERE
    `so_sid` = {sampleDto.s_id}";
                // All sample output rows are deleted after the old times were copied from the
                // in-memory list, so doing the carry-over later would lose them.
                dbSQL.Delete(cmdText);
                // The new set replaces the deleted rows, one insert or update per item.
                foreach (var itm in outList) SoutListModel.InsertOrUpdate(itm);
                var oOutList = CreateNewOoutList(sampleDto);
                foreach (var itm in oOutList)
                {
                    // Order items take old times only from rows with the same device and the same
                    // order id, using the same rule as the sample items.
                    var drs = sampleDto.ooutList.FindAll(oo =>oo.oo_devid == itm.oo_devid && oo.oo_oid == itm.oo_oid);
                    switch (drs.Count)
                    {
                        case 1:
                            itm.oo_dt = drs[0].oo_dt;
                            break;
                        case > 1:
                        {
                            var tf = drs.Find(oo => oo.oo_dt != DateTime.MinValue);
                            if (tf != null) itm.oo_dt = tf.oo_dt;
                            break;
                        }
                    }
                }

                // Old order output rows are removed one at a time by oo_idx, taken from the list
                // loaded with the sample.
                foreach (var itm in sampleDto.ooutList)
                {
                    cmdText = $@"
DELETE FROM `ooutlist`
WHERE
    `oo_idx` = {itm.oo_idx}";
                    dbSQL.Delete(cmdText);
                }

                // Insert or update new order output list
                foreach (var itm in oOutList) OOutListModel.InserOrUpdate(itm);
                // The sample's collected flag, time and collector are written to every order of
                // the sample.
                cmdText = @"
UPDATE `orders`
SET
    `o_dtcollected` = @DTcollected,
    `o_collectedby` = @CollBy,
    `o_collected` = @Collected
WHERE
    `o_sid` = @SID";
                // Parameters from an earlier command would still sit on the shared proxy, so they
                // are cleared before this statement's four are added.
                dbSQL.ClearParameters();
                dbSQL.SetAndAdd(@"@SID", sampleDto.s_id, dbSQL);
                dbSQL.SetAndAdd(@"@Collected", sampleDto.s_collected, dbSQL);
                dbSQL.SetAndAdd(@"@DTcollected", sampleDto.s_dtcollected, dbSQL);
                dbSQL.SetAndAdd(@"@CollBy", sampleDto.s_bycollected, dbSQL);
                dbSQL.NonQuery(cmdText);
                // The same collection values are written to every container of the sample.
                cmdText = @"
UPDATE `container`
SET
    `cont_collected` = @Collected,
    `cont_dtcollected` = @DTcollected,
    `cont_bycollected` = @CollBy
WHERE
    `cont_sid` = @SID";
                dbSQL.ClearParameters();
                dbSQL.SetAndAdd(@"@SID", sampleDto.s_id, dbSQL);
                dbSQL.SetAndAdd(@"@Collected", sampleDto.s_collected, dbSQL);
                dbSQL.SetAndAdd(@"@DTcollected", sampleDto.s_dtcollected, dbSQL);
                dbSQL.SetAndAdd(@"@CollBy", sampleDto.s_bycollected, dbSQL);
                dbSQL.NonQuery(cmdText);
                // Progress moves one step per sample, matching the total set from the row count.
                ItemInc();
            }
        }

        public static void UpdateXrsars(DataRow dr, MySqlClientProxy dbSQL, int devid_)
        {
            dbSQL.ClearParameters();
            var cmdText = @"Update xrsars Set x_devid = @Devid Where x_idx = @IDX;";
            dbSQL.SetAndAdd("@Devid", devid_, dbSQL);
            dbSQL.SetAndAdd("@IDX", dr.ToInt(@"x_idx"), dbSQL);
            dbSQL.Update(cmdText);
        }

        /// <summary>
        /// Adds one UpdateRR per data row to the static m_UpdateRrList, each marked eInserted with
        /// refrng_dev of -3 and rsid taken from the rs_id column. The list is not cleared, so
        /// calling this twice adds the rows twice.
        /// </summary>
        public static void InitRR(DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
                m_UpdateRrList.Add(
                    new UpdateRR
                    {
                        refrng_agehigh = dr.ToInt(@"refrng_agehigh"),
                        refrng_agelow = dr.ToInt(@"refrng_agelow"),
                        refrng_criticalhigh = dr.ToDecimal(@"refrng_criticalhigh"),
                        refrng_criticallow = dr.ToDecimal(@"refrng_criticallow"),
                        refrng_high = dr.ToDecimal(@"refrng_high"),
                        refrng_id = dr.ToInt(@"refrng_id"),
                        refrng_low = dr.ToDecimal(@"refrng_low"),
                        refrng_rsid = dr.ToInt(@"rs_id"),
                        refrng_sex = dr.ToDbString(@"refrng_sex"),
                        refrng_species = dr.ToInt(@"refrng_species"),
                        refrng_dev = -3,
                        Status = eStatus.eInserted
                    }
                );
        }

        private static string SetReferenceRangeQuery(UpdateRR Dto, MySqlClientProxy dbSQL, string sQuery, bool fNew)
        {
            // Each SET value is the text SetAndAdd returns, and every call adds a parameter to
            // dbSQL, so the caller has to clear the parameters before building another statement.
            sQuery += " Set refrng_rsid = " + dbSQL.SetAndAdd("@Rsid", Dto.refrng_rsid, dbSQL);
            sQuery += ",refrng_criticallow = " + dbSQL.SetAndAdd("@CrLow", Dto.refrng_criticallow, dbSQL);
            sQuery += ",refrng_criticalhigh = " + dbSQL.SetAndAdd("@CrHi", Dto.refrng_criticalhigh, dbSQL);
            sQuery += ",refrng_sex = " + dbSQL.SetAndAdd("@Sex", Dto.refrng_sex, dbSQL);
            sQuery += ",refrng_agelow = " + dbSQL.SetAndAdd("@AgeLow", Dto.refrng_agelow, dbSQL);
            sQuery += ",refrng_agehigh = " + dbSQL.SetAndAdd("@AgeHi", Dto.refrng_agehigh, dbSQL);
            sQuery += ",refrng_low = " + dbSQL.SetAndAdd("@RRlow", Dto.refrng_low, dbSQL);
            sQuery += ",refrng_high = " + dbSQL.SetAndAdd("@RRhi", Dto.refrng_high, dbSQL);
            sQuery += ",refrng_species = " + dbSQL.SetAndAdd("@Species", Dto.refrng_species, dbSQL);
            sQuery += ",refrng_dev = " + dbSQL.SetAndAdd("@Devid", Dto.refrng_dev, dbSQL);
            // With fNew set the statement gets no WHERE clause; otherwise it is limited to the row
            // whose id is refrng_id.
            if (!fNew) sQuery += " Where refrng_id = " + dbSQL.SetAndAdd("@IDX", Dto.refrng_id, dbSQL);
            return sQuery;
        }

        public static string GetLocalIPAddress()
        {
            // Returns the first IPv4 address of the local host from the DNS lookup, in list order.
            var host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
            foreach (var ip in host.AddressList)
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    return ip.ToString();
            // Thrown when the host has only non-IPv4 addresses or none.
            throw new Exception("No network adapters with an IPv4 address in the system!");
        }

        public static bool ApplicationExists(string appfolder_, string appExe_)
        {
            // A null or empty folder or file name gives false without checking the disk.
            if (string.IsNullOrEmpty(appfolder_) || string.IsNullOrEmpty(appExe_)) return false;
            return System.IO.File.Exists(
                System.IO.Path.Combine(appfolder_, appExe_)
            );
        }

        public static bool IsProcessOpen(string name)
        {
            // GetProcessesByName matches the process name without its extension, so callers pass a
            // name like "app", not "app.exe".
            return System.Diagnostics.Process.GetProcessesByName(name).Length != 0;
        }

        private string[] GetVersionInfo()
        {
            // Stays "0", "0", "0" when the versions table is empty or the query fails.
            var verAry = new[] { "0", "0", "0" };
            try
            {
                // Sorted newest first on ver_dt, so row 0 holds the latest major, minor and build.
                var dt = MySqlCon.dtQuery(m_DbRootCn, "SELECT * FROM `xLab`.`versions` Order By ver_dt DESC");
                if (dt.Rows.Count == 0) return verAry;
                verAry[0] = dt.Rows[0].ToDbString(@"ver_major");
                verAry[1] = dt.Rows[0].ToDbString(@"ver_minor");
                verAry[2] = dt.Rows[0].ToDbString(@"ver_build");
            }
            catch (Exception e)
            {
                // A failed read is logged and the defaults, or any parts already read, are
                // returned instead of the exception going up.
                m_LogP.rtbAdd(@"Exception reading Versions Information: " + e.Message, false);
            }

            return verAry;
        }

        private string SetFacility(int? id_)
        {
            // Sets the updating facility Name. 
            if (!id_.HasValue) return FacilityDto.Select.fname;
            // When no id is given or no facility has that fid, the name of the FacilityDto.Select
            // placeholder is returned.
            var fDto = FacilityModel.Persistent.Find(p => p.fid == id_);
            return fDto == null ? FacilityDto.Select.fname : fDto.fname;
        }

        private GenericComboBoxEx GetFacilities()
        {
            var fsCb = new GenericComboBoxEx();
            int? nulVal = null;
            // The options are built with FacilityDto.Select as an extra entry and a null value, so
            // the box can show a select prompt.
            ModelBs.SetComboEx(
                fsCb,
                FacilityModel.MakeCbOptions(
                    nulVal,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    [
                        FacilityDto.Select
                    ]
                )
            );
            // The box starts on the null value with the select addition, so no facility is chosen
            // at first.
            fsCb.Set(nulVal, eBsAdditions.eSelect);
            return fsCb;
        }
    }
}
