-- Web-portal stand-in, run on xLab: the portal schema version in paramsys.
INSERT INTO paramsys (`type`,`key`,`value`,lastmodified) VALUES ('portal','schema','20041901',NOW())
  ON DUPLICATE KEY UPDATE `value` = '20041901', lastmodified = NOW();
