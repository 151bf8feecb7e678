-- v19->v20 stand-in (xlab- scripts run first): the log every script writes to, and a column on facilities.
CREATE TABLE IF NOT EXISTS mig_log (ml_id INT AUTO_INCREMENT PRIMARY KEY, ml_script VARCHAR(64), ml_dt DATETIME DEFAULT CURRENT_TIMESTAMP);
INSERT INTO mig_log (ml_script) VALUES ('xlab-001-facilities');
ALTER TABLE facilities ADD COLUMN IF NOT EXISTS fphone VARCHAR(32) NULL;
