/*
 * Runs a pool of background tasks that pull download jobs from a remote queue, download update
 * binaries and report the results. The constructor reads a worker count and a wait timeout from
 * the database, then builds one producer task (GetDownloadJob), one notifier task
 * (NotifyPMEventsToEPS) and the configured number of workers (DoDownloadJob), without starting any
 * of them. The producer fills the shared m_TaskQueue with UpdateIdentity items and digest arrays.
 * Workers take items from it under m_TaskQueueLock and report outcomes through
 * NotifyDownloadStatus. Every loop polls m_StopEvent, which StartTaskFactory resets before
 * starting the tasks and StopTaskFactory sets before waiting for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PELVEMEX.Common;
using PMTypes;

namespace pmdwnsrv
{
    /// <summary>
    /// Each instance can go through only one start and stop cycle, because its Task objects are
    /// created once in the constructor and a Task cannot be started twice.
    /// </summary>
    internal class PMTaskFactory
    {
        /// <summary>
        /// Slot 0 holds the producer, slot 1 the notifier, and slots 2 onward the workers; its
        /// length equals m_iMaxTasks after the constructor adds 2.
        /// </summary>
        private Task[] m_Threads;
        /// <summary>
        /// Read from the database as the worker count (2 to 500), then raised by 2 so it counts all
        /// tasks; GetDownloadJob also uses it as the queue-full threshold.
        /// </summary>
        private int m_iMaxTasks;
        /// <summary>
        /// Milliseconds used by every idle or retry pause, derived from a value in seconds held in
        /// the database.
        /// </summary>
        private int WAIT_TIMEOUT;

        /// <summary>
        /// Holds UpdateIdentity items and byte[][] digest batches; a whole digest batch counts as
        /// one entry.
        /// </summary>
        private Queue<Object> m_TaskQueue;
        /// <summary>
        /// Guards enqueue and dequeue; Count is also read outside it as a quick check before the
        /// lock is taken.
        /// </summary>
        private object m_TaskQueueLock;
        /// <summary>
        /// Created unsignaled. Every loop calls WaitOne on it as a timed sleep and as the stop
        /// signal, so setting it ends all waits at once.
        /// </summary>
        private ManualResetEvent m_StopEvent;

        public PMTaskFactory()
        {
            m_TaskQueueLock = new object();

            uint uiErrorCode = 0;
            TimeSpan dbRetryInterval = new TimeSpan(0, 0, 5);
            uint uiDownloadWaitTimeout = 0;
            // Retries only when the database reports too many connections
            // (PMDBConnExceedException): up to 36 attempts 5 seconds apart, which is 35 sleeps or
            // about 175 seconds before the last failure is rethrown.
            for (int iRetryCount = 0;
                 iRetryCount < 36;
                 iRetryCount++)
            {
                try
                {
                    using (DBProvider db = new DBProvider())
                    {
                        // m_iMaxTasks is filled by ref straight from the database; its range is
                        // checked only after the loop.
                        if (db.GetDownloadThreadCount(ref m_iMaxTasks, ref uiErrorCode) == false)
                        {
                            ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR,
                                               "Failed to get thread count value from database, error({0})",
                                               uiErrorCode);
                            // Thrown inside the try, so it lands in the general catch below and is
                            // rethrown without any retry.
                            throw new Exception("Internal error.");
                        }
                        if (db.GetDownloadCheckTimeout(ref uiDownloadWaitTimeout) == false)
                        {
                            ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR,
                                               "Failed to get configuration settings from database.");
                            throw new Exception("Internal error.");
                        }
                    }
                }
                catch (PMDBConnExceedException e)
                {
                    ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR,
                                       "Database Exception ({0}).", e.Message);
                    if ((iRetryCount + 1) >= 36)
                    {
                        throw;
                    }
                    else
                    {
                        Thread.Sleep(dbRetryInterval);
                        continue;
                    }
                }
                catch (Exception e)
                {
                    ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Exception ({0}).", e.Message);
                    throw;
                }
                // Reached only after both reads succeed; leaves the retry loop.
                break;
            }

            // Seconds to milliseconds, for example 30 becomes 30000.
            uiDownloadWaitTimeout *= 1000; //Convert to milliseconds
            // A millisecond value above int.MaxValue turns negative in this cast, and the check
            // below rejects it.
            WAIT_TIMEOUT = (int)uiDownloadWaitTimeout;

            if (WAIT_TIMEOUT < 0 || m_iMaxTasks < 2 || m_iMaxTasks > 500)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Invalid configuration settings found.");
                throw new Exception("Internal error.");
            }

            // Example: 10 configured workers give 12 tasks, with slots 0 and 1 for the producer
            // and notifier and 10 download workers.
            m_iMaxTasks += 2; //One for download, one for cleanup and notify
            // The capacity is only an initial size, because a Queue grows as needed; the limit is
            // applied in GetDownloadJob.
            m_TaskQueue = new Queue<Object>(m_iMaxTasks);
            m_StopEvent = new ManualResetEvent(false);
            m_Threads = new Task[m_iMaxTasks];
            // The tasks are created here but only started by StartTaskFactory.
            m_Threads[0] = new Task(() => { GetDownloadJob(); });
            m_Threads[1] = new Task(() => { NotifyPMEventsToEPS(); } );
            for (int iCount = 2; iCount < m_iMaxTasks; iCount++)
            {
                m_Threads[iCount] = new Task(() => { DoDownloadJob(); });
            }
        }

        /// <summary>
        /// Clears the queue when the object is collected. Exceptions are swallowed, which also
        /// covers a constructor that threw before m_TaskQueue was assigned.
        /// </summary>
        ~PMTaskFactory()
        {
            try
            {
                lock (m_TaskQueueLock)
                {
                    m_TaskQueue.Clear();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Asks the download service to make its queue consistent, resets the stop event and starts
        /// every task. A failed consistency call is only logged and the start goes on. A second
        /// call throws, because the tasks have already been started.
        /// </summary>
        public void StartTaskFactory()
        {
            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "Windows service talledex starting...");

            uint uiErrorCode;
            using (DownloadProxy soapDwnLd = new DownloadProxy())
            {
                if (soapDwnLd.MakeDownloadQueueConsistent(out uiErrorCode) == false)
                {
                    ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR,
                                       "Failed to make download queue consistent with error code ({0}).", uiErrorCode);
                }
            }

            // Reset before the tasks start, so their first WaitOne calls block instead of
            // returning at once.
            m_StopEvent.Reset();
            for (int iCount = 0; iCount < m_iMaxTasks; iCount++)
            {
                    m_Threads[iCount].Start();
            }

            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "Windows service talledex started successfully.");
        }

        /// <summary>
        /// Sets the stop event first, so every loop ends at its next wait. It then asks the
        /// download service to suspend all downloads, and finally waits for the tasks.
        /// </summary>
        public void StopTaskFactory()
        {
            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "Windows service talledex stopping...");

            if (m_StopEvent != null)
            {
                m_StopEvent.Set();
            }

            uint uiErrorCode;
            using (DownloadProxy soapDwnLd = new DownloadProxy())
            {
                if (soapDwnLd.SuspendAllDownloads(out uiErrorCode) == false)
                {
                    ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to stop all BITS download jobs with error code ({0})",
                                       uiErrorCode);
                }
            }

            // Waits at most STOP_WAIT_TIMEOUT (5 minutes). The result is not checked, so the
            // method returns after that time whether or not every task has ended.
            Task.WaitAll(m_Threads, STOP_WAIT_TIMEOUT);

            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "Windows service talledex stopped successfully.");
        }

        /// <summary>
        /// Producer loop. It tops the queue up to m_iMaxTasks entries by asking the download
        /// service for as many jobs as there are free slots, then pauses SMALL_WAIT_TIMEOUT (5 ms)
        /// and repeats until stop. Failures and exceptions are logged and the loop goes on.
        /// </summary>
        private void GetDownloadJob()
        {
            uint uiErrorCode = 0;
            int iCount;
            UpdateIdentity[] arrUpdtIdToDownload = null;
            byte[][] arrDigestsToDownload = null;

            do
            {
                try
                {
                    // Count is read without the lock as a cheap check. When the queue is full the
                    // producer sleeps WAIT_TIMEOUT or until stop; continue jumps to the while
                    // condition, so stop is checked again.
                    if (m_TaskQueue.Count == m_iMaxTasks)
                    {
                        ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "Task queue is full so waiting.");
                         m_StopEvent.WaitOne(WAIT_TIMEOUT);
                        continue;
                    }

                    // The number of free slots, for example 12 allowed and 7 queued asks for 5
                    // jobs.
                    iCount = m_iMaxTasks - m_TaskQueue.Count;
                    using (DownloadProxy soapDwnLd = new DownloadProxy())
                    {
                        if (soapDwnLd.GetUpdatesToDownload(iCount, ref arrUpdtIdToDownload, ref arrDigestsToDownload, ref uiErrorCode) == false)
                        {
                            ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR,
                                               "Failed to get new download task from database, error({0}).",
                                               uiErrorCode);
                            // A failed fetch is retried after only the 5 ms pause in the loop
                            // condition, not after WAIT_TIMEOUT.
                            continue;
                        }
                    }

                    // Both arrays null means there is no work, so the producer sleeps WAIT_TIMEOUT
                    // before asking again.
                    if ((arrUpdtIdToDownload == null) && (arrDigestsToDownload == null))
                    {
                        m_StopEvent.WaitOne(WAIT_TIMEOUT);
                        continue;
                    }

                    lock (m_TaskQueueLock)
                    {
                        if (arrUpdtIdToDownload != null)
                        {
                            // Each update becomes its own queue item, so any worker can take it.
                            foreach (UpdateIdentity Uid in arrUpdtIdToDownload)
                            {
                                m_TaskQueue.Enqueue(Uid);
                            }
                        }

                        if (arrDigestsToDownload != null)
                        {
                            // The whole digest array goes in as one item, so a single worker
                            // downloads the whole batch.
                            m_TaskQueue.Enqueue(arrDigestsToDownload);
                        }
                    }
                }
                catch (Exception e)
                {
                    ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR,
                                       "Exception while getting new download job : ({0}).",
                                       e.Message);
                }
            } while (m_StopEvent.WaitOne(SMALL_WAIT_TIMEOUT) == false);
        }

        /// <summary>
        /// Downloads binaries for a batch of file digests. If the download service answers
        /// NO_DATA_FOUND, a chain download is requested through the sync agent and the method
        /// returns, leaving uiErrorCode as that request's result. DATA_NOT_FOUND is logged as
        /// transient and nothing more happens. Any other outcome is logged as success or failure,
        /// and the digests are passed to SetNotifyComplete.
        /// </summary>
        private void DoDownloadUsingDigest(byte[][] arrDigestsToDownload, out uint uiErrorCode)
        {
            if (arrDigestsToDownload == null)
            {
                uiErrorCode = (uint)PM_ERR_CODES.INVALID_PARAMETER;
                return;
            }

            // Space-separated text form of all the digests, used only in log messages.
            string str = "";
            foreach (byte[] digest in arrDigestsToDownload)
            {
                str += PELVEMEX.Common.Common.ByteArrayToString(digest);
                str += " ";
            }
            ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR,
                               "Downloading followng {0} number of digests binaries : ({1}).",
                                arrDigestsToDownload.Length, str);
            using (DownloadProxy soapDwnLd = new DownloadProxy())
            {
                // NO_DATA_FOUND and DATA_NOT_FOUND are separate codes handled differently: the
                // first starts a chain download, and the second is treated as transient further
                // down.
                if ((soapDwnLd.DownloadUpdatesByDigest(arrDigestsToDownload, out uiErrorCode) == false) &&
                    ((uint)PM_ERR_CODES.NO_DATA_FOUND == uiErrorCode))
                {
                    using (SyncAgentProxy soapPmsWUSync = new SyncAgentProxy())
                    {
                        if (soapPmsWUSync.StartChainDownload(arrDigestsToDownload, ref uiErrorCode) == false)
                        {
                            ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR,
                                               "Notifying chain downloading to USS for digests ({0}) are failed error({1}).",
                                               str, uiErrorCode);
                            return;
                        }
                        ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO,
                                           "Chain downloading initiated for digests ({0}) on USS.",
                                           str);
                        return;
                    }
                }

                // Reached after a true result or after a failure with some other code. Success is
                // judged by uiErrorCode equal to PM_SUCCESS, not by the returned bool.
                if ((uint)PM_ERR_CODES.DATA_NOT_FOUND != uiErrorCode)
                {
                    if (uiErrorCode == (uint)PM_ERR_CODES.PM_SUCCESS)
                    {
                        ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO,
                                           "Download for file digests ({0}) are completed successfully.",
                                           str);
                    }
                    else
                    {
                        ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR,
                                           "Failed Download for digests({0}) with error({1}).",
                                           str, uiErrorCode);
                    }
                    // Called for failures as well as successes; its result only decides an early
                    // return at the end of the method.
                    if (soapDwnLd.SetNotifyComplete(arrDigestsToDownload, ref uiErrorCode) == false)
                    {
                        return;
                    }
                }
                else
                {   
                    ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR,
                                       "Some transient error occurs, service Will retry Downloading for digests({0}).",
                                       str);
                }
            }
        }

        /// <summary>
        /// Downloads one update and sets bNeedNotifyEPS to tell the caller whether to send
        /// uiErrorCode as the update's status. The flag stays false for null input, for a chain
        /// download that starts, and for DATA_NOT_FOUND. It is true when the local-publish check
        /// fails, when the chain request fails, or when the download ends with any other code.
        /// </summary>
        private void DoDownloadUsingUpdateId(UpdateIdentity UpdateIdToDownload, out uint uiErrorCode, out bool bNeedNotifyEPS)
        {
            bNeedNotifyEPS = false;
            if (UpdateIdToDownload == null)
            {
                uiErrorCode = (uint)PM_ERR_CODES.INVALID_PARAMETER;
                bNeedNotifyEPS = false;
                return;
            }

            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO,
                               "Download started for updateId({0}) RevNo({1}).",
                               UpdateIdToDownload.StrUpdateID, UpdateIdToDownload.RevisionNumber);

            // Set by CheckLocallyPublished; a failed check returns before it is read.
            bool bIsNonMS;
            using (DBProvider db = new DBProvider())
            {
                //check MS or non-MS
                if (db.CheckLocallyPublished(UpdateIdToDownload, out bIsNonMS, out uiErrorCode) == false)
                {
                    ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR,
                                       "Failed to check update({0}) revNum({1}) is of Non-MS with error code ({2}).",
                                       UpdateIdToDownload.StrUpdateID, UpdateIdToDownload.RevisionNumber, uiErrorCode);
                    bNeedNotifyEPS = true;
                    return;
                }
            }

            bool bSuccess;
            using (DownloadProxy soapDwnLd = new DownloadProxy())
            {
                // Derived processing is requested only when bIsNonMS is false.
                bool bProceedWithDerived = !bIsNonMS;
                bSuccess = soapDwnLd.DownloadUpdateBinaries(UpdateIdToDownload, ref uiErrorCode, bProceedWithDerived);
            }

            // Binaries the service cannot find lead to a chain download request instead. The
            // result of that request, not of the download, decides whether to notify.
            if ((bSuccess == false) && ((uint)PM_ERR_CODES.NO_DATA_FOUND == uiErrorCode))
            {
                using (SyncAgentProxy soapPmsWUSync = new SyncAgentProxy())
                {
                    bSuccess =
                        soapPmsWUSync.StartChainDownload(UpdateIdToDownload, ref uiErrorCode);
                }
                if (!bSuccess)
                {
                    ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR,
                                       "UpdateId({0}) RevNo({1}) are not present in USS database, hence can not download Error code({2}).",
                                       UpdateIdToDownload.StrUpdateID, UpdateIdToDownload.RevisionNumber, uiErrorCode);
                    bNeedNotifyEPS = true;
                    return;
                }
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO,
                                   "Files for updateId({0}) RevNo({1}) not found on USS hence notified it to download.",
                                   UpdateIdToDownload.StrUpdateID, UpdateIdToDownload.RevisionNumber);
                bNeedNotifyEPS = false; //No need to download, so don't notify EPS now
                return;
            }

            // DATA_NOT_FOUND leaves bNeedNotifyEPS false, so nothing is reported.
            if ((uint)PM_ERR_CODES.DATA_NOT_FOUND != uiErrorCode)
            {
                if (uiErrorCode == (uint)PM_ERR_CODES.PM_SUCCESS)
                {
                    ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO,
                                       "Download for updateId({0}) RevNo({1}) is completed successfully.",
                                       UpdateIdToDownload.StrUpdateID, UpdateIdToDownload.RevisionNumber);
                    // For a bIsNonMS update, a successful download is followed by
                    // ReSyncNonMSUpdate, and its outcome is written as the queue status.
                    if (bIsNonMS)
                    {
                        using (SyncAgentProxy soapPmsWUSync = new SyncAgentProxy())
                        {
                            bSuccess =
                                soapPmsWUSync.ReSyncNonMSUpdate(UpdateIdToDownload, ref uiErrorCode);
                        }

                        EnmDOWNLOAD_Q_STATUS Status;
                        uint uiStatusErrorCode = 0;
                        if (bSuccess)
                        {
                            Status = EnmDOWNLOAD_Q_STATUS.DOWNLOAD_Q_STATUS_COMPLETED;
                            // Cleared so that the notification sent by the caller reports success.
                            uiErrorCode = 0;
                            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO,
                                               "Derived update is created successfully for updateId({0}) RevNo({1}).",
                                               UpdateIdToDownload.StrUpdateID, UpdateIdToDownload.RevisionNumber);
                        }
                        else
                        {
                            // uiErrorCode keeps the resync error, which is both stored in the
                            // status and reported to the caller.
                            Status = EnmDOWNLOAD_Q_STATUS.DOWNLOAD_Q_STATUS_ERROR;
                            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO,
                                               "Creation of derived update failed for updateId({0}) RevNo({1}) with error({2}).",
                                               UpdateIdToDownload.StrUpdateID, UpdateIdToDownload.RevisionNumber, uiErrorCode);
                        }
                        using (DBProvider db = new DBProvider())
                        {
                            // unchecked keeps the bit pattern when the uint code is passed as an
                            // int, for example 0x80000000 becomes int.MinValue.
                            if (db.SetStatus(UpdateIdToDownload, Status, unchecked((int)uiErrorCode), ref uiStatusErrorCode) == false)
                            {
                                ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR,
                                                   "Failed to set download status for Non-MS update with error code ({0}).",
                                                   uiStatusErrorCode);
                                // uiStatusErrorCode is only logged; the caller is notified with
                                // the resync result held in uiErrorCode.
                                bNeedNotifyEPS = true;
                                return;
                            }
                        }
                    }
                }
                else
                {
                    ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR,
                                       "Failed Download for updateId({0}) RevNo({1}) with error({2}).",
                                       UpdateIdToDownload.StrUpdateID, UpdateIdToDownload.RevisionNumber, uiErrorCode);
                }
                // Reached on success and on failure alike, so every final outcome other than
                // DATA_NOT_FOUND is reported.
                bNeedNotifyEPS = true;
            }
        }

        /// <summary>
        /// Worker loop. It takes one item at a time from the shared queue, dispatches on the item's
        /// runtime type, then pauses SLEEP_TIMEOUT (100 ms) before the next item until stop is set.
        /// An empty queue makes it sleep WAIT_TIMEOUT instead.
        /// </summary>
        private void DoDownloadJob()
        {
            do
            {
                try
                {
                    // Unlocked early check. The same test is repeated under the lock, because
                    // another worker may take the last item in between.
                    if (m_TaskQueue.Count == 0)
                    {
                        m_StopEvent.WaitOne(WAIT_TIMEOUT);
                        continue;
                    }

                    uint uiErrorCode;
                    bool bNotifyEPS;
                    object res;
                    lock (m_TaskQueueLock)
                    {
                        if (m_TaskQueue.Count == 0)
                        {
                            // continue inside the lock releases it and goes to the loop condition.
                            continue;
                        }
                        try
                        {
                            res = m_TaskQueue.Dequeue();
                        }
                        catch (InvalidOperationException)
                        {
                            //no item to de-queue
                            continue;
                        }
                    }

                    // Items of any other type are dropped without any action.
                    if (res is UpdateIdentity)
                    {
                        UpdateIdentity UpdateIdToDownload = (UpdateIdentity)res;
                        DoDownloadUsingUpdateId(UpdateIdToDownload, out uiErrorCode, out bNotifyEPS);
                        if (bNotifyEPS)
                        {
                            // Sent as a one-element status array carrying the update and the code
                            // set by DoDownloadUsingUpdateId.
                            UpdateDownloadStatus[] DownloadResults = new UpdateDownloadStatus[1];
                            DownloadResults[0] = new UpdateDownloadStatus();
                            DownloadResults[0].UpdateId = UpdateIdToDownload;
                            DownloadResults[0].ErrorCode = uiErrorCode;
                            NotifyDownloadStatus(DownloadResults);
                        }
                    }
                    else if (res is byte[][])
                    {
                        byte[][] arrDigestsToDownload = (byte[][])res;
                        // Digest batches report nothing here, because DoDownloadUsingDigest calls
                        // SetNotifyComplete itself.
                        DoDownloadUsingDigest(arrDigestsToDownload, out uiErrorCode);
                    }
                }
                catch (Exception e)
                {
                    ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR,
                                       "Exception while downloading update binaries : ({0})",
                                       e.Message);
                    // The worker goes on with the next item after the usual pause.
                    continue;
                }
            } while (m_StopEvent.WaitOne(SLEEP_TIMEOUT) == false);
        }

        /// <summary>
        /// Asks the database to clean the client cache. The error code is ignored and exceptions
        /// are only logged, so a failure never ends the notifier loop.
        /// </summary>
        private void CleanUpTempFiles()
        {
            try
            {
                uint uiErrorCode;
                using (DBProvider db = new DBProvider())
                {
                    db.CleanUpClientCache(out uiErrorCode);
                }
            }
            catch (Exception e)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR,
                                   "CleanUpTempFiles() Exception ({0})",
                                   e.Message);
            }
        }

        /// <summary>
        /// Checks for stop both before and after the remote fetch, so a stop arriving during the
        /// call skips the notification. Exceptions are logged and go no further.
        /// </summary>
        private void NotifyPedingDownloadStatus()
        {
            try
            {
                if (m_StopEvent.WaitOne(0))
                {
                    return;
                }

                uint uiErrorCode;
                using (DownloadProxy soapDwnLd = new DownloadProxy())
                {
                    UpdateDownloadStatus[] arrDownloadUpdtResults;
                    byte[][] arrDigestsToCleanup;

                    // Returns both the update results still to be reported and the digests whose
                    // cleanup is pending.
                    if (soapDwnLd.GetNotifyPendingDownloadUpdates(out arrDownloadUpdtResults, out arrDigestsToCleanup, out uiErrorCode) == false)
                    {
                        ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR,
                                           "Failed to get pending download notifications from database with error({0})",
                                           uiErrorCode);
                        return;
                    }

                    if (m_StopEvent.WaitOne(0))
                    {
                        return;
                    }

                    if ((arrDownloadUpdtResults != null) && (arrDownloadUpdtResults.Length != 0))
                    {
                        NotifyDownloadStatus(arrDownloadUpdtResults);
                    }

                    // Digests are marked complete whether or not the update notification above got
                    // through.
                    if ((arrDigestsToCleanup != null) && (arrDigestsToCleanup.Length != 0))
                    {
                        if (soapDwnLd.SetNotifyComplete(arrDigestsToCleanup, ref uiErrorCode) == false)
                        {
                            ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR,
                                               "Failed to remove file digests from database with error({0})",
                                               uiErrorCode);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR,
                                   "NotifyPedingDownloadStatus() Exception ({0})",
                                   e.Message);
            } 
        }

        /// <summary>
        /// Hands the results on to the PM web service (NotifyDownloadStatus), then passes their update
        /// IDs to SetNotifyComplete. When the web call fails the results stay pending, for
        /// NotifyPedingDownloadStatus to send again. Empty input or a pending stop does nothing.
        /// </summary>
        private void NotifyDownloadStatus(UpdateDownloadStatus[] arrDownloadUpdtResults)
        {
            if ((arrDownloadUpdtResults == null) || (arrDownloadUpdtResults.Length == 0))
            {
                return;
            }
            if (m_StopEvent.WaitOne(0))
            {
                return;
            }

            if (PMSWebProxy.NotifyDownloadStatus(arrDownloadUpdtResults) == false)
            {
                return;
            }

            uint uiErrorCode;
            // Builds the ID list for SetNotifyComplete, plus a log string that joins each ID and
            // its revision number with no separator and splits entries with spaces.
            UpdateIdentity[] arrUpdtIdsToCleanup = new UpdateIdentity[arrDownloadUpdtResults.Length];
            string str = "";
            for (int i = 0; i < arrDownloadUpdtResults.Length; i++)
            {
                arrUpdtIdsToCleanup[i] = arrDownloadUpdtResults[i].UpdateId;
                str += arrUpdtIdsToCleanup[i].StrUpdateID;
                str += arrUpdtIdsToCleanup[i].RevisionNumber;
                str += " ";

            }
            using (DownloadProxy soapDwnLd = new DownloadProxy())
            {
                // This overload takes update IDs and an out code, unlike the ref overload used for
                // digests.
                if (soapDwnLd.SetNotifyComplete(arrUpdtIdsToCleanup, out uiErrorCode) == false)
                {
                    ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR,
                                       "Failed to remove updateIds ({0}) from database with error({1})",
                                       str, uiErrorCode);
                }
            }
        }

        /// <summary>
        /// Reports each pending event and marks it notified only when ReportEventToEps succeeds, so
        /// failed events are not marked. The SetEventNotified result is ignored. Exceptions
        /// propagate to NotifyPMEventsToEPS, which then delays the next event check by 10 minutes.
        /// </summary>
        private void NotifyEventsIfAny()
        {
            uint uiError;
            List<PmEventInfo> eventsList = new List<PmEventInfo>();
            using (DBProvider db = new DBProvider())
            {
                if (db.GetEventsToNotify(eventsList, out uiError) == false)
                {
                    return;
                }

                if (eventsList.Count() == 0)
                {
                    return;
                }

                for (int iCount = 0; iCount < eventsList.Count; iCount++)
                {
                    if (PMSWebProxy.ReportEventToEps(db, eventsList[iCount]))
                    {
                        db.SetEventNotified(eventsList[iCount].uiEventCode, ref uiError);
                    }
                }
            }
        }

        /// <summary>
        /// Pause in milliseconds between items in each worker.
        /// </summary>
        private static readonly int SLEEP_TIMEOUT = 100;
        /// <summary>
        /// StopTaskFactory's limit for task shutdown: 300000 ms, which is 5 minutes.
        /// </summary>
        private static readonly int STOP_WAIT_TIMEOUT = 300000;
        /// <summary>
        /// Pause in milliseconds between producer passes.
        /// </summary>
        private static readonly int SMALL_WAIT_TIMEOUT = 5;

        /// <summary>
        /// dtNextCheck starts 10 minutes in the past, so events are checked on the first pass. After a
        /// successful pass dtNextCheck does not move and events are checked every pass. Only an
        /// exception pushes the next check 10 minutes ahead, for example from 12:00 to 12:10.
        /// </summary>
        private void NotifyPMEventsToEPS()
        {
            // Kept across passes; GetSyncNotifyPending fills it and SetSyncNotified receives it.
            int iSyncId = 0;
            uint uiErrorCode = 0;
            DateTime dtNextCheck = DateTime.Now;
            int iCount = 0;

            TimeSpan tsSchedule = new TimeSpan(0,10,0);
            dtNextCheck = dtNextCheck.Subtract(tsSchedule);
            do
            {
                try
                {
                    try
                    {
                        if (DateTime.Compare(dtNextCheck, DateTime.Now) < 0)
                        {
                            NotifyEventsIfAny();
                        }
                    }
                    catch
                    {
                        // The inner catch keeps an event failure from skipping the sync and
                        // download-status work in the same pass.
                        dtNextCheck = DateTime.Now.Add(tsSchedule);
                    }

                    using (DBProvider db = new DBProvider())
                    {
                        // A pending sync notification is sent by NotifySyncCompleted and marked
                        // with SetSyncNotified only if sending succeeds; otherwise it is not
                        // marked.
                        if (db.GetSyncNotifyPending(ref iSyncId, ref uiErrorCode) == true)
                        {
                            if (PMSWebProxy.NotifySyncCompleted() == true)
                            {
                                if (db.SetSyncNotified(iSyncId) == false)
                                {
                                    ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO,
                                        "Failed to set sync event notified flag in database.");
                                }
                            }
                        }
                    }

                    // Pending download status and temp-file cleanup run on the first pass and then
                    // on every 51st pass: 0 triggers the work and resets the counter to 50, which
                    // then counts down. With a WAIT_TIMEOUT of 10000 ms that is roughly every 510
                    // seconds plus the time the work takes.
                    if (iCount == 0)
                    {
                        iCount = 50;
                        NotifyPedingDownloadStatus();
                        CleanUpTempFiles();
                    }
                    else
                    {
                        iCount--;
                    }

                    // An exception earlier in the pass skips this wait, and the catch below waits
                    // instead.
                    if (m_StopEvent.WaitOne(WAIT_TIMEOUT))
                    {
                        break;
                    }
                }
                catch(Exception)
                {
                    // Still waits WAIT_TIMEOUT after a failure, so the loop does not spin, and it
                    // ends when stop is set.
                    if (m_StopEvent.WaitOne(WAIT_TIMEOUT))
                    {
                        break;
                    }
                }
            } while (true);
        }
    }
}
