using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ComponentModel;
namespace PMTypes
{
        [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution")]
        public class ServerSyncFilter {
            
            private Version dssProtocolVersionField;
            
            private string anchorField;
            
            private bool getConfigField;
            
            private bool get63LanguageOnlyField;
            
            private IdAndDelta[] categoriesField;
            
            private IdAndDelta[] classificationsField;
            
            private LanguageAndDelta[] languagesField;
            
            public Version DssProtocolVersion {
                get {
                    return this.dssProtocolVersionField;
                }
                set {
                    this.dssProtocolVersionField = value;
                }
            }
            
            public string Anchor {
                get {
                    return this.anchorField;
                }
                set {
                    this.anchorField = value;
                }
            }
            
            public bool GetConfig {
                get {
                    return this.getConfigField;
                }
                set {
                    this.getConfigField = value;
                }
            }
            
            public bool Get63LanguageOnly {
                get {
                    return this.get63LanguageOnlyField;
                }
                set {
                    this.get63LanguageOnlyField = value;
                }
            }
            
            public IdAndDelta[] Categories {
                get {
                    return this.categoriesField;
                }
                set {
                    this.categoriesField = value;
                }
            }
            
            public IdAndDelta[] Classifications {
                get {
                    return this.classificationsField;
                }
                set {
                    this.classificationsField = value;
                }
            }
            
            public LanguageAndDelta[] Languages {
                get {
                    return this.languagesField;
                }
                set {
                    this.languagesField = value;
                }
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.microsoft.com/SoftwareDistribution")]
        public class IdAndDelta {
            
            private Guid idField;
            
            private bool deltaField;
            
            public Guid Id {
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
}
