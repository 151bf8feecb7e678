-- Customer Acme stand-in (runs after xlab-acme-001.sql, which creates the table it fills).
INSERT INTO acme_panels (ap_name) VALUES ('Acme Tox Panel');
INSERT INTO mig_log (ml_script) VALUES ('acme-002-panels');
