-- v19->v20 stand-in (runs after the xlab- scripts: it needs their mig_log): a v20 menu item.
INSERT INTO mig_log (ml_script) VALUES ('update-100-menu');
INSERT INTO mainmenu (m_Item) VALUES ('cSyncMonitor');
