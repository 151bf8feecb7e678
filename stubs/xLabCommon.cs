// Stand-in for the maker's xLab.Common library: the Dto classes and static models of the xLab tables the wizard
// reads and writes (through MySqlClientProxy), the cached "Persistent" lists and the combo-box option helpers.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MySqlClient;
using xEngine.Framework;
using xLab.Enums;
using xLab.Types;

namespace xLab.Common
{
    /// <summary>Reading and saving rows through MySqlClientProxy (one connection per call).</summary>
    internal static class Db
    {
        internal static List<T> Read<T>(string sql, Func<DataRow, T> map, params (string name, object value)[] ps)
        {
            using var db = new MySqlClientProxy();
            foreach (var p in ps) db.SetAndAdd(p.name, p.value, db);
            return db.DtQuery(sql).Rows.Cast<DataRow>().Select(map).ToList();
        }

        /// <summary>UPDATE the row whose key is <paramref name="key"/> (when &gt; 0 and present), else INSERT; returns the row's id.</summary>
        internal static int Save(string table, string keyCol, int? key, params (string col, object value)[] cols)
        {
            using var db = new MySqlClientProxy();
            string set = string.Join(", ", cols.Select(c => $"`{c.col}` = " + db.SetAndAdd("@" + c.col, c.value, db)));
            if (key > 0 && db.Update($"UPDATE `{table}` SET {set} WHERE `{keyCol}` = " + db.SetAndAdd("@key_", key, db)))
                return key.Value;
            return db.Insert($"INSERT INTO `{table}` SET {set}");
        }

        internal static DateTime? Date(DataRow dr, string col) =>
            dr.Table.Columns.Contains(col) && dr[col] is DateTime d ? d : (DateTime?)null;

        internal static int Id(DataRow dr, string col) => dr.ToInt(col) ?? 0;
    }

    public static class QSCommonEnv
    {
        /// <summary>The facility the current work is done for; null: all facilities.</summary>
        public static int? Facility;
    }

    public static class BuildPersistent
    {
        public static Dictionary<kvPersistent, Func<object>> s_ModelDict { get; set; } = new Dictionary<kvPersistent, Func<object>>();

        /// <summary>Registers each model's loader that s_ModelDict lacks, then runs every loader (reloads all Persistent lists).</summary>
        public static void ReadAllPersistent()
        {
            var d = s_ModelDict ??= new Dictionary<kvPersistent, Func<object>>();
            void Reg(kvPersistent k, Func<object> load) { if (!d.ContainsKey(k)) d[k] = load; }
            Reg(kvPersistent.eFacility, () => FacilityModel.Persistent = FacilityModel.ReadAll());
            Reg(kvPersistent.eDevice, () => DeviceModel.Persistent = DeviceModel.ReadAll());
            Reg(kvPersistent.eUser, () => UserModel.Persistent = UserModel.ReadAll());
            Reg(kvPersistent.eLocation, () => LocationModel.Persistent = LocationModel.ReadAll());
            Reg(kvPersistent.ePhysician, () => PhysicianModel.Persistent = PhysicianModel.ReadAll());
            Reg(kvPersistent.eClient, () => ClientModel.Persistent = ClientModel.ReadAll());
            Reg(kvPersistent.ePortalClient, () => PortalClientModel.Persistent = PortalClientModel.ReadAll());
            Reg(kvPersistent.eReferenceLab, () => ReferenceLabModel.Persistent = ReferenceLabModel.ReadAll());
            foreach (var load in d.Values.ToList()) load();
        }
    }

    public static class ModelBs
    {
        public static void SetComboEx(xWidgets.GenericComboBoxEx cb, List<KeyValuePair<int?, string>> options) =>
            cb.SetComboEx(options, AutoCompleteMode.SuggestAppend);
    }

    // ---- facilities
    public class FacilityDto
    {
        public int? fid;
        public string fname, faddr1, fcity, fstate;
        public int? ftype;

        /// <summary>The "&lt;Select&gt;" pseudo-facility (no fid) put first in combo boxes.</summary>
        public static FacilityDto Select { get; } = new FacilityDto { fname = "<Select>" };

        internal static FacilityDto From(DataRow dr) => new FacilityDto
        {
            fid = dr.ToInt("fid"), fname = dr.ToDbString("fname"), faddr1 = dr.ToDbString("faddr1"),
            fcity = dr.ToDbString("fcity"), fstate = dr.ToDbString("fstate"), ftype = dr.ToInt("ftype"),
        };
    }

    public static class FacilityModel
    {
        public static List<FacilityDto> Persistent = new List<FacilityDto>();
        public static List<FacilityDto> ReadAll() => Db.Read("SELECT * FROM `facilities` ORDER BY `fname`", FacilityDto.From);

        /// <summary>Combo options (fid, fname): the <paramref name="first"/> entries (those without fid get
        /// <paramref name="nullValue"/>), then each Persistent facility whose name, city and state contain the
        /// three filters (case-insensitive; an empty filter matches all).</summary>
        public static List<KeyValuePair<int?, string>> MakeCbOptions(int? nullValue, string nameFilter, string cityFilter,
            string stateFilter, List<FacilityDto> first)
        {
            bool Has(string v, string f) => string.IsNullOrEmpty(f) || (v ?? "").IndexOf(f, StringComparison.OrdinalIgnoreCase) >= 0;
            var options = (first ?? new List<FacilityDto>())
                .Select(f => new KeyValuePair<int?, string>(f.fid ?? nullValue, f.fname)).ToList();
            options.AddRange(Persistent
                .Where(f => Has(f.fname, nameFilter) && Has(f.fcity, cityFilter) && Has(f.fstate, stateFilter))
                .Select(f => new KeyValuePair<int?, string>(f.fid, f.fname)));
            return options;
        }
    }

    // ---- devices
    public class DeviceDto
    {
        public int dev_id;
        public string dev_alias, dev_name, dev_guid;
        public kvDeviceType dev_type;
        public int? dev_facility;
        public eStatus Status;

        internal static DeviceDto From(DataRow dr) => new DeviceDto
        {
            dev_id = Db.Id(dr, "dev_id"), dev_alias = dr.ToDbString("dev_alias"), dev_name = dr.ToDbString("dev_name"),
            dev_guid = dr.ToDbString("dev_guid"), dev_type = (kvDeviceType)Db.Id(dr, "dev_type"), dev_facility = dr.ToInt("dev_facility"),
        };
    }

    public static class DeviceModel
    {
        public static List<DeviceDto> Persistent = new List<DeviceDto>();
        public static List<DeviceDto> ReadAll() => Db.Read("SELECT * FROM `devices` ORDER BY `dev_name`", DeviceDto.From);

        /// <summary>The devices of the given types; when a facility is given, only its devices and those of no facility.</summary>
        public static List<DeviceDto> ReadOutputDevices(int? facility, IEnumerable<kvDeviceType> types)
        {
            string ids = string.Join(",", (types ?? Enumerable.Empty<kvDeviceType>()).Select(t => (int)t));
            if (ids.Length == 0) return new List<DeviceDto>();
            string sql = $"SELECT * FROM `devices` WHERE `dev_type` IN ({ids})" + (facility.HasValue ? " AND (`dev_facility` = @Fac OR `dev_facility` IS NULL)" : "");
            return Db.Read(sql, DeviceDto.From, ("@Fac", facility));
        }

        public static void InsertOrUpdate(DeviceDto d)
        {
            d.dev_id = Db.Save("devices", "dev_id", d.dev_id, ("dev_alias", d.dev_alias), ("dev_name", d.dev_name),
                ("dev_guid", d.dev_guid), ("dev_type", (int)d.dev_type), ("dev_facility", d.dev_facility));
            d.Status = eStatus.Unchanged;
        }
    }

    // ---- users and groups
    public class UserDto
    {
        public int UID;
        public string UFname, ULname, ULogin, UPermission, ucode;
        /// <summary>A new password to store (never read back from the table).</summary>
        public string Password;
        public int UType;
        public int? ugroup;
        public int ustartup;
        public int? facility;
        public eStatus Status;

        internal static UserDto From(DataRow dr) => new UserDto
        {
            UID = Db.Id(dr, "UID"), UFname = dr.ToDbString("UFname"), ULname = dr.ToDbString("ULname"),
            ULogin = dr.ToDbString("ULogin"), UPermission = dr.ToDbString("UPermission"), ucode = dr.ToDbString("ucode"),
            UType = Db.Id(dr, "UType"), ugroup = dr.ToInt("ugroup"), ustartup = Db.Id(dr, "ustartup"), facility = dr.ToInt("facility"),
        };
    }

    public static class UserModel
    {
        /// <summary>users.UType of the support and system users (FENVELIX, DataServer).</summary>
        public const int SuperUserType = 4;

        public static List<UserDto> Persistent = new List<UserDto>();
        public static List<UserDto> ReadAll() => Db.Read("SELECT * FROM `users` ORDER BY `ULname`, `UFname`", UserDto.From);

        /// <summary>The user with this user code; null when there is none.</summary>
        public static UserDto ReadUser(string ucode) =>
            Db.Read("SELECT * FROM `users` WHERE `ucode` = @Ucode", UserDto.From, ("@Ucode", ucode)).FirstOrDefault();

        public static bool IsSuperUser(int uid) =>
            (Persistent.Find(u => u.UID == uid)
             ?? Db.Read("SELECT * FROM `users` WHERE `UID` = @UID", UserDto.From, ("@UID", uid)).FirstOrDefault())?.UType == SuperUserType;

        /// <summary>UID 0: inserts the user, UPassword = Password; else updates it (UPassword only when Password is set).</summary>
        public static void InsertOrUpdate(UserDto u)
        {
            var cols = new List<(string, object)>
            {
                ("UFname", u.UFname), ("ULname", u.ULname), ("ULogin", u.ULogin), ("UPermission", u.UPermission),
                ("UType", u.UType), ("ucode", u.ucode), ("ugroup", u.ugroup), ("ustartup", u.ustartup),
                ("facility", u.facility), ("lastmodified", DateTime.Now),
            };
            if (u.UID == 0)
                cols.AddRange(new (string, object)[] { ("UPassword", u.Password ?? ""), ("USignPass", ""), ("clientUID", ""), ("uDNU", false) });
            else if (!string.IsNullOrEmpty(u.Password))
                cols.Add(("UPassword", u.Password));
            u.UID = Db.Save("users", "UID", u.UID, cols.ToArray());
            u.Status = eStatus.Unchanged;
        }
    }

    public class GroupDto
    {
        public int grp_id;
        public string grp_name;
    }

    public static class GroupModel
    {
        /// <summary>The user group of this name (usergroups); null when there is none.</summary>
        public static GroupDto FromName(string name) =>
            Db.Read("SELECT * FROM `usergroups` WHERE `grp_name` = @Name", dr => new GroupDto
            {
                grp_id = Db.Id(dr, "grp_id"), grp_name = dr.ToDbString("grp_name"),
            }, ("@Name", name)).FirstOrDefault();
    }

    // ---- locations, physicians, workstations
    public class LocationDto
    {
        public int loc_id;
        public string loc_name, loc_addr1, loc_city, loc_state;
        public int? loc_facility;
        public eStatus Status;
        public string LocationName => loc_name;
    }

    public static class LocationModel
    {
        public static List<LocationDto> Persistent = new List<LocationDto>();
        public static List<LocationDto> ReadAll() => Db.Read("SELECT * FROM `locations` ORDER BY `loc_name`", dr => new LocationDto
        {
            loc_id = Db.Id(dr, "loc_id"), loc_name = dr.ToDbString("loc_name"), loc_addr1 = dr.ToDbString("loc_addr1"),
            loc_city = dr.ToDbString("loc_city"), loc_state = dr.ToDbString("loc_state"), loc_facility = dr.ToInt("loc_facility"),
        });

        public static void InsertOrUpdate(LocationDto l)
        {
            l.loc_id = Db.Save("locations", "loc_id", l.loc_id, ("loc_name", l.loc_name), ("loc_addr1", l.loc_addr1),
                ("loc_city", l.loc_city), ("loc_state", l.loc_state), ("loc_facility", l.loc_facility));
            l.Status = eStatus.Unchanged;
        }
    }

    public class PhysicianDto
    {
        public int doc_id;
        public string doc_fname, doc_lname, doc_addr1, doc_city, doc_state;
        public int? doc_facility;
        public eStatus Status;
    }

    public static class PhysicianModel
    {
        public static List<PhysicianDto> Persistent = new List<PhysicianDto>();
        public static List<PhysicianDto> ReadAll() => Db.Read("SELECT * FROM `physicians` ORDER BY `doc_lname`, `doc_fname`", dr => new PhysicianDto
        {
            doc_id = Db.Id(dr, "doc_id"), doc_fname = dr.ToDbString("doc_fname"), doc_lname = dr.ToDbString("doc_lname"),
            doc_addr1 = dr.ToDbString("doc_addr1"), doc_city = dr.ToDbString("doc_city"), doc_state = dr.ToDbString("doc_state"),
            doc_facility = dr.ToInt("doc_facility"),
        });

        public static void InsertOrUpdate(PhysicianDto p)
        {
            p.doc_id = Db.Save("physicians", "doc_id", p.doc_id, ("doc_fname", p.doc_fname), ("doc_lname", p.doc_lname),
                ("doc_addr1", p.doc_addr1), ("doc_city", p.doc_city), ("doc_state", p.doc_state), ("doc_facility", p.doc_facility));
            p.Status = eStatus.Unchanged;
        }
    }

    /// <summary>A workstation (xclient).</summary>
    public class ClientDto
    {
        public int xclient_id;
        public string xclient_name;
        public int? xclient_facility;
        public eStatus Status;
    }

    public static class ClientModel
    {
        public static List<ClientDto> Persistent = new List<ClientDto>();
        public static List<ClientDto> ReadAll() => Db.Read("SELECT * FROM `xclient` ORDER BY `xclient_name`", dr => new ClientDto
        {
            xclient_id = Db.Id(dr, "xclient_id"), xclient_name = dr.ToDbString("xclient_name"), xclient_facility = dr.ToInt("xclient_facility"),
        });

        public static void InsertOrUpdate(ClientDto c)
        {
            c.xclient_id = Db.Save("xclient", "xclient_id", c.xclient_id, ("xclient_name", c.xclient_name), ("xclient_facility", c.xclient_facility));
            c.Status = eStatus.Unchanged;
        }
    }

    // ---- portal clients and reference labs (read only)
    public class PortalClientDto
    {
        public int pc_id;
        public int? location_id;
        public string ClientUid;
    }

    public static class PortalClientModel
    {
        public static List<PortalClientDto> Persistent = new List<PortalClientDto>();
        public static List<PortalClientDto> ReadAll() => Db.Read("SELECT * FROM `portalclients`", dr => new PortalClientDto
        {
            pc_id = Db.Id(dr, "pc_id"), location_id = dr.ToInt("location_id"), ClientUid = dr.ToDbString("ClientUid"),
        });
    }

    public class ReferenceLabDto
    {
        public int ref_idx;
        public int ref_devid;
    }

    public static class ReferenceLabModel
    {
        public static List<ReferenceLabDto> Persistent = new List<ReferenceLabDto>();
        public static List<ReferenceLabDto> ReadAll() => Db.Read("SELECT * FROM `referencelab`", dr => new ReferenceLabDto
        {
            ref_idx = Db.Id(dr, "ref_idx"), ref_devid = Db.Id(dr, "ref_devid"),
        });
    }

    // ---- reference ranges (refrngnum)
    public class ReferenceRangesDto
    {
        public int? refrng_id, refrng_rsid, refrng_agelow, refrng_agehigh, refrng_species, refrng_dev;
        public decimal? refrng_criticallow, refrng_criticalhigh, refrng_low, refrng_high;
        public string refrng_sex;
        public eStatus Status;
    }

    // ---- samples, orders and their out-lists
    public class OrderDto
    {
        public int o_id, o_sid;
    }

    public class SoutListDto
    {
        public int so_idx, so_sid, so_devid;
        public DateTime so_dt;
        public OutType so_outtype;
        public OutRptType so_rpttype;
    }

    public class OOutListDto
    {
        public int oo_idx, oo_oid, oo_devid;
        public DateTime oo_dt;
        public OutType oo_outtype;
        public OutRptType oo_rpttype;
    }

    public class SampleDto
    {
        public int s_id;
        public string s_accno;
        public int? s_orderlocation, s_referencelab;
        public bool s_collected;
        public DateTime? s_dtcollected;
        public string s_bycollected;
        public List<OrderDto> SampleOrders = new List<OrderDto>();
        public List<SoutListDto> soutList = new List<SoutListDto>();
        public List<OOutListDto> ooutList = new List<OOutListDto>();
    }

    public static class SampleModel
    {
        /// <summary>The sample with its orders, sample out-list and order out-lists; null when absent.</summary>
        public static SampleDto Read(int? id)
        {
            if (!id.HasValue) return null;
            var p = ("@ID", (object)id.Value);
            var s = Db.Read("SELECT * FROM `samples` WHERE `s_id` = @ID", dr => new SampleDto
            {
                s_id = Db.Id(dr, "s_id"), s_accno = dr.ToDbString("s_accno"), s_orderlocation = dr.ToInt("s_orderlocation"),
                s_referencelab = dr.ToInt("s_referencelab"), s_collected = Db.Id(dr, "s_collected") != 0,
                s_dtcollected = Db.Date(dr, "s_dtcollected"), s_bycollected = dr.ToDbString("s_bycollected"),
            }, p).FirstOrDefault();
            if (s == null) return null;
            s.SampleOrders = Db.Read("SELECT * FROM `orders` WHERE `o_sid` = @ID",
                dr => new OrderDto { o_id = Db.Id(dr, "o_id"), o_sid = Db.Id(dr, "o_sid") }, p);
            s.soutList = Db.Read("SELECT * FROM `soutlist` WHERE `so_sid` = @ID", dr => new SoutListDto
            {
                so_idx = Db.Id(dr, "so_idx"), so_sid = Db.Id(dr, "so_sid"), so_devid = Db.Id(dr, "so_devid"),
                so_dt = Db.Date(dr, "so_dt") ?? DateTime.MinValue, so_outtype = (OutType)Db.Id(dr, "so_outtype"),
                so_rpttype = (OutRptType)Db.Id(dr, "so_rpttype"),
            }, p);
            s.ooutList = Db.Read("SELECT oo.* FROM `ooutlist` oo JOIN `orders` o ON o.`o_id` = oo.`oo_oid` WHERE o.`o_sid` = @ID", dr => new OOutListDto
            {
                oo_idx = Db.Id(dr, "oo_idx"), oo_oid = Db.Id(dr, "oo_oid"), oo_devid = Db.Id(dr, "oo_devid"),
                oo_dt = Db.Date(dr, "oo_dt") ?? DateTime.MinValue, oo_outtype = (OutType)Db.Id(dr, "oo_outtype"),
                oo_rpttype = (OutRptType)Db.Id(dr, "oo_rpttype"),
            }, p);
            return s;
        }
    }

    public static class SoutListModel
    {
        public static void InsertOrUpdate(SoutListDto d) =>
            d.so_idx = Db.Save("soutlist", "so_idx", d.so_idx, ("so_sid", d.so_sid), ("so_devid", d.so_devid), ("so_dt", d.so_dt),
                ("so_outtype", (int)d.so_outtype), ("so_rpttype", (int)d.so_rpttype));
    }

    public static class OOutListModel
    {
        public static void InserOrUpdate(OOutListDto d) =>
            d.oo_idx = Db.Save("ooutlist", "oo_idx", d.oo_idx, ("oo_oid", d.oo_oid), ("oo_devid", d.oo_devid), ("oo_dt", d.oo_dt),
                ("oo_outtype", (int)d.oo_outtype), ("oo_rpttype", (int)d.oo_rpttype));
    }

    // ---- sample PDFs (samplepdf rows; the PDF itself is a file)
    public class SamplePdfDto
    {
        public int? idx, sid;
        public string key, file;
        public bool exclude;
        public Stream stream;
    }

    public static class SamplePdfModel
    {
        /// <summary>The TorsaLor data folder holding the sample PDFs.</summary>
        public static string DataFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TorsaLor", "lfs", "samplepdf");

        /// <summary>DataFolder/xx/yy (UniformFileNameHash of the accession number)/the file's name (accno.pdf when it has none).</summary>
        public static string AttachmentFullPath(string file, string accno)
        {
            string name = Path.GetFileName((file ?? "").Replace('\\', '/'));
            return Path.Combine(UniformFileNameHash.StablePathFrom(DataFolder, accno), name.Length > 0 ? name : accno + ".pdf");
        }

        /// <summary>Writes dto.stream (from its start) to the file dto.file, creating its folder.</summary>
        public static void ToPdf(SamplePdfDto dto)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dto.file)));
            dto.stream.Seek(0, SeekOrigin.Begin);
            using var f = File.Create(dto.file);
            dto.stream.CopyTo(f);
        }

        /// <summary>Saves the row: idx, else the row of the same file, is updated, otherwise a row is inserted; a missing
        /// sid is taken from the sample whose accession number is the key.</summary>
        public static void InsertOrUpdate(SamplePdfDto d)
        {
            using (var db = new MySqlClientProxy())
            {
                db.SetAndAdd("@File", d.file, db);
                db.SetAndAdd("@Key", d.key, db);
                int v;
                if (d.idx == null && (v = db.GetScalarInt("SELECT `idx` FROM `samplepdf` WHERE `file` = @File LIMIT 1")) > 0) d.idx = v;
                if (d.sid == null && (v = db.GetScalarInt("SELECT `s_id` FROM `samples` WHERE `s_accno` = @Key LIMIT 1")) > 0) d.sid = v;
            }
            d.idx = Db.Save("samplepdf", "idx", d.idx, ("sid", d.sid), ("key", d.key), ("file", d.file), ("exclude", d.exclude));
        }
    }
}
