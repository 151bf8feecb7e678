-- Customer Acme stand-in (xlab- scripts run first): the Acme panel table.
CREATE TABLE IF NOT EXISTS mig_log (ml_id INT AUTO_INCREMENT PRIMARY KEY, ml_script VARCHAR(64), ml_dt DATETIME DEFAULT CURRENT_TIMESTAMP);
INSERT INTO mig_log (ml_script) VALUES ('xlab-acme-001');
CREATE TABLE IF NOT EXISTS acme_panels (ap_id INT AUTO_INCREMENT PRIMARY KEY, ap_name VARCHAR(64));
