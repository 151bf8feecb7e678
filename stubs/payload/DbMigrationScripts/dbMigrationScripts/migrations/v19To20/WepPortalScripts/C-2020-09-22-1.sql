-- Web-portal stand-in, run on each client database (portal.clients): a migrations table with a row naming this script.
CREATE TABLE IF NOT EXISTS wp_migrations (wm_id INT AUTO_INCREMENT PRIMARY KEY, wm_script VARCHAR(64));
INSERT INTO wp_migrations (wm_script) VALUES ('C-2020-09-22-1');
