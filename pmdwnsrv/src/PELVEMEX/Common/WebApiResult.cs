/*
 * Declares plain data classes with public fields and no behavior, pairing status and error codes
 * with update identities, results and event details.
 */
namespace PELVEMEX.Common
{
    public class WebApiResult
    {
        public string Desc;
       public uint Status;
   }
    public class PatchIdentity
    {
        public System.Guid updateID;
        public int revisionNumber;
    }

    internal class PMSUpdateDownloadStatus
    {
        public uint ErrorCode;

       /// <summary>
       /// Reuses PatchIdentity, so this status names its update by GUID plus revision number.
       /// </summary>
       public PatchIdentity UpdateId;
   }
    public class NotifyEventInfo
    {
       public System.Guid PMSGuid;
       public string IncDateTime;
       public uint EventCode;
       public System.UInt32 ErrorCode;
       public string tenantId;
    }
}
