namespace PMTypes {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution")]
    public class ServerSyncLanguageData {
        
        private int languageIDField;
        
        private string shortLanguageField;
        
        private string longLanguageField;
        
        private bool enabledField;
        
        public int LanguageID {
            get {
                return this.languageIDField;
            }
            set {
                this.languageIDField = value;
            }
        }
        
        public string ShortLanguage {
            get {
                return this.shortLanguageField;
            }
            set {
                this.shortLanguageField = value;
            }
        }
        
        public string LongLanguage {
            get {
                return this.longLanguageField;
            }
            set {
                this.longLanguageField = value;
            }
        }
        
        public bool Enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution")]
    public class LanguageAndDelta {
        
        private int idField;
        
        private bool deltaField;
        
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public bool Delta {
            get {
                return this.deltaField;
            }
            set {
                this.deltaField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution")]
    public class ServerUpdateData {
        
        private ServerSyncUpdateData[] updatesField;
        
        private ServerSyncUrlData[] fileUrlsField;
        
        public ServerSyncUpdateData[] updates {
            get {
                return this.updatesField;
            }
            set {
                this.updatesField = value;
            }
        }
        
        public ServerSyncUrlData[] fileUrls {
            get {
                return this.fileUrlsField;
            }
            set {
                this.fileUrlsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution")]
    public class ServerSyncUpdateData {
        
        private PMTypes.ServerServer.UpdateIdentity idField;
        
        private string xmlUpdateBlobField;
        
        private byte[][] fileDigestListField;
        
        private byte[] xmlUpdateBlobCompressedField;
        
        public PMTypes.ServerServer.UpdateIdentity Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public string XmlUpdateBlob {
            get {
                return this.xmlUpdateBlobField;
            }
            set {
                this.xmlUpdateBlobField = value;
            }
        }
        
        public byte[][] FileDigestList {
            get {
                return this.fileDigestListField;
            }
            set {
                this.fileDigestListField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] XmlUpdateBlobCompressed {
            get {
                return this.xmlUpdateBlobCompressedField;
            }
            set {
                this.xmlUpdateBlobCompressedField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution")]
    public class ServerSyncUrlData {
        
        private byte[] fileDigestField;
        
        private string mUUrlField;
        
        private string ussUrlField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] FileDigest {
            get {
                return this.fileDigestField;
            }
            set {
                this.fileDigestField = value;
            }
        }
        
        public string MUUrl {
            get {
                return this.mUUrlField;
            }
            set {
                this.mUUrlField = value;
            }
        }
        
        public string UssUrl {
            get {
                return this.ussUrlField;
            }
            set {
                this.ussUrlField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution")]
    public class Cookie {
        
        private System.DateTime expirationField;
        
        private byte[] encryptedDataField;
        
        public System.DateTime Expiration {
            get { return this.expirationField; }
            set { this.expirationField = value; }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] EncryptedData {
            get { return this.encryptedDataField; }
            set { this.encryptedDataField = value; }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution")]
    public class AuthorizationCookie {
        
        private string plugInIdField;
        
        private byte[] cookieDataField;
        
        public string PlugInId {
            get { return this.plugInIdField; }
            set { this.plugInIdField = value; }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] CookieData {
            get { return this.cookieDataField; }
            set { this.cookieDataField = value; }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution")]
    public class AuthPlugInInfo {
        
        private string plugInIDField;
        
        private string serviceUrlField;
        
        private string parameterField;
        
        public string PlugInID {
            get { return this.plugInIDField; }
            set { this.plugInIDField = value; }
        }
        
        public string ServiceUrl {
            get { return this.serviceUrlField; }
            set { this.serviceUrlField = value; }
        }
        
        public string Parameter {
            get { return this.parameterField; }
            set { this.parameterField = value; }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution")]
    public class ServerAuthConfig {
        
        private AuthPlugInInfo[] authInfoField;
        
        public AuthPlugInInfo[] AuthInfo {
            get { return this.authInfoField; }
            set { this.authInfoField = value; }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution")]
    public class ServerSyncConfigData {
        
        private bool catalogOnlySyncField;
        
        private bool lazySyncField;
        
        private bool serverHostsPsfFilesField;
        
        private int maxNumberOfComputerIdsInRequestField;
        
        private int maxNumberOfDriverSetsPerRequestField;
        
        private int maxNumberOfPnpHardwareIdsInRequestField;
        
        private int maxNumberOfUpdatesPerRequestField;
        
        private int maxUpdatesPerRequestInGetUpdateDecryptionDataField;
        
        private string protocolVersionField;
        
        private string newConfigAnchorField;
        
        private ServerSyncLanguageData[] languageUpdateListField;
        
        public bool CatalogOnlySync {
            get { return this.catalogOnlySyncField; }
            set { this.catalogOnlySyncField = value; }
        }
        
        public bool LazySync {
            get { return this.lazySyncField; }
            set { this.lazySyncField = value; }
        }
        
        public bool ServerHostsPsfFiles {
            get { return this.serverHostsPsfFilesField; }
            set { this.serverHostsPsfFilesField = value; }
        }
        
        public int MaxNumberOfComputerIdsInRequest {
            get { return this.maxNumberOfComputerIdsInRequestField; }
            set { this.maxNumberOfComputerIdsInRequestField = value; }
        }
        
        public int MaxNumberOfDriverSetsPerRequest {
            get { return this.maxNumberOfDriverSetsPerRequestField; }
            set { this.maxNumberOfDriverSetsPerRequestField = value; }
        }
        
        public int MaxNumberOfPnpHardwareIdsInRequest {
            get { return this.maxNumberOfPnpHardwareIdsInRequestField; }
            set { this.maxNumberOfPnpHardwareIdsInRequestField = value; }
        }
        
        public int MaxNumberOfUpdatesPerRequest {
            get { return this.maxNumberOfUpdatesPerRequestField; }
            set { this.maxNumberOfUpdatesPerRequestField = value; }
        }
        
        public int MaxUpdatesPerRequestInGetUpdateDecryptionData {
            get { return this.maxUpdatesPerRequestInGetUpdateDecryptionDataField; }
            set { this.maxUpdatesPerRequestInGetUpdateDecryptionDataField = value; }
        }
        
        public string ProtocolVersion {
            get { return this.protocolVersionField; }
            set { this.protocolVersionField = value; }
        }
        
        public string NewConfigAnchor {
            get { return this.newConfigAnchorField; }
            set { this.newConfigAnchorField = value; }
        }
        
        public ServerSyncLanguageData[] LanguageUpdateList {
            get { return this.languageUpdateListField; }
            set { this.languageUpdateListField = value; }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution")]
    public class RevisionIdList {
        
        private string anchorField;
        
        private PMTypes.ServerServer.UpdateIdentity[] newRevisionsField;
        
        public string Anchor {
            get { return this.anchorField; }
            set { this.anchorField = value; }
        }
        
        public PMTypes.ServerServer.UpdateIdentity[] NewRevisions {
            get { return this.newRevisionsField; }
            set { this.newRevisionsField = value; }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution")]
    public class ServerDecryptionData {
        
        private ServerSyncUpdateFileDecryption[] updateFileDecryptionDataField;
        
        public ServerSyncUpdateFileDecryption[] UpdateFileDecryptionData {
            get { return this.updateFileDecryptionDataField; }
            set { this.updateFileDecryptionDataField = value; }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution")]
    public class ServerSyncUpdateFileDecryption {
        
        private PMTypes.ServerServer.UpdateIdentity updateIdField;
        
        private ServerSyncFileDecryption[] fileDecryptionDataField;
        
        public PMTypes.ServerServer.UpdateIdentity UpdateId {
            get { return this.updateIdField; }
            set { this.updateIdField = value; }
        }
        
        public ServerSyncFileDecryption[] FileDecryptionData {
            get { return this.fileDecryptionDataField; }
            set { this.fileDecryptionDataField = value; }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution")]
    public class ServerSyncFileDecryption {
        
        private byte[] fileDigestField;
        
        private byte[] decryptionKeyField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] FileDigest {
            get { return this.fileDigestField; }
            set { this.fileDigestField = value; }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] DecryptionKey {
            get { return this.decryptionKeyField; }
            set { this.decryptionKeyField = value; }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution")]
    public class ServerSyncDeploymentResult {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution")]
    public class MonitoredServicesResponse {
    }
    
    namespace ServerServer {
        [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution")]
        public class UpdateIdentity {
            
            private System.Guid updateIDField;
            
            private int revisionNumberField;
            
            public System.Guid UpdateID {
                get {
                    return this.updateIDField;
                }
                set {
                    this.updateIDField = value;
                }
            }
            
            public int RevisionNumber {
                get {
                    return this.revisionNumberField;
                }
                set {
                    this.revisionNumberField = value;
                }
            }
            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public string StrUpdateID {
                get {
                    return this.updateIDField.ToString();
                }
                set {
                    this.updateIDField = new Guid(value);
                }
            }
        }
    }

}
