using System.Collections.Generic;

namespace PELVEMEX.EPSWebTypes
{
    /**
     * Class PatchForDownload
     * Holds the information on a single patch to be 
     * downloaded by a PatchManager
     */
    public class PatchForDownload
    {
        /// <summary>
        /// One patch entry. RevisionNumber and ErrorCode are 0 unless set.
        /// </summary>
        public string PatchGuid { get; set; }
        public int RevisionNumber { get; set; }
        public int ErrorCode { get; set; }
    }

    /**
     * Class PatchDownloadStatus
     * Holds the list of patches to be downloaded by
     * a Patch Manager 
     */
    public class PatchDownloadStatus
    {
        public string PMServerId { get; set; }
        /// <summary>
        /// Null until assigned. The class does not create the list.
        /// </summary>
        public List<PatchForDownload> Patches { get; set; }
    }

}
