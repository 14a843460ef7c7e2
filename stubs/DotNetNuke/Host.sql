-- Part of the stand-in for the portal host (see README.md, "Stand-ins"): the host's own tables and
-- the seeded portal: one portal, its Home tab, host settings, roles and two users. Idempotent.
CREATE TABLE IF NOT EXISTS portals (portalid int PRIMARY KEY, portalname text, homedirectory text, email text,
  administratorid int, administratorroleid int, hostspace int, defaultlanguage text, hometabid int, supertabid int);
CREATE TABLE IF NOT EXISTS tabs (tabid int PRIMARY KEY, portalid int, tabname text, parentid int);
CREATE TABLE IF NOT EXISTS desktopmodules (desktopmoduleid serial PRIMARY KEY, modulename text UNIQUE, friendlyname text,
  foldername text, businesscontrollerclass text, version text);
CREATE TABLE IF NOT EXISTS moduledefinitions (moduledefid serial PRIMARY KEY, desktopmoduleid int, friendlyname text,
  UNIQUE (desktopmoduleid, friendlyname));
CREATE TABLE IF NOT EXISTS modulecontrols (moduledefid int, controlkey text, controlsrc text, PRIMARY KEY (moduledefid, controlkey));
CREATE TABLE IF NOT EXISTS modules (moduleid serial PRIMARY KEY, moduledefid int, portalid int, tabid int, moduletitle text);
CREATE TABLE IF NOT EXISTS modulesettings (moduleid int, settingname text, settingvalue text, PRIMARY KEY (moduleid, settingname));
CREATE TABLE IF NOT EXISTS hostsettings (settingname text PRIMARY KEY, settingvalue text);
CREATE TABLE IF NOT EXISTS lists (listname text, text text, value text, PRIMARY KEY (listname, text));
CREATE TABLE IF NOT EXISTS users (userid serial PRIMARY KEY, username text UNIQUE, displayname text, email text);
CREATE TABLE IF NOT EXISTS roles (roleid int PRIMARY KEY, portalid int, rolename text);
CREATE TABLE IF NOT EXISTS userroles (userid int, roleid int, PRIMARY KEY (userid, roleid));

INSERT INTO portals VALUES (0, 'My Portal', '/Portals/0/', 'admin@portal.test', 1, 1, 0, 'en-US', 1, 2) ON CONFLICT DO NOTHING;
INSERT INTO tabs VALUES (1, 0, 'Home', -1), (2, 0, 'Host', -1) ON CONFLICT DO NOTHING;
INSERT INTO hostsettings VALUES ('FileExtensions', 'jpg,jpeg,jpe,gif,bmp,png,doc,xls,ppt,pdf,txt,xml,xsl,css,zip,template,htmtemplate,ico,avi,mpg,mpeg,mp3,wmv,mov,wav')
  ON CONFLICT DO NOTHING;
INSERT INTO roles VALUES (1, 0, 'Administrators'), (2, 0, 'Registered Users') ON CONFLICT DO NOTHING;
INSERT INTO users (userid, username, displayname, email) VALUES (1, 'admin', 'Administrator Account', 'admin@portal.test'),
  (2, 'user', 'Registered User', 'user@portal.test') ON CONFLICT DO NOTHING;
SELECT setval('users_userid_seq', (SELECT max(userid) FROM users));
INSERT INTO userroles VALUES (1, 1), (1, 2), (2, 2) ON CONFLICT DO NOTHING;
