-- v20 web-portal client database template (copied to xPortalWeb; run by the portal when it creates a client).
CREATE TABLE IF NOT EXISTS wp_users (wu_id INT AUTO_INCREMENT PRIMARY KEY, wu_login VARCHAR(64));
CREATE TABLE IF NOT EXISTS wp_migrations (wm_id INT AUTO_INCREMENT PRIMARY KEY, wm_script VARCHAR(64));
