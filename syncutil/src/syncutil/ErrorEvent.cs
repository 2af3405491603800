using PELVEMEX.Data;

namespace syncutil
{
    /// <summary>
    /// Results MainForm tells apart after a start or stop: the codes the sync agent answers, the
    /// licence refusal and the generic failure (CSyncCore's ERR_FAILED_SYNC).
    /// </summary>
    public enum ErrorEvent : uint
    {
        ERROR_SYNC_START_FAILED = (uint)ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED,
        PATCH_ERR_SYNC_START_LIC_NOT_AVAILABLE = (uint)ERROR_CODE.ERROR_PELVEMEX_LICENSE_EXPIRED,
        PATCH_ERR_UPDATE_FAILED_IN_PROGRESS = (uint)ERROR_CODE.ERROR_PELVEMEX_SYNC_IN_PROGRESS,
        PATCH_ERR_SYNC_NOT_IN_PROGRESS = (uint)ERROR_CODE.ERROR_PELVEMEX_SYNC_NOT_IN_PROGRESS,
    }
}
