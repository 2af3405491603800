-- The Back end database (MariaDB): the tables DBProvider and the sync agent use.
-- Table and column names come from PMLiterals where it names them; the rest are the plainest tables
-- that serve the calls. GUIDs are CHAR(36), SHA-1 digests BINARY(20), all times UTC DATETIME (whole seconds).
-- Enum values stored as numbers are those of PMTypes (noted per column).

-- ---------------------------------------------------------------- configuration
-- This server's configuration: exactly one row. Columns up to LstDrivdUpdtCreateTime are PMLiterals'.
CREATE TABLE wu_dss_config (
  ServerId CHAR(36) NOT NULL PRIMARY KEY,
  FullDomainName VARCHAR(255) NULL,
  ParentServerIdKey INT NULL,
  LastChangeTime DATETIME NOT NULL,
  IsRegRequired TINYINT(1) NOT NULL DEFAULT 0,
  IsReplica TINYINT(1) NOT NULL DEFAULT 0,
  MaxUpdatesPerRequest INT NOT NULL DEFAULT 100,
  MaxExtendedUpdatesPerRequest INT NOT NULL DEFAULT 50,
  ClientServerProtocolVersion VARCHAR(16) NOT NULL DEFAULT '3.2',
  ServerServerProtocolVersion VARCHAR(16) NOT NULL DEFAULT '1.20',
  LastSyncTime DATETIME NULL,
  HttpUrl VARCHAR(512) NOT NULL,
  HttpsUrl VARCHAR(512) NULL,
  FileServerUrl VARCHAR(512) NOT NULL,
  LocalContentPath VARCHAR(512) NULL,
  LastSyncAnchor VARCHAR(255) NULL,
  LastConfigAnchor VARCHAR(255) NULL,
  SyncCookie BLOB NULL,
  SyncCookieExpiration DATETIME NULL,
  SrvThreadCount INT NOT NULL DEFAULT 10,
  IsProxyEnabled TINYINT(1) NOT NULL DEFAULT 0,
  PMLocale VARCHAR(16) NULL,
  DownloadRetryTimeoutValue INT NULL,
  DownloadRetryMaxCount INT NULL,
  DownloadCheckMaxTimeout INT NOT NULL DEFAULT 30,
  LstDrivdUpdtCreateTime DATETIME NULL,
  -- upstream server (USS_CONFIG; UssType = PMTypes.USSType)
  UssType TINYINT NOT NULL DEFAULT 0,
  UssServerUrl VARCHAR(512) NOT NULL DEFAULT '',
  UssServerId CHAR(36) NULL,
  -- PM_SERVER_SETTINGS (DownloadAboveSeverity = PMTypes.UpdtSeverity)
  SslEnabled TINYINT(1) NOT NULL DEFAULT 0,
  ServicePort INT NOT NULL DEFAULT 8530,
  DownloadAboveSeverity INT NOT NULL DEFAULT -1,
  -- proxy for outgoing calls (PMTypes.InetProxySettings)
  ProxyServer VARCHAR(255) NULL,
  ProxyPort INT NULL,
  ProxyAuthEnabled TINYINT(1) NOT NULL DEFAULT 0,
  ProxyUser VARCHAR(255) NULL,
  ProxyPassword VARCHAR(255) NULL,
  -- PMTypes.PMServerInfo
  VersionMajor INT NOT NULL DEFAULT 0,
  VersionMinor INT NOT NULL DEFAULT 0,
  LanguageId INT NOT NULL DEFAULT 1033,
  RebrandingId INT NOT NULL DEFAULT 0
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Authorization plug-ins clients call (PlugInId "SimpleTargeting" -> SimpleAuthWebService).
CREATE TABLE wu_authorization (
  PlugInId VARCHAR(64) NOT NULL PRIMARY KEY,
  ServiceUrl VARCHAR(512) NOT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Sync history: Status = PMTypes.EnmSyncStatus (0 completed, 1 aborted, 2 failed, 3 in progress);
-- Notify = 1 while the completion is still to be reported (download service), 0 once reported.
CREATE TABLE wu_sync_history (
  SyncId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Status TINYINT NOT NULL,
  SyncTime DATETIME NOT NULL,
  Message TEXT NULL,
  Notify TINYINT NOT NULL DEFAULT 0,
  ErrorCode INT UNSIGNED NOT NULL DEFAULT 0,
  KEY (SyncTime)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The sync schedule: one row (PMTypes.EventScheduler; RepeatBy = PMTypes.ScheduleFrequency).
CREATE TABLE pm_sync_schedule (
  Id TINYINT NOT NULL PRIMARY KEY DEFAULT 1,
  Enabled TINYINT(1) NOT NULL DEFAULT 0,
  Day INT NOT NULL DEFAULT 0,
  StartTime VARCHAR(32) NOT NULL DEFAULT '',
  RepeatBy TINYINT NOT NULL DEFAULT 0
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The saved sync filter: FilterType 1 language (id), 2 classification (GUID), 3 product (GUID).
CREATE TABLE pm_sync_filter (
  FilterType TINYINT NOT NULL,
  FilterValue VARCHAR(36) NOT NULL,
  ChangedTime DATETIME NOT NULL DEFAULT (UTC_TIMESTAMP()),
  PRIMARY KEY (FilterType, FilterValue)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Catalogue languages (LANGUAGE_INFO); LanguageId 0 is "all" (LANGUAGE.Language_All).
CREATE TABLE wu_language (
  LanguageId INT NOT NULL PRIMARY KEY,
  ShortLanguage VARCHAR(16) NOT NULL,
  LongLanguage VARCHAR(64) NOT NULL,
  Enabled TINYINT(1) NOT NULL DEFAULT 1,
  LastChangeTime DATETIME NOT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Categories: CategoryType = PMTypes.EnmCatType (1 classification, 2 company, 3 product family, 4 product,
-- 5 add-servicing package, 6 product/architecture/edition/language);
-- ProdType is what sync settings show ("Product", "Product Family").
CREATE TABLE wu_category (
  CategoryId CHAR(36) NOT NULL PRIMARY KEY,
  CategoryType TINYINT NOT NULL,
  ParentId CHAR(36) NULL,
  Name VARCHAR(255) NOT NULL,
  ProdType VARCHAR(32) NULL,
  LastChangeTime DATETIME NOT NULL,
  KEY (CategoryType, LastChangeTime)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------- catalogue (written by the sync agent)
-- Revisions: UpdateTypeId 1 software, 2 driver, 3 category, 4 detectoid;
-- MsrcSeverity = PMTypes.UpdtSeverity; IsLocallyPublished = a non-Microsoft update published here.
CREATE TABLE wu_revision (
  RevisionId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  UpdateId CHAR(36) NOT NULL,
  RevisionNumber INT NOT NULL,
  UpdateTypeId TINYINT NOT NULL DEFAULT 1,
  CategoryTypeLevel TINYINT NOT NULL DEFAULT 0,
  IsLeaf TINYINT(1) NOT NULL DEFAULT 1,
  IsLatestRevision TINYINT(1) NOT NULL DEFAULT 1,
  IsResolved TINYINT(1) NOT NULL DEFAULT 1,
  IsExpired TINYINT(1) NOT NULL DEFAULT 0,
  HasPrerequisite TINYINT(1) NOT NULL DEFAULT 0,
  IsLocallyPublished TINYINT(1) NOT NULL DEFAULT 0,
  LastChangeTime DATETIME NOT NULL,
  XmlUpdateBlobCompressed MEDIUMBLOB NULL,
  Title VARCHAR(512) NULL,
  Description TEXT NULL,
  EulaUrl VARCHAR(1024) NULL,
  BulletinId VARCHAR(32) NULL,
  KBArticleId VARCHAR(32) NULL,
  MoreInfoUrl VARCHAR(1024) NULL,
  MsrcSeverity TINYINT NOT NULL DEFAULT -1,
  Vendor VARCHAR(255) NULL,
  MaxDownloadSize BIGINT NOT NULL DEFAULT 0,
  UNIQUE KEY (UpdateId, RevisionNumber),
  KEY (LastChangeTime)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- XML fragments per revision: FragmentType = PMTypes.XmlUpdateFragmentType (1 core, 2 extended,
-- 4 localized properties, 5 EULA); LanguageCode '' for language-neutral fragments.
CREATE TABLE wu_revision_xml (
  RevisionId INT NOT NULL,
  FragmentType TINYINT NOT NULL,
  LanguageCode VARCHAR(16) NOT NULL DEFAULT '',
  Xml MEDIUMTEXT NOT NULL,
  PRIMARY KEY (RevisionId, FragmentType, LanguageCode)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE wu_revision_in_category (
  RevisionId INT NOT NULL,
  CategoryId CHAR(36) NOT NULL,
  PRIMARY KEY (RevisionId, CategoryId),
  KEY (CategoryId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The languages of a language-specific revision (wu_language ids); a revision without rows is language neutral.
CREATE TABLE wu_revision_language (
  RevisionId INT NOT NULL,
  LanguageId INT NOT NULL,
  PRIMARY KEY (RevisionId, LanguageId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Prerequisites: the revision needs, for each GroupNo, one of the group's updates installed.
CREATE TABLE wu_prerequisite (
  RevisionId INT NOT NULL,
  GroupNo INT NOT NULL,
  PrereqUpdateId CHAR(36) NOT NULL,
  PRIMARY KEY (RevisionId, GroupNo, PrereqUpdateId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The root revisions (no prerequisite).
CREATE VIEW wu_rev_no_prereq AS
  SELECT RevisionId AS RevId FROM wu_revision WHERE HasPrerequisite = 0;

CREATE TABLE wu_supersedence (
  RevisionId INT NOT NULL,
  SupersededUpdateId CHAR(36) NOT NULL,
  PRIMARY KEY (RevisionId, SupersededUpdateId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE wu_update_cve (
  RevisionId INT NOT NULL,
  CveId VARCHAR(32) NOT NULL,
  PRIMARY KEY (RevisionId, CveId)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Files: MUUrl is where the upstream server has the file, UssUrl where a parent PM server has it.
CREATE TABLE wu_file (
  FileDigest BINARY(20) NOT NULL PRIMARY KEY,
  FileName VARCHAR(255) NOT NULL,
  Size BIGINT NOT NULL DEFAULT 0,
  MUUrl VARCHAR(1024) NULL,
  UssUrl VARCHAR(1024) NULL,
  IsDownloaded TINYINT(1) NOT NULL DEFAULT 0
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- PatchingType 0 full file; LanguageCode '' for language-neutral files.
CREATE TABLE wu_file_for_revision (
  RevisionId INT NOT NULL,
  FileDigest BINARY(20) NOT NULL,
  PatchingType TINYINT NOT NULL DEFAULT 0,
  LanguageCode VARCHAR(16) NOT NULL DEFAULT '',
  IsEula TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (RevisionId, FileDigest),
  KEY (FileDigest)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE wu_keys_for_files (
  FileDigest BINARY(20) NOT NULL PRIMARY KEY,
  DecryptionKeys VARBINARY(1024) NOT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Deployment per revision (Action = PMTypes.DeploymentAction); a revision without a row gets the default.
CREATE TABLE wu_deployment (
  RevisionId INT NOT NULL PRIMARY KEY,
  Action TINYINT NOT NULL DEFAULT 0,
  Deadline VARCHAR(32) NULL,
  IsAssigned TINYINT(1) NOT NULL DEFAULT 1,
  LastChangeTime DATETIME NOT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------- per-client state (client web service)
-- CachedSyncType = PMTypes.EnmSYNC_TYPE; the lists are packed revision ids.
CREATE TABLE wu_cached_updates (
  ClientId CHAR(36) NOT NULL,
  CachedSyncType TINYINT NOT NULL,
  BinaryData MEDIUMBLOB NULL,
  InstalledNonLeafSoFar MEDIUMBLOB NULL,
  ModifiedTime DATETIME NOT NULL,
  PRIMARY KEY (ClientId, CachedSyncType),
  KEY (ModifiedTime)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------- console (EPS), licence, EULA, events
-- Rows only the console gives: none until the console registers this server.
CREATE TABLE pm_eps_server (
  Id TINYINT NOT NULL PRIMARY KEY DEFAULT 1,
  EPSServerGuid CHAR(36) NOT NULL,
  EPSBaseUrl VARCHAR(512) NOT NULL,
  MajorVer INT NOT NULL DEFAULT 0,
  MinorVer INT NOT NULL DEFAULT 0,
  LanguageId INT NOT NULL DEFAULT 0,
  RebrandingId INT NOT NULL DEFAULT 0,
  TenantId VARCHAR(64) NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE pm_eps_license (
  Id TINYINT NOT NULL PRIMARY KEY DEFAULT 1,
  EPSServerId CHAR(36) NOT NULL,
  IsExpired TINYINT(1) NOT NULL,
  ExpiryDate DATETIME NOT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE pm_eula_acceptance (
  UpdateId CHAR(36) NOT NULL,
  RevisionNumber INT NOT NULL,
  IsAccepted TINYINT(1) NOT NULL,
  ChangedTime DATETIME NOT NULL,
  PRIMARY KEY (UpdateId, RevisionNumber)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Events still to report to the console (PMTypes.PmEventInfo); Notified = 1 once reported.
CREATE TABLE pm_event (
  EventCode INT UNSIGNED NOT NULL PRIMARY KEY,
  EventErrorCode INT UNSIGNED NOT NULL DEFAULT 0,
  IncidentDate DATETIME NOT NULL,
  Notified TINYINT(1) NOT NULL DEFAULT 0
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------- downloads
-- Status = PMTypes.EnmDOWNLOAD_Q_STATUS; NotifyPending = 1 while the result is still to be reported;
-- RetryCount/UpdatedTime: transient failures so far and when the last one happened (download service).
CREATE TABLE pm_download_queue (
  UpdateId CHAR(36) NOT NULL,
  RevisionNumber INT NOT NULL,
  DownloadType TINYINT NOT NULL DEFAULT 0,
  Status TINYINT NOT NULL DEFAULT 0,
  ErrorCode INT NOT NULL DEFAULT 0,
  BitsJobId CHAR(36) NULL,
  NotifyPending TINYINT(1) NOT NULL DEFAULT 0,
  QueuedTime DATETIME NOT NULL,
  UpdatedTime DATETIME NULL,
  RetryCount INT NOT NULL DEFAULT 0,
  PRIMARY KEY (UpdateId, RevisionNumber)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE pm_download_digest_queue (
  FileDigest BINARY(20) NOT NULL PRIMARY KEY,
  Status TINYINT NOT NULL DEFAULT 0,
  ErrorCode INT NOT NULL DEFAULT 0,
  BitsJobId CHAR(36) NULL,
  NotifyPending TINYINT(1) NOT NULL DEFAULT 0,
  QueuedTime DATETIME NOT NULL,
  UpdatedTime DATETIME NULL,
  RetryCount INT NOT NULL DEFAULT 0
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Requests to the upstream server to fetch files first (sync agent's StartChainDownload):
-- by file digest or by update identity.
CREATE TABLE pm_chain_download (
  RequestId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  FileDigest BINARY(20) NULL,
  UpdateId CHAR(36) NULL,
  RevisionNumber INT NULL,
  RequestTime DATETIME NOT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
