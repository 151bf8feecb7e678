-- Stand-in for a v19 xLab site database (schema xLab, latin1 as v19 left it): only the columns the code uses.
-- The comments name the Migrate Customer step or the code that changes the rows. dev_type = (int)kvDeviceType:
-- 0 ePortal, 1 eReferenceLab, 2 ePrinter, 3 eSmtp, 4 eFax; 10 = an instrument (not an output device).
SET NAMES utf8mb4;
DROP DATABASE IF EXISTS xLab;
CREATE DATABASE xLab CHARACTER SET latin1;
USE xLab;

CREATE TABLE facilities (fid INT AUTO_INCREMENT PRIMARY KEY, fname VARCHAR(64), faddr1 VARCHAR(64), fcity VARCHAR(64),
  fstate VARCHAR(16), ftype INT NOT NULL DEFAULT 0);
INSERT INTO facilities VALUES (1,'Main Lab','100 Main St','Springfield','IL',0),(2,'North Clinic','5 North Rd','Shelbyville','IL',0);

-- RepairFacilityFunctions dev_facility NULL -> default; UpdateScanner 'Scanner'; UpdateRunTicket runticket takes
-- dev_facility; Update_MoveSamples output devices
CREATE TABLE devices (dev_id INT AUTO_INCREMENT PRIMARY KEY, dev_alias VARCHAR(64), dev_name VARCHAR(64),
  dev_guid VARCHAR(64), dev_type INT NOT NULL DEFAULT 10, dev_facility INT NULL);
INSERT INTO devices VALUES (1,'C311','Cobas c311','dev-c311',10,1),(2,'Scanner','Scanner','dev-scanner',10,NULL),
  (3,'Printer1','Lab Printer','dev-printer',2,1),(4,'AcmePortal','Acme Portal','acme-portal-guid',0,NULL),
  (5,'RefLab','Quest Reference','dev-reflab',1,2),(6,'Fax1','Front Fax','dev-fax',4,NULL);

CREATE TABLE usergroups (grp_id INT AUTO_INCREMENT PRIMARY KEY, grp_name VARCHAR(64));
INSERT INTO usergroups VALUES (1,'Administration'),(2,'Technicians');

-- RepairFacilityFunctions facility NULL; SetDefaultUserRoleMarker urole NULL -> 'user';
-- DoRecalculateOperatorId/DoRecalculateOperator ucode matches results.r_operator
CREATE TABLE users (UID INT AUTO_INCREMENT PRIMARY KEY, UFname VARCHAR(64), ULname VARCHAR(64), ULogin VARCHAR(64),
  UPassword VARCHAR(128), UPermission VARCHAR(16), UType INT, USignPass VARCHAR(128), ucode VARCHAR(32), ugroup INT,
  ustartup INT, clientUID VARCHAR(64), lastmodified DATETIME, uDNU TINYINT NOT NULL DEFAULT 0, facility INT NULL,
  urole VARCHAR(32) NULL);
INSERT INTO users VALUES (1,'Ada','Admin','admin','x','1',1,'','AA',1,60,'','2023-01-05',0,1,'admin'),
  (2,'Ben','Tech','btech','x','0',2,'','BT',2,60,'','2023-01-05',0,NULL,NULL),
  (3,'Cara','Night','cnight','x','0',2,'','CN',2,60,'','2023-01-05',0,2,NULL),
  (4,'Dan','Old','dold','x','0',2,'','DO',2,60,'','2023-01-05',1,NULL,'user');

-- RepairFacilityFunctions: loc_facility / doc_facility / xclient_facility NULL;
-- Fix10960: duplicate 'WS-FRONT' (id 3 goes)
CREATE TABLE locations (loc_id INT AUTO_INCREMENT PRIMARY KEY, loc_name VARCHAR(64), loc_addr1 VARCHAR(64),
  loc_city VARCHAR(64), loc_state VARCHAR(16), loc_facility INT NULL);
INSERT INTO locations VALUES (1,'Acme Clinic','9 Elm St','Springfield','IL',NULL),(2,'North Ward','5 North Rd','Shelbyville','IL',2),
  (3,'Emergency','100 Main St','Springfield','IL',NULL);
CREATE TABLE physicians (doc_id INT AUTO_INCREMENT PRIMARY KEY, doc_fname VARCHAR(64), doc_lname VARCHAR(64),
  doc_addr1 VARCHAR(64), doc_city VARCHAR(64), doc_state VARCHAR(16), doc_facility INT NULL);
INSERT INTO physicians VALUES (1,'Greg','House','1 Hospital Way','Princeton','NJ',NULL),(2,'Ana','Muñoz','5 North Rd','Shelbyville','IL',2);
CREATE TABLE xclient (xclient_id INT AUTO_INCREMENT PRIMARY KEY, xclient_name VARCHAR(64), xclient_facility INT NULL);
INSERT INTO xclient VALUES (1,'WS-FRONT',NULL),(2,'WS-LAB',1),(3,'WS-FRONT',NULL),(4,'WS-NORTH',2);

-- Update_MoveSamples: sample 1 ordered from location 1 (portal client -> device 4) with reference lab 1 (device 5)
CREATE TABLE portalclients (pc_id INT AUTO_INCREMENT PRIMARY KEY, location_id INT, ClientUid VARCHAR(64));
INSERT INTO portalclients VALUES (1,1,'acme-portal-guid');
CREATE TABLE referencelab (ref_idx INT AUTO_INCREMENT PRIMARY KEY, ref_devid INT);
INSERT INTO referencelab VALUES (1,5);

-- Update_MoveSamples copies the sample's collection data onto its orders and containers and rebuilds the out-lists
CREATE TABLE samples (s_id INT AUTO_INCREMENT PRIMARY KEY, s_accno VARCHAR(32), s_orderlocation INT NULL,
  s_referencelab INT NULL, s_collected TINYINT NOT NULL DEFAULT 0, s_dtcollected DATETIME NULL, s_bycollected VARCHAR(32) NULL);
INSERT INTO samples VALUES (1,'A0001',1,1,1,'2024-05-01 08:00','BT'),(2,'A0002',NULL,NULL,1,'2024-05-02 09:30','CN'),
  (3,'A0003',NULL,NULL,0,NULL,NULL);
CREATE TABLE orders (o_id INT AUTO_INCREMENT PRIMARY KEY, o_sid INT, o_collected TINYINT NOT NULL DEFAULT 0,
  o_dtcollected DATETIME NULL, o_collectedby VARCHAR(32) NULL);
INSERT INTO orders VALUES (1,1,0,NULL,NULL),(2,1,0,NULL,NULL),(3,2,0,NULL,NULL),(4,3,0,NULL,NULL);
-- RunPre20Update deletes container 3 (no sample)
CREATE TABLE container (cont_idx INT AUTO_INCREMENT PRIMARY KEY, cont_sid INT, cont_collected TINYINT NOT NULL DEFAULT 0,
  cont_dtcollected DATETIME NULL, cont_bycollected VARCHAR(32) NULL);
INSERT INTO container VALUES (1,1,0,NULL,NULL),(2,2,0,NULL,NULL),(3,99,0,NULL,NULL);
-- RunPre20Update deletes soutlist 3 (no device 77), ooutlist 3 (no device 88) and 4 (no order 99)
CREATE TABLE soutlist (so_idx INT AUTO_INCREMENT PRIMARY KEY, so_sid INT, so_devid INT, so_dt DATETIME, so_outtype INT, so_rpttype INT);
INSERT INTO soutlist VALUES (1,1,3,'2024-05-01 10:00',0,0),(2,2,3,'2024-05-02 11:00',0,0),(3,1,77,'2024-05-01 10:00',0,0);
CREATE TABLE ooutlist (oo_idx INT AUTO_INCREMENT PRIMARY KEY, oo_oid INT, oo_devid INT, oo_dt DATETIME, oo_outtype INT, oo_rpttype INT);
INSERT INTO ooutlist VALUES (1,1,3,'2024-05-01 10:00',1,0),(2,3,3,'2024-05-02 11:00',1,0),(3,1,88,'2024-05-01 10:00',1,0),
  (4,99,3,'2024-05-01 10:00',1,0);

-- UpdateSamplePdf rows with a sid get key/file rewritten and their data_ written as files; row 3 (no sid) is left;
-- samplereports A0003/A0004 have no samplepdf row: UpdateSamplePdf adds one each,
-- migrateReports then deletes these reports
CREATE TABLE samplepdf (idx INT AUTO_INCREMENT PRIMARY KEY, sid INT NULL, `key` VARCHAR(64), `file` VARCHAR(255),
  exclude TINYINT NOT NULL DEFAULT 0, data_ LONGBLOB NULL);
INSERT INTO samplepdf VALUES (1,1,'A0001','A0001.pdf',0,'%PDF-1.4\n% A0001\n%%EOF\n'),
  (2,2,'A0002','A0002_chem.pdf',0,'%PDF-1.4\n% A0002\n%%EOF\n'),(3,NULL,'LEGACY','legacy.pdf',1,'%PDF-1.4\n% legacy\n%%EOF\n');
CREATE TABLE samplereports (sr_id INT AUTO_INCREMENT PRIMARY KEY, accno VARCHAR(32), report LONGBLOB);
INSERT INTO samplereports VALUES (1,'A0003','%PDF-1.4\n% report A0003\n%%EOF\n'),(2,'A0004','%PDF-1.4\n% report A0004\n%%EOF\n');

-- UpdateAnalysis copies refrngnum 1 and 2 (no device, joined to resultstatic) with refrng_dev -3;
-- 3 has a device, 4 no test
CREATE TABLE resultstatic (rs_id INT AUTO_INCREMENT PRIMARY KEY, rs_name VARCHAR(64));
INSERT INTO resultstatic VALUES (1,'Glucose'),(2,'Sodium'),(3,'Potassium');
CREATE TABLE refrngnum (refrng_id INT AUTO_INCREMENT PRIMARY KEY, refrng_rsid INT, refrng_criticallow DECIMAL(12,4) NULL,
  refrng_criticalhigh DECIMAL(12,4) NULL, refrng_sex VARCHAR(8) NULL, refrng_agelow INT NULL, refrng_agehigh INT NULL,
  refrng_low DECIMAL(12,4) NULL, refrng_high DECIMAL(12,4) NULL, refrng_species INT NULL, refrng_dev INT NULL);
INSERT INTO refrngnum VALUES (1,1,40,400,'M',0,120,70,100,NULL,NULL),(2,2,120,160,'F',18,99,135,145,NULL,NULL),
  (3,1,40,400,NULL,0,120,65,105,NULL,1),(4,9,NULL,NULL,NULL,NULL,NULL,1,2,NULL,NULL);
-- RunPre20Update orphans: xrsref (99,1), xrspr 2, xtspo 2, drugspecimeninterp 2
CREATE TABLE xrsref (x_refrng INT, x_rs INT);
INSERT INTO xrsref VALUES (1,1),(2,2),(99,1);
CREATE TABLE xrspr (x_idx INT AUTO_INCREMENT PRIMARY KEY, x_rs INT);
INSERT INTO xrspr VALUES (1,1),(2,42);
CREATE TABLE teststatic (ts_id INT AUTO_INCREMENT PRIMARY KEY);
INSERT INTO teststatic VALUES (1),(2);
CREATE TABLE xtspo (x_idx INT AUTO_INCREMENT PRIMARY KEY, x_pts INT);
INSERT INTO xtspo VALUES (1,1),(2,50);
CREATE TABLE drugspecimenvalidity (dsv_idx INT AUTO_INCREMENT PRIMARY KEY);
INSERT INTO drugspecimenvalidity VALUES (1);
CREATE TABLE drugspecimeninterp (dsvi_idx INT AUTO_INCREMENT PRIMARY KEY, dsvi_dsv_idx INT);
INSERT INTO drugspecimeninterp VALUES (1,1),(2,7);
-- UpdateScanner gives rows 1 and 3 the Scanner (device 2)
CREATE TABLE xrsars (x_idx INT AUTO_INCREMENT PRIMARY KEY, x_devid INT NULL);
INSERT INTO xrsars VALUES (1,NULL),(2,1),(3,NULL);

-- CreateInitialXdata renames the xds_port '10000' row XLABDS and adds XLABDB, WPDS, WPDS-API; CreateSyncApiUrl
-- SYNC-API; HandleRedCap REDCAP
CREATE TABLE xdataserver (xds_id INT AUTO_INCREMENT PRIMARY KEY, xds_guid VARCHAR(64), xds_ip VARCHAR(255),
  xds_port VARCHAR(16), xds_dtcreated DATETIME, xds_name VARCHAR(64), xds_tls TINYINT NOT NULL DEFAULT 0);
INSERT INTO xdataserver VALUES (1,'{6f1c2a9e-0000-4000-8000-000000000019}','labserver','10000','2022-03-01','xDataServer',0);
-- mainmenu is the MyISAM table (UpdateTableEngines makes it InnoDB); CreateInitialXdata reads cOrderEntry
CREATE TABLE mainmenu (m_id INT AUTO_INCREMENT PRIMARY KEY, m_Item VARCHAR(64)) ENGINE=MyISAM;
INSERT INTO mainmenu VALUES (2,'cOrderEntry'),(60,'cOverview');
-- ModifyPortNumbers updates ports/QueryServer and adds the others; UpdateReports updates system/ReportPath;
-- GetRedcapCredentials/HandleRedCap read and delete redcap; CreateInitialXdata adds workstation/licenses
CREATE TABLE paramsys (`type` VARCHAR(64) NOT NULL, `key` VARCHAR(64) NOT NULL, `value` VARCHAR(255), lastmodified DATETIME,
  PRIMARY KEY (`type`,`key`));
INSERT INTO paramsys VALUES ('redcap','url','https://redcap.example.org/api/','2023-01-05'),
  ('redcap','token','0123456789ABCDEF0123456789ABCDEF','2023-01-05'),('system','ReportPath','C:\\ProgramData\\TorsaLor\\Reports','2023-01-05'),
  ('ports','QueryServer','9999','2023-01-05'),('system','SiteName','Acme Labs','2023-01-05');
-- CreateInitialXdata sets every xoe_tab to 1
CREATE TABLE xoets (xoe_id INT AUTO_INCREMENT PRIMARY KEY, xoe_tab INT);
INSERT INTO xoets VALUES (1,0),(2,0),(3,1);
-- DoRestoreDatabase20 adds 20.0
CREATE TABLE versions (ver_id INT AUTO_INCREMENT PRIMARY KEY, ver_major INT, ver_minor INT, ver_build INT, ver_dt DATETIME);
INSERT INTO versions VALUES (1,18,2,0,'2021-02-01'),(2,19,5,2,'2023-06-01');
-- DoRecalculateOperator1 adds r_operatorid; DoRecalculateOperatorId sets it for 'BT' (2) and 'CN' (3);
-- DoRecalculateOperator fills empty r_operator where r_operatorid is set
CREATE TABLE results (r_id INT AUTO_INCREMENT PRIMARY KEY, r_operator VARCHAR(32) NULL);
INSERT INTO results VALUES (1,'BT'),(2,'CN'),(3,''),(4,NULL),(5,'ZZ');
-- DoRepairFacilityAutomation, UpdateRunTicket (row 1 takes 2 from device 5, row 2 the Scanner's facility),
-- UpdatePatient, UpdateInventory: NULL facilities; Update_PatientTable_capitalize_names odd case names
CREATE TABLE automation (au_id INT AUTO_INCREMENT PRIMARY KEY, au_facility INT NULL);
INSERT INTO automation VALUES (1,NULL),(2,2);
CREATE TABLE runticket (rt_id INT AUTO_INCREMENT PRIMARY KEY, rt_devid INT, rt_facility INT NULL);
INSERT INTO runticket VALUES (1,5,NULL),(2,2,NULL),(3,1,1);
CREATE TABLE patients (pat_id INT AUTO_INCREMENT PRIMARY KEY, pat_fname VARCHAR(64), pat_lname VARCHAR(64), pat_facility INT NULL);
INSERT INTO patients VALUES (1,'jOHN','smITH',NULL),(2,'MARY','jones',2),(3,'élodie','DURAND',NULL);
CREATE TABLE inventory (inv_id INT AUTO_INCREMENT PRIMARY KEY, inv_name VARCHAR(64), inv_facility INT NULL);
INSERT INTO inventory VALUES (1,'Glucose reagent',NULL),(2,'Tubes',1);
-- HandleJobBatch, HandlePrinterQue delete all rows; DropHl7LogTable drops hl7log
CREATE TABLE jobbatch (jb_id INT AUTO_INCREMENT PRIMARY KEY, jb_name VARCHAR(64));
INSERT INTO jobbatch VALUES (1,'NightlyExport'),(2,'Billing');
CREATE TABLE printerque (pq_id INT AUTO_INCREMENT PRIMARY KEY, pq_file VARCHAR(255));
INSERT INTO printerque VALUES (1,'C:\\ProgramData\\TorsaLor\\Reports\\A0001.pdf'),(2,'C:\\ProgramData\\TorsaLor\\Reports\\A0002.pdf');
CREATE TABLE hl7log (h_id INT AUTO_INCREMENT PRIMARY KEY, h_text TEXT);
INSERT INTO hl7log VALUES (1,'MSH|^~\\&|LIS|MAIN|EMR|ACME|20240501||ORU^R01|1|P|2.5');
-- DropStatTables drops stat_*, RemoveObsoleteTables drops *_old and *_bak
CREATE TABLE stat_daily (sd_id INT AUTO_INCREMENT PRIMARY KEY, sd_date DATE, sd_count INT);
INSERT INTO stat_daily VALUES (1,'2024-05-01',12);
CREATE TABLE stat_monthly (sm_id INT AUTO_INCREMENT PRIMARY KEY, sm_month VARCHAR(7), sm_count INT);
INSERT INTO stat_monthly VALUES (1,'2024-05',310);
CREATE TABLE orders_old (o_id INT PRIMARY KEY, o_sid INT);
INSERT INTO orders_old VALUES (1,1);
CREATE TABLE results_bak (r_id INT PRIMARY KEY, r_operator VARCHAR(32));
INSERT INTO results_bak VALUES (1,'BT');
