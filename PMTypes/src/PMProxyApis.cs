using System;

namespace PMTypes
{
        public class UpdateIdTitle
        {
            /// <summary>
            /// Inside namespace PMTypes, this resolves to PMTypes.UpdateIdentity and not to
            /// PMTypes.ServerServer.UpdateIdentity. The two types are distinct and are not
            /// assignable to each other.
            /// </summary>
            public UpdateIdentity UpdateId;

            /// <summary>
            /// This is the display title paired with the id. It is used for the Superseded and
            /// Superseding lists.
            /// </summary>
            public string Title;
        }
        
        /// <summary>
        /// Update information of an Update
        /// </summary>
        public class PMUpdateInformation
        {
            /// <summary>
            /// Fully qualified update id
            /// </summary>
            public UpdateIdentity UpdateID;

            /// <summary>
            /// Title of the update
            /// </summary>
            public string Title;

            /// <summary>
            /// Description
            /// </summary>
            public string Desc;

            /// <summary>
            /// EULA url
            /// </summary>
            public string EulaURL;

            /// <summary>
            /// Microsoft bulletin
            /// </summary>
            public string BulletinId;

            /// <summary>
            /// Microsoft knowledgebase
            /// </summary>
            public string KBID;

            /// <summary>
            /// Referance URL
            /// </summary>
            public string ReferenceUrl;

            /// <summary>
            /// critical type identification provided by Microsoft for this update
            /// </summary>
            public UpdtSeverity Severity;

            /// <summary>
            /// Different classification like critical update, hot fix etc.
            /// </summary>
            public string[] Classifications;

            /// <summary>
            /// Applications for this update
            /// </summary>
            public string[] Applications;

            /// <summary>
            /// family of applications this update applies to
            /// </summary>
            public string[] AppFamily;

            /// <summary>
            /// Company that provide this update
            /// </summary>
            public string Vendor;

            /// <summary>
            /// CVE ids
            /// </summary>
            public string[] CVEIDs;

            /// <summary>
            /// Gives the status whether the Update is downloaded or not
            /// </summary>
            public bool IsPatchDownloaded;

            /// <summary>
            /// superseded updates
            /// </summary>
            public UpdateIdTitle[] Superseded;

            /// <summary>
            /// superseding updates
            /// </summary>
            public UpdateIdTitle[] Superseding;

            /// <summary>
            /// max download size
            /// </summary>
            public long MaxDownloadSize;
        }

        /// <summary>
        /// Sync History
        /// </summary>
	    public class SyncHistory
        {
            /// <summary>
            /// Error code
            /// </summary>
            public uint uiErrorCode;

            /// <summary>
            /// sync indication time
            /// </summary>
            public DateTime SyncTime;

            /// <summary>
            /// sync status
            /// </summary>
            public EnmSyncStatus SyncStatus;
        }

        /// <summary>
        /// Internet proxy settings
        /// </summary>
        public class InetProxySettings
        {
            /// <summary>
            /// Proxy server name
            /// </summary>
            public string ProxyServer;
            
            /// <summary>
            /// Port number
            /// </summary>
            public int Port;

            /// <summary>
            /// User authentication
            /// </summary>
            public bool IsProxyAuthEnabed;

            /// <summary>
            /// user name
            /// </summary>
            public string UserName;

            /// <summary>
            /// Password
            /// </summary>
            public string Password;
        }
        
        /// <summary>
        /// Download update status
        /// </summary>
        public class UpdateDownloadStatus
        {
            /// <summary>
            /// Error code
            /// </summary>
            public uint ErrorCode;

            /// <summary>
            /// Update id
            /// </summary>
            public UpdateIdentity UpdateId;

        }

        /// <summary>
        /// Sync start config parameter
        /// </summary>
        public class SyncStartConfig
        {
            /// <summary>
            /// Different languages
            /// </summary>
            public int[] Languages;

            /// <summary>
            /// Different categories
            /// </summary>
            public Guid[] Categories;

            /// <summary>
            /// Different products
            /// </summary>
            public Guid[] Products;
        }

        /// <summary>
        /// Provide server information
        /// </summary>
        public class ServerHostInfo
        {
            /// <summary>
            /// Port for connecting
            /// </summary>
            public int Port;

            /// <summary>
            /// Server Host name
            /// </summary>
            public string Host;

            /// <summary>
            /// Is SSL enabled server
            /// </summary>
            public bool SSLEnabled;
        }

        /// <summary>
        /// EPS Server Information
        /// </summary>
        public class EPSServerInfo
        {
            /// <summary>
            /// EPS server GUID
            /// </summary>
            public Guid  EPSServerGuid;

            /// <summary>
            /// EPS base URL
            /// </summary>
            public string EPSBaseUrl;
            
            /// <summary>
            /// major version
            /// </summary>
            public int MajorVer;

            /// <summary>
            /// Minor version
            /// </summary>
            public int MinorVer;

            /// <summary>
            /// language id
            /// </summary>
            public int LanguageId;

            /// <summary>
            /// Rebranding id
            /// </summary>
            public int RebrandingId;
            /// <summary>
            /// Microsoft Intune tenant Id
            /// </summary>
            public string tenantId;
        }

        /// <summary>
        /// PM Server information
        /// </summary>
        public class PMServerInfo
        {
            /// <summary>
            /// PM server GUID
            /// </summary>
            public Guid  PMServerGuid;

            /// <summary>
            /// major version
            /// </summary>
            public int MajorVer;

            /// <summary>
            /// Minor version
            /// </summary>
            public int MinorVer;

            /// <summary>
            /// language id
            /// </summary>
            public int LanguageId;

            /// <summary>
            /// Rebranding id
            /// </summary>
            public int RebrandingId;
        }


        /// <summary>
        /// Update Download Type
        /// </summary>
        public enum DownloadUpdateType
        {
            /// <summary>
            /// speciafed through caller application
            /// </summary>
            ON_DEMAND,

            /// <summary>
            /// Automatic (Chosen by PM)
            /// </summary>
            AUTOMATIC
        };

        /// <summary>
        /// Updates to be downloaded;
        /// </summary>
        public class DownloadUpdateInfo
        {           

            /// <summary>
            /// Type of download to find the updates to be downloaded
            /// </summary>
            public DownloadUpdateType DownloadType;  
      
            /// <summary>
            /// The Array consists of all the Update Ids to be downloaded
            /// </summary>
            public UpdateIdentity[] UpdateIdsToDownload;  
        };

        /// <summary>
        /// A metadata structure to hold information related to sync filter
        /// This structure will be used build the XML for the WU server sync Prepare XML
        /// It holds the list of categories , languages and products available
        /// to the user with their availability and selection status
        /// </summary>
        public class SyncFilterMetadata 
        {
            /// <summary>
            /// Anchor value supplied by WU for prepare xml
            /// </summary>
            public long Anchor;

            /// <summary>
            /// An array of SyncFilterLanguage objects to hold the languages
            /// </summary>
            public SyncFilterMetadata.SyncFilterLanguage[] Languages;

            /// <summary>
            /// An array of SyncFilterCategory objects to hold the categories
            /// </summary>
            public SyncFilterMetadata.SyncFilterCategory[] Categories;

            /// <summary>
            /// An array of SyncFilterProduct objects to hold the products
            /// </summary>
            public SyncFilterMetadata.SyncFilterProduct[] Products;

            /// <summary>
            /// A structure to hold the metada related to a Product
            /// Holds the Id given by WU, the ParentId
            /// Holds the name and whether it is selected or not
            /// </summary>
            public class SyncFilterProduct 
            {
                /// <summary>
                /// Holds the guid of the product as given by WU
                /// </summary>
                public Guid ProdID;

                /// <summary>
                /// Holds the guid of the product family the product belongs to
                /// </summary>
                public Guid ParentID;

                /// <summary>
                /// Holds the display name of the product
                /// </summary>
                public string ProdName;

                /// <summary>
                /// Holds the product type "Product" or "Product Family"
                /// </summary>
                public string ProdType;

                /// <summary>
                /// Specifies whether the product is selected or not
                /// </summary>
                public bool IsSelected;
            }

            /// <summary>
            /// A structure to hold the metada related to a Language
            /// Holds the LangID given by WU
            /// Holds the name and whether it is selected or not
            /// </summary>
            public class SyncFilterLanguage 
            {
                /// <summary>
                /// Holds the LangId of the language as given by WU
                /// </summary>
                public int LangID;

                /// <summary>
                /// Holds the display name of the language
                /// </summary>
                public string LangName;

                /// <summary>
                /// Specifies whether the language is selected or not
                /// </summary>
                public bool IsSelected;
            }

            /// <summary>
            /// A structure to hold the metada related to a Category
            /// Holds the Id given by WU
            /// Holds the name and whether it is selected or not
            /// </summary>
            public class SyncFilterCategory
            {
                /// <summary>
                /// Holds the guid of the Classification product as given by WU
                /// </summary>
                public Guid  CatID;

                /// <summary>
                /// Holds the display name of the classification product
                /// </summary>
                public string CatName;

                /// <summary>
                /// Specifies whether the category is selected or not
                /// </summary>
                public bool IsSelected;
            }

        };
        
        /// <summary>
        /// Represents the event related information
        /// </summary>
        public class PmEventInfo
        {
            /// <summary>
            /// Date and time of the incident
            /// </summary>
            public DateTime dtIncidentDate;

            /// <summary>
            /// Holds the error code for which the event got publised
            /// </summary>
            public uint uiEventCode;   

            /// <summary>
            /// Additional Error Code
            /// </summary>
            public uint uiEventErrorCode;
        };

        /// <summary>
        /// Product license information
        /// </summary>
        public class ProductLicenseInfo
        {   
            /// <summary>
            /// EPS server guid
            /// </summary> 
            public Guid EPSServerID;

            /// <summary>
            /// whether license is expired or not
            /// </summary>
            public bool  IsExpired;

            /// <summary>
            /// expiry date if any
            /// </summary>
            public DateTime ExpiryDate;
        };

        /// <summary>
        /// This structure holds UpdateId and Eula Url of that Update and also ErrorCode if any.
        /// </summary>
        [Serializable]
        public class UpdateEulaURLInfo
        {
            /// <summary>
            /// This may be null or empty when ErrorCode reports a failure for this update.
            /// </summary>
            public string EulaURL;

            /// <summary>
            /// The id is stored as a plain Guid plus RevisionNumber rather than as an
            /// UpdateIdentity. A caller must copy both fields to rebuild the full revision
            /// identity.
            /// </summary>
            public Guid UpdateId;

            public int RevisionNumber;

            /// <summary>
            /// This is an int, while the other error codes in these types are uint. Values carried
            /// between the two need an explicit cast, and codes with the high bit set come out
            /// negative here.
            /// </summary>
            public int ErrorCode;

            /// <summary>
            /// This is a string view of UpdateId for callers that handle ids as text. XmlIgnore
            /// keeps it out of the XML so the id is written only once, through the Guid field.
            /// </summary>
            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public string StrUpdateID
            {
                get
                {
                    // Guid.ToString() gives the "D" format: 32 lowercase hex digits in 8-4-4-4-12
                    // hyphenated groups, with no braces. String comparisons against ids taken from
                    // elsewhere must match that casing and layout.
                    return UpdateId.ToString();
                }
                set
                {
                    // new Guid(string) throws ArgumentNullException on null and FormatException on
                    // text it cannot parse. UpdateId is left unchanged when that happens. Braced,
                    // parenthesised and 32-digit forms are accepted as well as the hyphenated one.
                    UpdateId = new Guid(value);
                }
            }
        }

        /// <summary>
        /// This structure holds UpdateId and whether Eula is accepted or not.
        /// </summary>
        public class UpdateIDEulaStatus
        {
            /// <summary>
            /// This defaults to false when the object is constructed without it being set.
            /// </summary>
            public bool IsEulaAccepted;

            /// <summary>
            /// This resolves to PMTypes.UpdateIdentity, so the acceptance state applies to one
            /// specific revision of the update, not to every revision sharing the Guid.
            /// </summary>
            public UpdateIdentity UpdateId;

        }
}
