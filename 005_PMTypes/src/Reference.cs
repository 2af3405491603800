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
                    Guid temp = new Guid(value);
                    this.updateIDField = temp;
                }
            }
        }
    }

}
