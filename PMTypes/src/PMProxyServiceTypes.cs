using System;
using PMTypes.ServerServer;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;
namespace PMTypes
{
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.0.30319.17929")]
        [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService")]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        public class ExtendedUpdateInfo
        {
            private UpdateData[] updatesField;

            private FileLocation[] fileLocationsField;

            private int[] outOfScopeRevisionIDsField;

            [System.Xml.Serialization.XmlArrayAttribute(Order = 0)]
            [System.Xml.Serialization.XmlArrayItemAttribute("Update")]
            public UpdateData[] Updates
            {
                get
                {
                    return this.updatesField;
                }
                set
                {
                    this.updatesField = value;
                }
            }
            
            [System.Xml.Serialization.XmlArrayAttribute(Order = 1)]
            public FileLocation[] FileLocations
            {
                get
                {
                    return this.fileLocationsField;
                }
                set
                {
                    this.fileLocationsField = value;
                }
            }
            
            [System.Xml.Serialization.XmlArrayAttribute(Order = 2)]
            public int[] OutOfScopeRevisionIDs
            {
                get
                {
                    return this.outOfScopeRevisionIDsField;
                }
                set
                {
                    this.outOfScopeRevisionIDsField = value;
                }
            }
        }
        
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.17929")]
        [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService")]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        public class Device
        {
            private string[] hardwareIDsField;

            private string[] compatibleIDsField;

            private InstalledDriver installedDriverField;

            public string[] HardwareIDs
            {
                get
                {
                    return this.hardwareIDsField;
                }
                set
                {
                    this.hardwareIDsField = value;
                }
            }
            

            public string[] CompatibleIDs
            {
                get
                {
                    return this.compatibleIDsField;
                }
                set
                {
                    this.compatibleIDsField = value;
                }
            }
            
            public InstalledDriver installedDriver
            {
                get
                {
                    return this.installedDriverField;
                }
                set
                {
                    this.installedDriverField = value;
                }
            }
        }
        
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.17929")]
        [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService")]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        public class InstalledDriver
        {
            private string matchingIDField;

            private System.DateTime driverVerDateField;

            private long driverVerVersionField;

            private string classField;

            private string manufacturerField;

            private string providerField;

            private string modelField;

            private System.Nullable<System.Guid> matchingComputerHWIDField;

            private bool matchingComputerHWIDFieldSpecified;

            private int driverRankField;

            public string MatchingID
            {
                get
                {
                    return this.matchingIDField;
                }
                set
                {
                    this.matchingIDField = value;
                }
            }
            
            public System.DateTime DriverVerDate
            {
                get
                {
                    return this.driverVerDateField;
                }
                set
                {
                    this.driverVerDateField = value;
                }
            }
            
            public long DriverVerVersion
            {
                get
                {
                    return this.driverVerVersionField;
                }
                set
                {
                    this.driverVerVersionField = value;
                }
            }
            
            public string Class
            {
                get
                {
                    return this.classField;
                }
                set
                {
                    this.classField = value;
                }
            }
            
            public string Manufacturer
            {
                get
                {
                    return this.manufacturerField;
                }
                set
                {
                    this.manufacturerField = value;
                }
            }
            
            public string Provider
            {
                get
                {
                    return this.providerField;
                }
                set
                {
                    this.providerField = value;
                }
            }
            
            public string Model
            {
                get
                {
                    return this.modelField;
                }
                set
                {
                    this.modelField = value;
                }
            }
            
            [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
            public System.Nullable<System.Guid> MatchingComputerHWID
            {
                get
                {
                    return this.matchingComputerHWIDField;
                }
                set
                {
                    this.matchingComputerHWIDField = value;
                }
            }
            
            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public bool MatchingComputerHWIDSpecified
            {
                get
                {
                    return this.matchingComputerHWIDFieldSpecified;
                }
                set
                {
                    this.matchingComputerHWIDFieldSpecified = value;
                }
            }
            
            public int DriverRank
            {
                get
                {
                    return this.driverRankField;
                }
                set
                {
                    this.driverRankField = value;
                }
            }
        }
        
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.17929")]
        [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService")]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        public class FileLocation
        {
            private byte[] fileDigestField;

            private string urlField;

            [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
            public byte[] FileDigest
            {
                get
                {
                    return this.fileDigestField;
                }
                set
                {
                    this.fileDigestField = value;
                }
            }
            
            public string Url
            {
                get
                {
                    return this.urlField;
                }
                set
                {
                    this.urlField = value;
                }
            }
        }
        
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.17929")]
        [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService")]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        public class Deployment
        {
            private int idField;

            private DeploymentAction actionField;

            private string deadlineField;

            private bool isAssignedField;
            
            private string lastChangeTimeField;
            
            private string downloadPriorityField;

            private string[] hardwareIdsField;
            
            private string autoSelectField;
            
            private string autoDownloadField;
            
            private string supersedenceBehaviorField;
            
            private string flagBitmaskField;

            public int ID
            {
                get
                {
                    return this.idField;
                }
                set
                {
                    this.idField = value;
                }
            }
            
            public DeploymentAction Action
            {
                get
                {
                    return this.actionField;
                }
                set
                {
                    this.actionField = value;
                }
            }
            
            public string Deadline
            {
                get
                {
                    return this.deadlineField;
                }
                set
                {
                    this.deadlineField = value;
                }
            }
            
            public bool IsAssigned
            {
                get
                {
                    return this.isAssignedField;
                }
                set
                {
                    this.isAssignedField = value;
                }
            }
            
            public string LastChangeTime
            {
                get
                {
                    return this.lastChangeTimeField;
                }
                set
                {
                    this.lastChangeTimeField = value;
                }
            }
            
            public string DownloadPriority
            {
                get
                {
                    return this.downloadPriorityField;
                }
                set
                {
                    this.downloadPriorityField = value;
                }
            }
            
            public string[] HardwareIds
            {
                get
                {
                    return this.hardwareIdsField;
                }
                set
                {
                    this.hardwareIdsField = value;
                }
            }
            
            public string AutoSelect
            {
                get
                {
                    return this.autoSelectField;
                }
                set
                {
                    this.autoSelectField = value;
                }
            }
            
            public string AutoDownload
            {
                get
                {
                    return this.autoDownloadField;
                }
                set
                {
                    this.autoDownloadField = value;
                }
            }
            
            public string SupersedenceBehavior
            {
                get
                {
                    return this.supersedenceBehaviorField;
                }
                set
                {
                    this.supersedenceBehaviorField = value;
                }
            }
            
            public string FlagBitmask
            {
                get
                {
                    return this.flagBitmaskField;
                }
                set
                {
                    this.flagBitmaskField = value;
                }
            }
        }
        
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.17929")]
        [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService")]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        public class UpdateIdentity
        {
            private System.Guid updateID;

            private int revisionNumber;
            
            public System.Guid UpdateID
            {
                get
                {
                    return this.updateID;
                }
                set
                {
                    this.updateID = value;
                }
            }
            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public string StrUpdateID
            {
                get
                {
                    return this.updateID.ToString();
                }
                set
                {
                    this.updateID = new Guid(value);
                }
            }
            public int RevisionNumber
            {
                get
                {
                    return this.revisionNumber;
                }
                set
                {
                    this.revisionNumber = value;
                }
            }
        }
        
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.17929")]
        [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService")]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        public class UpdateIdentityStatus
        {
            private System.Guid updateID;

            private int revisionNumber;

            private int downloadStatus;

            public System.Guid UpdateID
            {
                get
                {
                    return this.updateID;
                }
                set
                {
                    this.updateID = value;
                }
            }
            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public string StrUpdateID
            {
                get
                {
                    return this.updateID.ToString();
                }
                set
                {
                    this.updateID = new Guid(value);
                }
            }
            public int RevisionNumber
            {
                get
                {
                    return this.revisionNumber;
                }
                set
                {
                    this.revisionNumber = value;
                }
            }
            
            public int DownloadStatus
            {
                get
                {
                    return this.downloadStatus;
                }
                set
                {
                    this.downloadStatus = value;
                }
            }
        }

        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.17929")]
        [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService")]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        public class RefreshCacheResult
        {
            private int revisionIDField;

            private UpdateIdentity globalIDField;

            private bool isLeafField;

            private Deployment deploymentField;

            public int RevisionID
            {
                get
                {
                    return this.revisionIDField;
                }
                set
                {
                    this.revisionIDField = value;
                }
            }

            public UpdateIdentity GlobalID
            {
                get
                {
                    return this.globalIDField;
                }
                set
                {
                    this.globalIDField = value;
                }
            }
            
            public bool IsLeaf
            {
                get
                {
                    return this.isLeafField;
                }
                set
                {
                    this.isLeafField = value;
                }
            }
            
            public Deployment Deployment
            {
                get
                {
                    return this.deploymentField;
                }
                set
                {
                    this.deploymentField = value;
                }
            }
        }
        
        
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.17929")]
        [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService")]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        public class UpdateInfo
        {
            private int idField;

            private Deployment deploymentField;

            private bool isLeafField;

            private string xmlField;

            public int ID
            {
                get
                {
                    return this.idField;
                }
                set
                {
                    this.idField = value;
                }
            }
            
            public Deployment Deployment
            {
                get
                {
                    return this.deploymentField;
                }
                set
                {
                    this.deploymentField = value;
                }
            }
            
            public bool IsLeaf
            {
                get
                {
                    return this.isLeafField;
                }
                set
                {
                    this.isLeafField = value;
                }
            }
            
            public string Xml
            {
                get
                {
                    return this.xmlField;
                }
                set
                {
                    this.xmlField = value;
                }
            }
        }
        
        
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.17929")]
        [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService")]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        public class UpdateData
        {
            private int idField;
            private string xmlField;

            public int ID
            {
                get
                {
                    return this.idField;
                }
                set
                {
                    this.idField = value;
                }
            }
            
            public string Xml
            {
                get
                {
                    return this.xmlField;
                }
                set
                {
                    this.xmlField = value;
                }
            }
        }

        [System.SerializableAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.17929")]
        [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService")]
        public enum DeploymentAction
        {
            Install = 0,
            Uninstall = 1,
            PreDeploymentCheck = 2,
            Block = 3,
            Evaluate = 4,
            Bundle = 5
        }

        [System.SerializableAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.17929")]
        [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService")]
        public enum XmlUpdateFragmentType
        {
            Published = 0,
            Core = 1,
            Extended = 2,
            VerificationRule = 3,
            LocalizedProperties = 4,
            Eula = 5,
            FileUrl = 6,
            FileDecryption = 7
        }

        /// <summary>
        /// Category type
        /// </summary>
        public enum EnmCatType
        {
            CATEGORY_TYPE_UNKNOWN = 0,
            CATEGORY_TYPE_CLASSIFICATION = 1,
            CATEGORY_TYPE_COMPANY = 2,
            CATEGORY_TYPE_PRODUCT_FAMILY = 3,
            CATEGORY_TYPE_PRODUCT = 4,
            cttASPackage = 5,
            cttProdArchEditionLang = 6
        }

        /// <summary>
        /// Download queue status
        /// </summary>
        public enum EnmDOWNLOAD_Q_STATUS
        {
            DOWNLOAD_Q_STATUS_ADDED = 0,
            DOWNLOAD_Q_STATUS_SUSPENDED = 1,
            DOWNLOAD_Q_STATUS_ACTIVE = 2,
            DOWNLOAD_Q_STATUS_STOPPED = 3,
            DOWNLOAD_Q_STATUS_ERROR = 4,
            DOWNLOAD_Q_STATUS_COMPLETED = 5,
            DOWNLOAD_Q_STATUS_RETAINED = 6
        }

        /// <summary>
        /// Sync type
        /// </summary>
        public enum EnmSYNC_TYPE
        {
            SYNC_TYPE_SOFTWARE = 0,
            SYNC_TYPE_DRIVER = 1
        }

        /// <summary>
        /// Schedule frequency
        /// </summary>
        public enum ScheduleFrequency
        {
            WEEKLY = 0,
            MONTHLY = 1
        }

        /// <summary>
        /// Update source server type
        /// </summary>
        public enum USSType
        {
            MICROSOFT = 0,
            WSUS = 1,
            PMS = 2,
            PMFABRIC = 3
        }

        /// <summary>
        /// Why saving sync filters failed (1 to 100 are unused by ERROR_CODE)
        /// </summary>
        public enum SyncSettingsRetCode : uint
        {
            SyncSettingsRetCode_NOFILTER = 1,
            SyncSettingsRetCode_GENERAL = 2
        }
        
        /// <summary>
        /// Category information
        /// </summary>
        public class InfoCategory
        {
            /// <summary>
            /// Type Info
            /// </summary>
            public EnmCatType CategoryType;

            /// <summary>
            /// Categrory present
            /// </summary>
            public bool bIsCategoryPresent;

            /// <summary>
            /// Category guid
            /// </summary>
            public System.Guid CategoryGuid;
        }

        /// <summary>
        /// Updation Severity
        /// </summary>
        public enum UpdtSeverity
        {
            MSRC_SEVERITY_NONE = -1,
            MSRC_SEVERITY_LOW ,
            MSRC_SEVERITY_MODERATE,
            MSRC_SEVERITY_IMPORTANT,
            MSRC_SEVERITY_CRITICAL,
            MSRC_SEVERITY_UNKNOWN
        }
        
        /// <summary>
        /// Synced language
        /// </summary>
        public class SyncLanguage
        {
            /// <summary>
            /// Lang ID
            /// </summary>
            public int LangID;

            /// <summary>
            /// Lang name
            /// </summary>
            public string LangName;
        }
        
        /// <summary>
        /// Sync category info
        /// </summary>
        public class SyncCategory
        {
            /// <summary>
            /// Category ID
            /// </summary>
            public System.Guid CatID;

            /// <summary>
            /// Category name
            /// </summary>
            public string CatName;
        }
        
        /// <summary>
        /// Sync products info
        /// </summary>
        public class SyncProducts
        {
            /// <summary>
            /// Product ID
            /// </summary>
            public System.Guid ProdID;

            /// <summary>
            /// parent ID
            /// </summary>
            public System.Guid ParentID;

            /// <summary>
            /// product name
            /// </summary>
            public string ProdName;

            /// <summary>
            /// product type
            /// </summary>
            public string ProdType;
        }

        /// <summary>
        /// Sync status
        /// </summary>
        public enum EnmSyncStatus
        {
            INVALID = -1,
            COMPLETED = 0,
            ABORTED = 1,
            FAILED = 2,
            IN_PROGRESS = 3
        }

        /// <summary>
        /// Event schedule
        /// </summary>
        public class EventScheduler
        {
            public int Day;
            public string StartTime;
            public ScheduleFrequency RepeatBy;
        }
        
        public class RevisionXml
        {
            public int iRevisionId;

            public string strRevXml;
        }
}
