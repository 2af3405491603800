/*
 * Serializable data contracts. SyncSettings carries what GetPatchSyncSettingsCore fills, and
 * PatchServerInfo carries the display strings that GetPatchServerInfoCore writes.
 */
using System.Runtime.Serialization;

using PMTypes;
namespace syncutil
{

    [DataContract]
    public class SyncSettings
    {
        /// <summary>
        /// GetPatchSyncSettingsCore does not write this field, so it is serialized with whatever
        /// value the caller set.
        /// </summary>
        [DataMember]
        public long Anchor;
        [DataMember]
        public PMTypes.SyncLanguage[] Languages;
        [DataMember]
        public PMTypes.SyncCategory[] Categories;
        [DataMember]
        public PMTypes.SyncProducts[] Products;
        [DataMember]
        public PMTypes.SyncStartConfig SyncConfig;
    }
    [DataContract]
    public class PatchServerInfo
    {
        [DataMember]
        public string LastSyncAnchor;
        [DataMember]
        public string PmServerUrl;
        [DataMember]
        public string UpstreamUrl;
        [DataMember]
        public string UpstreamType;
    }
}
