-- STAND-IN for the upstream catalogue: what a sync from the upstream server (Microsoft Update) would have stored,
-- plus this server's own configuration. Loaded once by scripts/start-server after schema.sql, which replaces
-- @VAR@ (var/), @HTTP_PORT@ and @UPSTREAM_PORT@. The files it names are in stubs/upstream/files (digests = their SHA-1),
-- served by the upstream file server stand-in at http://127.0.0.1:@UPSTREAM_PORT@/. No console (EPS) or licence rows:
-- only the console gives those. Times are UTC.

INSERT INTO wu_dss_config (ServerId, FullDomainName, LastChangeTime, IsRegRequired, MaxUpdatesPerRequest,
  MaxExtendedUpdatesPerRequest, ClientServerProtocolVersion, ServerServerProtocolVersion, LastSyncTime, HttpUrl,
  FileServerUrl, LocalContentPath, SrvThreadCount, PMLocale, DownloadRetryTimeoutValue, DownloadRetryMaxCount,
  DownloadCheckMaxTimeout, UssType, UssServerUrl, ServicePort, VersionMajor, VersionMinor, LanguageId, RebrandingId)
VALUES ('5e0c3d9a-8b21-4f47-a6d3-7c1e2b9f4a60', 'localhost', '2025-06-01 12:00:00', 0, 100,
  50, '3.2', '1.20', '2025-06-01 11:05:00', 'http://127.0.0.1:@HTTP_PORT@/',
  'http://127.0.0.1:@HTTP_PORT@', '@VAR@/content', 4, 'en', 60, 3,
  30, 0, '', @HTTP_PORT@, 1, 0, 1033, 0);

INSERT INTO wu_authorization (PlugInId, ServiceUrl) VALUES
  ('SimpleTargeting', 'http://127.0.0.1:@HTTP_PORT@/SimpleAuthWebService/SimpleAuthWebService.asmx');

INSERT INTO wu_sync_history (Status, SyncTime, Message, Notify, ErrorCode) VALUES (0, '2025-06-01 11:05:00', 'Sync completed', 0, 0);

INSERT INTO pm_sync_schedule (Id, Enabled, Day, StartTime, RepeatBy) VALUES (1, 0, 1, '02:00', 0);

-- LanguageId 0 is "all".
INSERT INTO wu_language (LanguageId, ShortLanguage, LongLanguage, Enabled, LastChangeTime) VALUES
  (0, 'all', 'all', 1, '2025-05-01 00:00:00'),
  (1033, 'en', 'English', 1, '2025-05-01 00:00:00'),
  (1031, 'de', 'German', 1, '2025-05-01 00:00:00'),
  (1036, 'fr', 'French', 0, '2025-05-01 00:00:00');

-- Product family, products (CategoryType 3, 4) and classifications (1); each category is also a revision.
INSERT INTO wu_category (CategoryId, CategoryType, ParentId, Name, ProdType, LastChangeTime) VALUES
  ('6964aab4-c5b5-43bd-a17d-ffb4346a8e1d', 3, NULL, 'Windows', 'Product Family', '2025-05-01 00:00:00'),
  ('a3c2375d-0c8a-42f9-bce0-28333e198407', 4, '6964aab4-c5b5-43bd-a17d-ffb4346a8e1d', 'Windows 10', 'Product', '2025-05-01 00:00:00'),
  ('72e7624a-5b00-45d2-b92f-e561c0a6a160', 4, '6964aab4-c5b5-43bd-a17d-ffb4346a8e1d', 'Windows 11', 'Product', '2025-05-01 00:00:00'),
  ('e6cf1350-c01b-414d-a61f-263d14d133b4', 1, NULL, 'Critical Updates', NULL, '2025-05-01 00:00:00'),
  ('0fa1201d-4330-4fa8-8ae9-b877473b6441', 1, NULL, 'Security Updates', NULL, '2025-05-01 00:00:00'),
  ('cd5ffd1e-e932-4e3a-bf74-18bf0b1bbd83', 1, NULL, 'Updates', NULL, '2025-05-01 00:00:00');
-- An add-servicing package (CategoryType 5) and the product/architecture/edition/language category (6) it pairs
-- with in a client's category scan (ClientWebService StartCategoryScan).
INSERT INTO wu_category (CategoryId, CategoryType, ParentId, Name, ProdType, LastChangeTime) VALUES
  ('9b4e1a27-3c58-4d6f-8e90-1a2b3c4d5e61', 5, NULL, 'Windows 10 servicing package', NULL, '2025-05-01 00:00:00'),
  ('4d7c2e19-8a36-4b51-9f02-6e5d4c3b2a17', 6, NULL, 'Windows 10 x64 Enterprise en-US', NULL, '2025-05-01 00:00:00');

-- Revisions: UpdateTypeId 1 software, 3 category. U2 has two revisions (the older not latest) and needs U1
-- (the prerequisite chain); U2 supersedes U4; RevisionId 106 is the locally published update.
INSERT INTO wu_revision (RevisionId, UpdateId, RevisionNumber, UpdateTypeId, IsLeaf, IsLatestRevision, HasPrerequisite,
  IsLocallyPublished, LastChangeTime, Title, Description, KBArticleId, BulletinId, MsrcSeverity, Vendor, MaxDownloadSize, EulaUrl) VALUES
  (1, '6964aab4-c5b5-43bd-a17d-ffb4346a8e1d', 100, 3, 0, 1, 0, 0, '2025-05-01 00:00:00', 'Windows', 'Windows', NULL, NULL, -1, 'Microsoft', 0, NULL),
  (2, 'a3c2375d-0c8a-42f9-bce0-28333e198407', 100, 3, 0, 1, 0, 0, '2025-05-01 00:00:00', 'Windows 10', 'Windows 10', NULL, NULL, -1, 'Microsoft', 0, NULL),
  (3, '72e7624a-5b00-45d2-b92f-e561c0a6a160', 100, 3, 0, 1, 0, 0, '2025-05-01 00:00:00', 'Windows 11', 'Windows 11', NULL, NULL, -1, 'Microsoft', 0, NULL),
  (4, 'e6cf1350-c01b-414d-a61f-263d14d133b4', 100, 3, 0, 1, 0, 0, '2025-05-01 00:00:00', 'Critical Updates', 'Critical Updates', NULL, NULL, -1, 'Microsoft', 0, NULL),
  (5, '0fa1201d-4330-4fa8-8ae9-b877473b6441', 100, 3, 0, 1, 0, 0, '2025-05-01 00:00:00', 'Security Updates', 'Security Updates', NULL, NULL, -1, 'Microsoft', 0, NULL),
  (6, 'cd5ffd1e-e932-4e3a-bf74-18bf0b1bbd83', 100, 3, 0, 1, 0, 0, '2025-05-01 00:00:00', 'Updates', 'Updates', NULL, NULL, -1, 'Microsoft', 0, NULL),
  (101, 'b8f2c3a1-5d47-4e0b-9c61-0a7e2f4d3b01', 200, 1, 0, 1, 0, 0, '2025-05-10 08:00:00', 'Servicing Stack Update for Windows 10 (KB5000101)', 'Makes the servicing stack ready for later updates.', '5000101', NULL, -1, 'Microsoft', 67, NULL),
  (102, 'c4e9d7f2-1a36-4b58-8e27-6f0b3c5a9d02', 200, 1, 1, 0, 1, 0, '2025-05-12 08:00:00', 'Cumulative Update for Windows 10 (KB5000102)', 'Security fixes for Windows 10.', '5000102', 'MS25-002', 3, 'Microsoft', 71, NULL),
  (103, 'c4e9d7f2-1a36-4b58-8e27-6f0b3c5a9d02', 201, 1, 1, 1, 1, 0, '2025-05-14 08:00:00', 'Cumulative Update for Windows 10 (KB5000102)', 'Security fixes for Windows 10 (revised).', '5000102', 'MS25-002', 3, 'Microsoft', 71, NULL),
  (104, 'd1a5b8e4-7c29-4f63-a0d4-2e8f6b1c7e03', 200, 1, 1, 1, 0, 0, '2025-05-15 08:00:00', 'Security Update for Windows 11 (KB5000104)', 'Security fixes for Windows 11.', '5000104', 'MS25-004', 2, 'Microsoft', 60, NULL),
  (105, 'e7c3f1b9-4d82-4a15-b6e9-9d2a5c8f0e04', 200, 1, 1, 1, 0, 0, '2025-05-05 08:00:00', 'Update for Windows 10 (KB5000105)', 'Reliability fixes for Windows 10.', '5000105', NULL, -1, 'Microsoft', 63, NULL),
  (106, 'f3b6e2d8-9a14-4c70-8f53-1b7d4e9a2f05', 1, 1, 1, 1, 0, 1, '2025-05-20 08:00:00', 'Contoso Tool 2.1', 'Contoso Tool 2.1, published on this server.', NULL, NULL, 1, 'Contoso Ltd.', 70, 'http://127.0.0.1:@UPSTREAM_PORT@/contoso-tool-eula.txt');

INSERT INTO wu_revision_in_category (RevisionId, CategoryId) VALUES
  (101, 'e6cf1350-c01b-414d-a61f-263d14d133b4'), (101, 'a3c2375d-0c8a-42f9-bce0-28333e198407'),
  (102, '0fa1201d-4330-4fa8-8ae9-b877473b6441'), (102, 'a3c2375d-0c8a-42f9-bce0-28333e198407'),
  (103, '0fa1201d-4330-4fa8-8ae9-b877473b6441'), (103, 'a3c2375d-0c8a-42f9-bce0-28333e198407'),
  (104, '0fa1201d-4330-4fa8-8ae9-b877473b6441'), (104, '72e7624a-5b00-45d2-b92f-e561c0a6a160'),
  (105, 'cd5ffd1e-e932-4e3a-bf74-18bf0b1bbd83'), (105, 'a3c2375d-0c8a-42f9-bce0-28333e198407'),
  (106, 'cd5ffd1e-e932-4e3a-bf74-18bf0b1bbd83'), (106, '72e7624a-5b00-45d2-b92f-e561c0a6a160'),
  (2, '6964aab4-c5b5-43bd-a17d-ffb4346a8e1d'), (3, '6964aab4-c5b5-43bd-a17d-ffb4346a8e1d');

-- The languages of language-specific revisions (the others are language neutral): the Contoso tool is English only.
INSERT INTO wu_revision_language (RevisionId, LanguageId) VALUES (106, 1033);

INSERT INTO wu_prerequisite (RevisionId, GroupNo, PrereqUpdateId) VALUES (102, 1, 'b8f2c3a1-5d47-4e0b-9c61-0a7e2f4d3b01'), (103, 1, 'b8f2c3a1-5d47-4e0b-9c61-0a7e2f4d3b01');
INSERT INTO wu_supersedence (RevisionId, SupersededUpdateId) VALUES (103, 'e7c3f1b9-4d82-4a15-b6e9-9d2a5c8f0e04');
INSERT INTO wu_update_cve (RevisionId, CveId) VALUES (102, 'CVE-2025-10102'), (103, 'CVE-2025-10102'), (104, 'CVE-2025-10104');

-- XML fragments: FragmentType 1 core, 2 extended, 4 localized properties, 5 EULA.
INSERT INTO wu_revision_xml (RevisionId, FragmentType, LanguageCode, Xml) VALUES
  (1, 1, '', '<UpdateIdentity UpdateID="6964aab4-c5b5-43bd-a17d-ffb4346a8e1d" RevisionNumber="100" /><Properties UpdateType="Category" /><HandlerSpecificData type="Category"><CategoryInformation CategoryType="ProductFamily" /></HandlerSpecificData>'),
  (1, 4, 'en', '<LocalizedProperties><Language>en</Language><Title>Windows</Title></LocalizedProperties>'),
  (2, 1, '', '<UpdateIdentity UpdateID="a3c2375d-0c8a-42f9-bce0-28333e198407" RevisionNumber="100" /><Properties UpdateType="Category" /><HandlerSpecificData type="Category"><CategoryInformation CategoryType="Product" /></HandlerSpecificData>'),
  (2, 4, 'en', '<LocalizedProperties><Language>en</Language><Title>Windows 10</Title></LocalizedProperties>'),
  (3, 1, '', '<UpdateIdentity UpdateID="72e7624a-5b00-45d2-b92f-e561c0a6a160" RevisionNumber="100" /><Properties UpdateType="Category" /><HandlerSpecificData type="Category"><CategoryInformation CategoryType="Product" /></HandlerSpecificData>'),
  (3, 4, 'en', '<LocalizedProperties><Language>en</Language><Title>Windows 11</Title></LocalizedProperties>'),
  (4, 1, '', '<UpdateIdentity UpdateID="e6cf1350-c01b-414d-a61f-263d14d133b4" RevisionNumber="100" /><Properties UpdateType="Category" /><HandlerSpecificData type="Category"><CategoryInformation CategoryType="UpdateClassification" /></HandlerSpecificData>'),
  (4, 4, 'en', '<LocalizedProperties><Language>en</Language><Title>Critical Updates</Title></LocalizedProperties>'),
  (5, 1, '', '<UpdateIdentity UpdateID="0fa1201d-4330-4fa8-8ae9-b877473b6441" RevisionNumber="100" /><Properties UpdateType="Category" /><HandlerSpecificData type="Category"><CategoryInformation CategoryType="UpdateClassification" /></HandlerSpecificData>'),
  (5, 4, 'en', '<LocalizedProperties><Language>en</Language><Title>Security Updates</Title></LocalizedProperties>'),
  (6, 1, '', '<UpdateIdentity UpdateID="cd5ffd1e-e932-4e3a-bf74-18bf0b1bbd83" RevisionNumber="100" /><Properties UpdateType="Category" /><HandlerSpecificData type="Category"><CategoryInformation CategoryType="UpdateClassification" /></HandlerSpecificData>'),
  (6, 4, 'en', '<LocalizedProperties><Language>en</Language><Title>Updates</Title></LocalizedProperties>'),
  (101, 1, '', '<UpdateIdentity UpdateID="b8f2c3a1-5d47-4e0b-9c61-0a7e2f4d3b01" RevisionNumber="200" /><Properties UpdateType="Software" /><ApplicabilityRules><IsInstalled><False /></IsInstalled><IsInstallable><True /></IsInstallable></ApplicabilityRules>'),
  (101, 2, '', '<ExtendedProperties DefaultPropertiesLanguage="en" MaxDownloadSize="67" MinDownloadSize="0"><InstallationBehavior RebootBehavior="CanRequestReboot" /></ExtendedProperties><Files><File Digest="9pQBS/96mX4BTOUzZnumEkrvoZs=" DigestAlgorithm="SHA1" FileName="win10-ssu-x64.cab" Size="67" Modified="2025-05-10T08:00:00Z" /></Files>'),
  (101, 4, 'en', '<LocalizedProperties><Language>en</Language><Title>Servicing Stack Update for Windows 10 (KB5000101)</Title><Description>Makes the servicing stack ready for later updates.</Description></LocalizedProperties>'),
  (102, 1, '', '<UpdateIdentity UpdateID="c4e9d7f2-1a36-4b58-8e27-6f0b3c5a9d02" RevisionNumber="200" /><Properties UpdateType="Software" /><Relationships><Prerequisites><UpdateIdentity UpdateID="b8f2c3a1-5d47-4e0b-9c61-0a7e2f4d3b01" /></Prerequisites></Relationships><ApplicabilityRules><IsInstalled><False /></IsInstalled><IsInstallable><True /></IsInstallable></ApplicabilityRules>'),
  (102, 2, '', '<ExtendedProperties DefaultPropertiesLanguage="en" MaxDownloadSize="71" MinDownloadSize="0"><InstallationBehavior RebootBehavior="CanRequestReboot" /></ExtendedProperties><Files><File Digest="oajLad8LqMicRJNAHqCNUP4R0AQ=" DigestAlgorithm="SHA1" FileName="win10-cu-x64.cab" Size="71" Modified="2025-05-12T08:00:00Z" /></Files>'),
  (102, 4, 'en', '<LocalizedProperties><Language>en</Language><Title>Cumulative Update for Windows 10 (KB5000102)</Title><Description>Security fixes for Windows 10.</Description></LocalizedProperties>'),
  (103, 1, '', '<UpdateIdentity UpdateID="c4e9d7f2-1a36-4b58-8e27-6f0b3c5a9d02" RevisionNumber="201" /><Properties UpdateType="Software" /><Relationships><Prerequisites><UpdateIdentity UpdateID="b8f2c3a1-5d47-4e0b-9c61-0a7e2f4d3b01" /></Prerequisites></Relationships><ApplicabilityRules><IsInstalled><False /></IsInstalled><IsInstallable><True /></IsInstallable></ApplicabilityRules>'),
  (103, 2, '', '<ExtendedProperties DefaultPropertiesLanguage="en" MaxDownloadSize="71" MinDownloadSize="0"><InstallationBehavior RebootBehavior="CanRequestReboot" /></ExtendedProperties><Files><File Digest="oajLad8LqMicRJNAHqCNUP4R0AQ=" DigestAlgorithm="SHA1" FileName="win10-cu-x64.cab" Size="71" Modified="2025-05-14T08:00:00Z" /></Files>'),
  (103, 4, 'en', '<LocalizedProperties><Language>en</Language><Title>Cumulative Update for Windows 10 (KB5000102)</Title><Description>Security fixes for Windows 10 (revised).</Description></LocalizedProperties>'),
  (104, 1, '', '<UpdateIdentity UpdateID="d1a5b8e4-7c29-4f63-a0d4-2e8f6b1c7e03" RevisionNumber="200" /><Properties UpdateType="Software" /><Relationships><Prerequisites><UpdateIdentity UpdateID="b8f2c3a1-5d47-4e0b-9c61-0a7e2f4d3b01" /></Prerequisites></Relationships><ApplicabilityRules><IsInstalled><False /></IsInstalled><IsInstallable><True /></IsInstallable></ApplicabilityRules>'),
  (104, 2, '', '<ExtendedProperties DefaultPropertiesLanguage="en" MaxDownloadSize="60" MinDownloadSize="0"><InstallationBehavior RebootBehavior="CanRequestReboot" /></ExtendedProperties><Files><File Digest="wfgdxFr59ccpDBSJye6Eeoxb9Tw=" DigestAlgorithm="SHA1" FileName="win11-security-x64.cab" Size="60" Modified="2025-05-15T08:00:00Z" /></Files>'),
  (104, 4, 'en', '<LocalizedProperties><Language>en</Language><Title>Security Update for Windows 11 (KB5000104)</Title><Description>Security fixes for Windows 11.</Description></LocalizedProperties>'),
  (105, 1, '', '<UpdateIdentity UpdateID="e7c3f1b9-4d82-4a15-b6e9-9d2a5c8f0e04" RevisionNumber="200" /><Properties UpdateType="Software" /><Relationships><Prerequisites><UpdateIdentity UpdateID="b8f2c3a1-5d47-4e0b-9c61-0a7e2f4d3b01" /></Prerequisites></Relationships><ApplicabilityRules><IsInstalled><False /></IsInstalled><IsInstallable><True /></IsInstallable></ApplicabilityRules>'),
  (105, 2, '', '<ExtendedProperties DefaultPropertiesLanguage="en" MaxDownloadSize="63" MinDownloadSize="0"><InstallationBehavior RebootBehavior="CanRequestReboot" /></ExtendedProperties><Files><File Digest="BQkbQTp9aeeRLrQSNX7smhEBOsY=" DigestAlgorithm="SHA1" FileName="win10-update-x64.cab" Size="63" Modified="2025-05-05T08:00:00Z" /></Files>'),
  (105, 4, 'en', '<LocalizedProperties><Language>en</Language><Title>Update for Windows 10 (KB5000105)</Title><Description>Reliability fixes for Windows 10.</Description></LocalizedProperties>'),
  (106, 1, '', '<UpdateIdentity UpdateID="f3b6e2d8-9a14-4c70-8f53-1b7d4e9a2f05" RevisionNumber="1" /><Properties UpdateType="Software" /><Relationships><Prerequisites><UpdateIdentity UpdateID="b8f2c3a1-5d47-4e0b-9c61-0a7e2f4d3b01" /></Prerequisites></Relationships><ApplicabilityRules><IsInstalled><False /></IsInstalled><IsInstallable><True /></IsInstallable></ApplicabilityRules>'),
  (106, 2, '', '<ExtendedProperties DefaultPropertiesLanguage="en" MaxDownloadSize="70" MinDownloadSize="0"><InstallationBehavior RebootBehavior="CanRequestReboot" /></ExtendedProperties><Files><File Digest="1tRjb1Pp+9S6otv1INMURSqCTXU=" DigestAlgorithm="SHA1" FileName="contoso-tool-2.1.msi" Size="70" Modified="2025-05-20T08:00:00Z" /></Files>'),
  (106, 4, 'en', '<LocalizedProperties><Language>en</Language><Title>Contoso Tool 2.1</Title><Description>Contoso Tool 2.1, published on this server.</Description></LocalizedProperties>'),
  (104, 4, 'de', '<LocalizedProperties><Language>de</Language><Title>Sicherheitsupdate für Windows 11 (KB5000104)</Title><Description>Sicherheitskorrekturen für Windows 11.</Description></LocalizedProperties>'),
  (106, 5, 'en', '<EulaFiles><File Digest="vbGG9glEH84H4v6EAddrafqtiRo=" DigestAlgorithm="SHA1" FileName="contoso-tool-eula.txt" Size="62" Language="en" /></EulaFiles>');

-- Files, their digests (SHA-1 of stubs/upstream/files/<FileName>) and where the upstream server has them.
INSERT INTO wu_file (FileDigest, FileName, Size, MUUrl, UssUrl) VALUES
  (X'D6D4636F53E9FBD4BAA2DBF520D314452A824D75', 'contoso-tool-2.1.msi', 70, 'http://127.0.0.1:@UPSTREAM_PORT@/contoso-tool-2.1.msi', 'http://127.0.0.1:@UPSTREAM_PORT@/contoso-tool-2.1.msi'),
  (X'BDB186F609441FCE07E2FE8401D76B69FAAD891A', 'contoso-tool-eula.txt', 62, 'http://127.0.0.1:@UPSTREAM_PORT@/contoso-tool-eula.txt', 'http://127.0.0.1:@UPSTREAM_PORT@/contoso-tool-eula.txt'),
  (X'A1A8CB69DF0BA8C89C4493401EA08D50FE11D004', 'win10-cu-x64.cab', 71, 'http://127.0.0.1:@UPSTREAM_PORT@/win10-cu-x64.cab', 'http://127.0.0.1:@UPSTREAM_PORT@/win10-cu-x64.cab'),
  (X'F694014BFF7A997E014CE533667BA6124AEFA19B', 'win10-ssu-x64.cab', 67, 'http://127.0.0.1:@UPSTREAM_PORT@/win10-ssu-x64.cab', 'http://127.0.0.1:@UPSTREAM_PORT@/win10-ssu-x64.cab'),
  (X'05091B413A7D69E7912EB412357EEC9A11013AC6', 'win10-update-x64.cab', 63, 'http://127.0.0.1:@UPSTREAM_PORT@/win10-update-x64.cab', 'http://127.0.0.1:@UPSTREAM_PORT@/win10-update-x64.cab'),
  (X'C1F81DC45AF9F5C7290C1489C9EE847A8C5BF53C', 'win11-security-x64.cab', 60, 'http://127.0.0.1:@UPSTREAM_PORT@/win11-security-x64.cab', 'http://127.0.0.1:@UPSTREAM_PORT@/win11-security-x64.cab');

INSERT INTO wu_file_for_revision (RevisionId, FileDigest, PatchingType, LanguageCode, IsEula) VALUES
  (101, X'F694014BFF7A997E014CE533667BA6124AEFA19B', 0, '', 0),
  (102, X'A1A8CB69DF0BA8C89C4493401EA08D50FE11D004', 0, '', 0),
  (103, X'A1A8CB69DF0BA8C89C4493401EA08D50FE11D004', 0, '', 0),
  (104, X'C1F81DC45AF9F5C7290C1489C9EE847A8C5BF53C', 0, '', 0),
  (105, X'05091B413A7D69E7912EB412357EEC9A11013AC6', 0, '', 0),
  (106, X'D6D4636F53E9FBD4BAA2DBF520D314452A824D75', 0, '', 0),
  (106, X'BDB186F609441FCE07E2FE8401D76B69FAAD891A', 0, 'en', 1);

INSERT INTO wu_keys_for_files (FileDigest, DecryptionKeys) VALUES
  (X'A1A8CB69DF0BA8C89C4493401EA08D50FE11D004', X'5A1C9E07B3D24F8196A0E2C47B3F8D15'),
  (X'C1F81DC45AF9F5C7290C1489C9EE847A8C5BF53C', X'C03B7E5D19A846F2B8E1047D6A93C25E');
