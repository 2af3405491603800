using System;
using System.Collections.Generic;
using PMTypes;

/// <summary>The download-queue members pmintsrv calls: the console queues and stops update downloads.</summary>
public partial class DownloadProxy
{
    #region Download queue

    /// <summary>Queues the given updates for the download service; UpdateIdsMissing gets the ones the catalogue does not know.</summary>
    public bool QueueUpdatesToDownload(UpdateIdentity[] UpdateIds, ref UpdateIdentity[] UpdateIdsMissing, ref uint uiErrorCode)
    {
        List<UpdateIdentityStatus> ltStatus;
        List<UpdateIdentity> ltMissing;
        using (DBProvider dbProvider = new DBProvider())
        {
            bool bResult = dbProvider.QueueUpdatesToDownload(UpdateIds, out ltStatus, out ltMissing, out uiErrorCode);
            UpdateIdsMissing = ltMissing.ToArray();
            return bResult;
        }
    }

    /// <summary>
    /// Queues the given updates and hands back one queue status (PMTypes.EnmDOWNLOAD_Q_STATUS) per
    /// update; DOWNLOAD_Q_STATUS_ERROR for one the catalogue does not know.
    /// </summary>
    public bool QueueUpdatesToDownloadWithStat(UpdateIdentity[] UpdateIds, ref UpdateIdentityStatus[] UpdateIdsStatus, ref uint uiErrorCode)
    {
        List<UpdateIdentityStatus> ltStatus;
        List<UpdateIdentity> ltMissing;
        using (DBProvider dbProvider = new DBProvider())
        {
            bool bResult = dbProvider.QueueUpdatesToDownload(UpdateIds, out ltStatus, out ltMissing, out uiErrorCode);
            foreach (UpdateIdentity UpdateId in ltMissing)
            {
                ltStatus.Add(new UpdateIdentityStatus
                {
                    UpdateID = UpdateId.UpdateID,
                    RevisionNumber = UpdateId.RevisionNumber,
                    DownloadStatus = (int)EnmDOWNLOAD_Q_STATUS.DOWNLOAD_Q_STATUS_ERROR
                });
            }
            UpdateIdsStatus = ltStatus.ToArray();
            return bResult;
        }
    }

    /// <summary>Stops the given updates' queued, suspended or active downloads.</summary>
    public bool StopDownload(UpdateIdentity[] UpdateIds, ref uint uiErrorCode)
    {
        using (DBProvider dbProvider = new DBProvider())
            return dbProvider.StopUpdatesDownload(UpdateIds, out uiErrorCode);
    }

    #endregion
}
