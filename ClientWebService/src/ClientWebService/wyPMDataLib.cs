/*
 * Defines the plain data classes that the client web service reads from and writes to SOAP
 * messages. The XML serializer maps each public field to an element in the namespace named by
 * XmlType. The classes carry no logic, constructors or validation, so an element that is absent
 * from a message leaves its field at the type's default: null, false, zero or the default value of
 * the struct.
 */
using System;
using PMTypes;

namespace wyPMDataLib
{
    // The client web service's own wire types (the types it shares with other parts live in PMTypes),
    // with the members CClientProvider uses, in the service's XML namespace.

    [Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService")]
    public class Config
    {
        public DateTime LastChange;
        public bool IsRegistrationRequired;
        public AuthPlugInInfo[] AuthInfo;
        public ConfigurationProperty[] Properties;
    }

    [Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService")]
    public class ConfigurationProperty
    {
        public string Name;
        public string Value;
    }

    [Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService")]
    public class SyncUpdateParameters
    {
        public int[] InstalledNonLeafUpdateIDs;
        public int[] OtherCachedUpdateIDs;
        public int[] CachedDriverIDs;
        public bool SkipSoftwareSync;
        public Device[] SystemSpec;
        /// <summary>
        /// Each filter entry is a CategoryIdentifier element that wraps a Guid, not a bare Guid.
        /// </summary>
        public CategoryIdentifier[] FilterCategoryIds;
    }

    [Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService")]
    public class CategoryIdentifier
    {
        public Guid Id;
    }

    [Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService")]
    public class SyncInfo
    {
        public Cookie NewCookie;
        public UpdateInfo[] NewUpdates;
        public UpdateInfo[] ChangedUpdates;
        public int[] OutOfScopeRevisionIDs;
        public bool Truncated;
        /// <summary>
        /// This is a string rather than a bool, and its text is written to the message as set.
        /// </summary>
        public string DriverSyncNotNeeded;
        public int[] DeployedOutOfScopeRevisionIds;
    }

    [Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService")]
    public class GetFileLocationsResults
    {
        public FileLocation[] FileLocations;
        public Cookie NewCookie;
    }

    [Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService")]
    public class CategoryRelationship
    {
        public int IndexOfAndGroup;
        public Guid CategoryId;
    }

    [Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService")]
    public class ExtendedUpdateInfo2
    {
        /// <summary>
        /// XmlArrayItem names each array element Update instead of the default element name taken
        /// from UpdateData.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("Update")]
        public UpdateData[] Updates;
        public FileLocation[] FileLocations;
        public FileDecryption2[] FileDecryptionData;
        public FileDecryption2[] FileDecryptionData2;
        public int[] UpdateReportingSamplingRates;
    }

    [Serializable]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService")]
    public class FileDecryption2
    {
        /// <summary>
        /// The XML serializer writes byte arrays as base64 text.
        /// </summary>
        public byte[] FileDigest;
        public byte[] DecryptionKey;
        /// <summary>
        /// This is a jagged array: each inner byte array becomes its own base64 element inside
        /// SecurityData.
        /// </summary>
        public byte[][] SecurityData;
    }
}
