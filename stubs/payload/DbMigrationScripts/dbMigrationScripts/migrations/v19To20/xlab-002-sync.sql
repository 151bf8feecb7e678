-- v19->v20 stand-in (xlab- scripts run first): the SyncServer queue table.
CREATE TABLE IF NOT EXISTS mig_log (ml_id INT AUTO_INCREMENT PRIMARY KEY, ml_script VARCHAR(64), ml_dt DATETIME DEFAULT CURRENT_TIMESTAMP);
INSERT INTO mig_log (ml_script) VALUES ('xlab-002-sync');
CREATE TABLE IF NOT EXISTS syncqueue (sq_id INT AUTO_INCREMENT PRIMARY KEY, sq_table VARCHAR(64), sq_rowid INT, sq_dt DATETIME);
