-- Stand-ins for the site's other databases: stat (RemoveTablesFromStatDatabase drops its tables), interface
-- (InterfaceDbUpdate adds hl7messages.msg_facility, RenameInterfaceDbTables renames the tables to if_*), portal
-- (DbBackup and the portal scripts read clients.db_name; '_Def' is skipped)
-- and the one web-portal client database wpclient_acme (C-2020-09-22-1.sql runs on it).
DROP DATABASE IF EXISTS stat;
CREATE DATABASE stat CHARACTER SET latin1;
CREATE TABLE stat.daily_counts (dc_id INT AUTO_INCREMENT PRIMARY KEY, dc_date DATE, dc_count INT);
INSERT INTO stat.daily_counts VALUES (1,'2024-05-01',12);
CREATE TABLE stat.tat_summary (ts_id INT AUTO_INCREMENT PRIMARY KEY, ts_month VARCHAR(7), ts_minutes INT);
INSERT INTO stat.tat_summary VALUES (1,'2024-05',95);

DROP DATABASE IF EXISTS interface;
CREATE DATABASE interface CHARACTER SET latin1;
CREATE TABLE interface.hl7messages (msg_id INT AUTO_INCREMENT PRIMARY KEY, msg_text TEXT);
INSERT INTO interface.hl7messages VALUES (1,'MSH|^~\\&|EMR|ACME|LIS|MAIN|20240501||ORM^O01|7|P|2.5'),
  (2,'MSH|^~\\&|EMR|ACME|LIS|MAIN|20240502||ORM^O01|8|P|2.5');
CREATE TABLE interface.hl7queue (q_id INT AUTO_INCREMENT PRIMARY KEY, q_msgid INT);
INSERT INTO interface.hl7queue VALUES (1,2);

DROP DATABASE IF EXISTS portal;
CREATE DATABASE portal;
CREATE TABLE portal.clients (client_id INT AUTO_INCREMENT PRIMARY KEY, db_name VARCHAR(64));
INSERT INTO portal.clients VALUES (1,'_Def'),(2,'wpclient_acme');

DROP DATABASE IF EXISTS wpclient_acme;
CREATE DATABASE wpclient_acme;
CREATE TABLE wpclient_acme.wp_users (wu_id INT AUTO_INCREMENT PRIMARY KEY, wu_login VARCHAR(64));
INSERT INTO wpclient_acme.wp_users VALUES (1,'dr.house');
