/*
 * Declares the messages the service exchanges, plus two helpers. For types marked DataContract,
 * DataContractSerializer puts only the DataMember fields on the wire. CTokenCache reads
 * op_token_param and fills web_op_token, token_pulse_response and token_cache_response.
 * MetadataAnchor turns an anchor time and a server GUID into one Base64 text and back.
 * CTaskScheduler registers and deletes Windows scheduled tasks that run an executable with the
 * /SCHEDULE argument, with the timing taken from a ScheduleSettings.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.ServiceModel;
using System.Text;
using System.DirectoryServices;
using Microsoft.Win32;
using Microsoft.Web.Administration;

using System.Runtime.Serialization.Json;
using System.IO;

using Newtonsoft.Json;

using PMTypes;

namespace pmintsrv
{
    /// <summary>
    /// Wraps an array of update identities in a single serializable message.
    /// </summary>
    [DataContract]
    public class PMUpdateIDs
    {
        [DataMember]
        public PMTypes.UpdateIdentity[] UpdateIDs;
    }

  #region JSON Serialization for PM CLIENT PUSH

    /// <summary>
    /// Holds the last sync outcome: a failure flag with its time and error code, a success flag
    /// with its time, and whether a new filter is available.
    /// </summary>
    [DataContract]
    public class LastSyncInfo
    {
        [DataMember]
        public bool IsLastSyncFailed;

        [DataMember]
        public DateTime LastFailSyncTime;

        [DataMember]
        public uint FailedErrorCode;

        [DataMember]
        public bool IsLastSyncSucceeded;

        [DataMember]
        public DateTime LastSucceedSyncTime;

        [DataMember]
        public bool IsNewFilterAvailable;
    }


    /// <summary>
    /// Holds the administrative settings sent as one object: listening port and SSL, parent server,
    /// download severity threshold, scheduler, and proxy.
    /// </summary>
    [DataContract]
    public class AdminSettings
    {
        [DataMember]
        public int ServicePort;

        [DataMember]
        public bool SSLEnabled;

        [DataMember]
        public PMTypes.USSType ParentServerType;

        [DataMember]
        public String ParentUpdateServer;

        [DataMember]
        public String ParentServerGUID;

        [DataMember]
        public UpdtSeverity DownloadAboveSeverity;

        [DataMember]
        public bool EnableScheduler;

        [DataMember]
        public EventScheduler SyncSheduler;

        [DataMember]
        public bool ProxyEnabled;

        [DataMember]
        public InetProxySettings ProxySettings;
    }
  #endregion

  #region Data Contracts fro SOAP 
    /// <summary>
    /// Carries just the port and SSL part of the administrative settings.
    /// </summary>
    [DataContract]
    public class PortBinding
    {
        [DataMember]
        public int ServicePort;

        [DataMember]
        public bool SSLEnabled;
    }

    /// <summary>
    /// Pairs the version details of the two server kinds in one reply.
    /// </summary>
    [DataContract]
    public class ServerVersionInfo
    {
        [DataMember]
        public PMTypes.EPSServerInfo EPSVersionInfo;

        [DataMember]
        public PMTypes.PMServerInfo PMVersionInfo;
    }

    /// <summary>
    /// PMServerGUID is a Guid, while ParentPMServerGUID is plain text, so the parent identity
    /// passes through without any format check.
    /// </summary>
    [DataContract]
    public class PMServerSettings
    {
      [DataMember]
      public Guid PMServerGUID;

      [DataMember]
      public USSType ParentServerType;

      [DataMember]
      public String ParentPMServerGUID;

      [DataMember]
      public bool ProxyEnabled;

      [DataMember]
      public InetProxySettings ProxySettings;

      [DataMember]
      public bool EnableScheduler;

      [DataMember]
      public EventScheduler SyncScheduler;

      [DataMember]
      public SyncFilterMetadata SyncConfig;

      [DataMember]
      public UpdtSeverity DownloadAboveSeverity;

      [DataMember]
      public String PrivateIPOrHost;
    }
  #endregion
    /// <summary>
    /// Anchor is numeric here, unlike the Base64 text that MetadataAnchor produces; the arrays
    /// select languages, categories and products.
    /// </summary>
    [DataContract]
    public class SyncSettings
    {
      [DataMember]
      public long Anchor;

      [DataMember]
      public SyncLanguage[]   Languages;

      [DataMember]
      public SyncCategory[]   Categories;
    
      [DataMember]
      public SyncProducts[]   Products;
    }


    [DataContract]
    public class ServerStatus
    {
      [DataMember]
      public bool IsOnline; // False for Offline or Any other status...
    }

    /// <summary>
    /// Pairs a numeric status with a description.
    /// </summary>
    [DataContract]
    public class WebApiResult
    {
      /// <summary>
      /// Leaves Status at 0 and Desc null.
      /// </summary>
      public WebApiResult()
        {

        }
        public WebApiResult(uint uiStatus,string strDesc)
        {
            Status = uiStatus;
            Desc = strDesc;
        }

        [DataMember]
        public string Desc;

        [DataMember]
        public uint Status;
    }
}

namespace pmintsrv
{
  /// <summary>
  /// One per-OS tally in a machine_statistics summary; FillMachineStatistics copies only the
  /// entries whose count is above zero.
  /// </summary>
  [DataContract]

  public class os
  {
    [DataMember]
    public uint id;
    [DataMember]
    public int count ;
  }

  /// <summary>
  /// CollectionDataContract makes each address serialize as a machine_ip element, and
  /// Collection&lt;String&gt; supplies the Add that GetTokenCache uses.
  /// </summary>
  [CollectionDataContract(ItemName = "machine_ip")]
public class ip_addresses: System.Collections.ObjectModel.Collection<String>
{
  
}

[DataContract]
  public class machine_statistics
  {
    [DataMember]
    public os[] summary;

    /// <summary>
    /// Serialized under the name ip_addresses rather than machine_ip.
    /// </summary>
    [DataMember(Name="ip_addresses")]
    public ip_addresses machine_ip;
  }

  /// <summary>
  /// Filled by GetTokenCache: allocated_machines lists the IPs holding token entries, and
  /// waiting_machines lists the queued ones.
  /// </summary>
  [DataContract]

  public class token_cache_response
  {
    [DataMember]
    public machine_statistics allocated_machines;

    [DataMember]
    public machine_statistics waiting_machines;
  }

  [DataContract]
  public class version_info
  {
    [DataMember]
    public uint version_major;

    [DataMember]
    public uint version_minor;
  }

  [DataContract]
  public class token_pulse_type
  {
    /// <summary>
    /// IsRequired makes deserialization fail when pulse_type is absent. ProcessTokenPulse handles
    /// ALIVE and DEAD and answers ERROR for any other value.
    /// </summary>
    [DataMember(IsRequired = true)]
    public TOKEN_PULSE_TYPE pulse_type;
  }

  [DataContract]
  public class token_pulse_response
  {
    [DataMember]
    public TOKEN_PULSE_RESPONSE pulse_response;
  }

  [DataContract]
  public class op_token_param
  {
    /// <summary>
    /// Both members must be present to deserialize, though ProcessTokenReq reads only os_id.
    /// </summary>
    [DataMember(IsRequired=true)]
    public UInt32  os_id;

    [DataMember(IsRequired=true)]
    public String cookie;
  }

  /// <summary>
  /// twt_value is 0 for ACCEPTED, the computed wait for WAIT, and one time slot for FAILED;
  /// ProcessTokenReq leaves cookie null.
  /// </summary>
  [DataContract]
  public class web_op_token
  {
    [DataMember]
    public String cookie;

    [DataMember]
    public UInt32  twt_value;

    [DataMember]
    public TOKEN_GRANT_TYPE grant_type;
  }

  /// <summary>
  /// Metadata synchronization anchor made of the anchor time and the server identity.
  /// </summary>
  [Serializable]
  public class MetadataAnchor
  {
    /// <summary>
    /// Converts the anchor into Base64 encoded string format for transmission over
    /// wire
    /// </summary>
    /// <returns>Base64 encoded string in network byte order</returns>
    public string SerializeToBase64(
                                     )
    {
      string strReturn = null;

      try
      {
        // The text is AnchorTime, then '#', then the GUID in its default hyphenated form. Example:
        // anchor 12345 becomes "12345#" followed by the 36-character GUID, and those UTF-8 bytes
        // are then Base64-encoded.
        string strMessage = AnchorTime.ToString() + FIELD_DELIMITER + ServerIdentity.ToString();
        strReturn = Convert.ToBase64String( Encoding.UTF8.GetBytes( strMessage ) );
      }
      catch ( Exception )
      {
        // Any failure yields null instead of an exception.
        return null;
      }

      return strReturn;
    }

    /// <summary>
    /// Converts the anchor into its corresponding object form. Or returns null if bad anchor.
    /// </summary>
    /// <param name="strBase64">Base 64 encoded anchor string</param>
    /// <returns>object representation of anchor</returns>
    public static MetadataAnchor DeserializeFromBase64(
                                     string strBase64
                                     )
    {
      string[] strMessages;
      MetadataAnchor ReturnData = null;

      try
      {
        // A null or non-Base64 input throws here, and the catch turns that into null.
        byte[] rawData = Convert.FromBase64String( strBase64 );
        // Splits on a literal '#' rather than on FIELD_DELIMITER, so the two must be changed
        // together. Neither a long nor a hyphenated GUID contains '#', so a well-formed anchor
        // splits into exactly two parts.
        strMessages = Encoding.UTF8.GetString( rawData ).Split( '#' );

        if ( 2 != strMessages.Length )
        {
          return null;
        }

        ReturnData = new MetadataAnchor();

        // Parses straight into the new object's fields; a failure at either field discards the
        // object and returns null.
        if ( !Int64.TryParse( strMessages[0], out ReturnData.AnchorTime ) )
        {
          return null;
        }

        if ( !Guid.TryParse( strMessages[1], out ReturnData.ServerIdentity ) )
        {
          return null;
        }
      }
      catch ( Exception )
      {
        return null;
      }

      return ReturnData;
    }

    /// <summary>
    /// Anchor field delimiter
    /// </summary>
    static readonly String FIELD_DELIMITER = "#";

    /// <summary>
    /// Time of last update received on front-end
    /// </summary>
    public Int64 AnchorTime;

    /// <summary>
    /// Identity of server
    /// </summary>
    public Guid ServerIdentity;
  }

  [DataContract]
  public class MetadataSyncFilter
  {
    [DataMember]
    public String Anchor;
  }

  /// <summary>
  /// Carries update identities with their count, a new anchor string, and a per-request maximum.
  /// </summary>
  [DataContract]
  public class MetadataUpdateIdList
  {
    [DataMember]
    public int UpdateIdCount;
    [DataMember]
    public PMTypes.UpdateIdentity[] UpdateIds;
    [DataMember]
    public String NewAnchor;
    [DataMember]
    public int MaxUpdatesPerRequest;

  }

  /// <summary>
  /// Identifies the server being uninstalled, the reason, and the tenant.
  /// </summary>
  [DataContract]
  public class PMUninstallData
  {
      [DataMember]
      public Guid PMServerId;

      [DataMember]
      public UninstallReason Reason;

      [DataMember]
      public string tenantId;
  }

  /// <summary>
  /// Like the next three classes, it has no DataContract attribute, so DataContractSerializer would
  /// treat all of its public fields as members.
  /// </summary>
  public class EPSBasicInfo
      {
        public Guid EPSServerGuid;
      }

  public class EPS_PM_IDS
    {
    public Guid EPSServerID;
    public Guid PMServerID;
  }

  public class GenericSettings
  {
    public SETTING_TYPE SettingType;
    public String Settings;
  }

  public class ParentServerInfo
  {
    public PMTypes.USSType ParentServerType;
    public String ParentUpdateServer;
    public String ParentServerGUID;
  }

  /// <summary>
  /// How Day is read depends on TaskFrequency. For WEEKLY it runs from 1 to 7 for Sunday to
  /// Saturday, and any other value means every day; for MONTHLY it is the day of the month, with 0
  /// meaning the last day.
  /// </summary>
  public class ScheduleSettings
  {
    #region Constructor Destructor
    public ScheduleSettings()
    {
    }
    #endregion

    #region Local Variables
    /// <summary>
    /// Indicates the day of week / month.
    /// </summary>
    public int         Day;

    /// <summary>
    /// Full exe path
    /// </summary>
    public string      strExePath;

    /// <summary>
    /// Name of the task
    /// </summary>
    public string      strTaskName;

    /// <summary>
    /// Indicates the starting time of the schedule
    /// </summary>
    public DateTime    dtStartTime;

    /// <summary>
    /// Optional. Will have default string if not set
    /// </summary>
    public string      strTaskDescription;

    /// <summary>
    /// Time between each execution / onetime
    /// </summary>
    public ScheduleFrequency TaskFrequency;
    #endregion
  }

  /// <summary>
  /// Each method opens a TaskService on the local machine, works in the root task folder, and
  /// disposes the service when done.
  /// </summary>
  public class CTaskScheduler
  {
    #region Local Constants
    /// <summary>
    /// Indicates that the 'ExecUsingSettings' method is being executed from the command line
    /// Which means that it should execute the process immediately irrespective of the schedule
    /// specified.
    /// </summary>
    public static readonly string PARAM_ON_DEMAND    = "/ONDEMAND";

    /// <summary>
    /// Passed as the argument to every task that AddTaskToScheduler registers.
    /// </summary>
    public static readonly string PARAM_SCHEDULE    = "/SCHEDULE";
    #endregion

    #region Public Methods
    /// <summary>
    /// Passing false asks the library not to throw when no task has that name.
    /// </summary>
    public void DeleteTaskFromScheduler(String strTaskName)
    {
      try
      {
        // Checked before TaskService is constructed, for the reason given on
        // ThrowIfNoTaskScheduler.
        ThrowIfNoTaskScheduler();
        using (Microsoft.Win32.TaskScheduler.TaskService ts = new Microsoft.Win32.TaskScheduler.TaskService())
        {
          ts.RootFolder.DeleteTask(strTaskName, false);
        }
      }
      catch (Exception)
      {
        throw;
      }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Off Windows there is no Task Scheduler: TaskService's constructor fails there, and the
    /// half-built instance's finalizer then brings the whole host process down.
    /// </summary>
    private static void ThrowIfNoTaskScheduler()
    {
      // Any platform other than Win32NT, Unix included, is refused.
      if (Environment.OSVersion.Platform != PlatformID.Win32NT)
      {
        throw new PlatformNotSupportedException("The Windows Task Scheduler is not available on this system.");
      }
    }

    /// <summary>
    /// Adds Task To Scheduler
    /// </summary>
    public void AddTaskToScheduler(ScheduleSettings TaskSettings)
    {
      try
      {
        // Get the service on the local machine
        ThrowIfNoTaskScheduler();
        using (Microsoft.Win32.TaskScheduler.TaskService ts = new Microsoft.Win32.TaskScheduler.TaskService())
        {
          // Create a new task definition and assign properties

          Microsoft.Win32.TaskScheduler.TaskDefinition td = ts.NewTask();
          // The task name is used as the author, the trigger id and the registered name.
          td.RegistrationInfo.Author = TaskSettings.strTaskName;
          td.RegistrationInfo.Description = TaskSettings.strTaskDescription;

          td.Principal.UserId = @"SYSTEM";
          // Run with highest privileges
          if (Environment.OSVersion.Version.Major >= 6)
          {
            // These settings apply only on OS major version 6 and later. A missed start runs as
            // soon as possible, a start while an instance is running is dropped, and a failed run
            // is retried up to 5 times, 5 minutes apart.
            td.Principal.RunLevel = Microsoft.Win32.TaskScheduler.TaskRunLevel.Highest;
            td.Settings.StartWhenAvailable = true;
            td.Settings.MultipleInstances = Microsoft.Win32.TaskScheduler.TaskInstancesPolicy.IgnoreNew;
            td.Settings.RestartCount = 5;
            td.Settings.RestartInterval = new System.TimeSpan(0, 5, 0);
          }
          td.Settings.Hidden = false;

          if (TaskSettings.TaskFrequency == PMTypes.ScheduleFrequency.WEEKLY)
          {
            // Create a weekly trigger which will execute once a week
            Microsoft.Win32.TaskScheduler.WeeklyTrigger tt = new Microsoft.Win32.TaskScheduler.WeeklyTrigger(Microsoft.Win32.TaskScheduler.DaysOfTheWeek.Sunday, 1);
            tt.Id = TaskSettings.strTaskName;

            tt.StartBoundary = TaskSettings.dtStartTime;
            // The Sunday passed to the constructor is replaced by the day taken from Day; for
            // example, Day 2 gives Monday.
            tt.DaysOfWeek = ToTskSchDayOfWeek(TaskSettings.Day);
            tt.WeeksInterval = 1;
            td.Triggers.Add(tt);
          }
          else if (PMTypes.ScheduleFrequency.MONTHLY == TaskSettings.TaskFrequency)
          {
            // Create a monthly trigger which will execute once a month.
            Microsoft.Win32.TaskScheduler.MonthlyTrigger tt = new Microsoft.Win32.TaskScheduler.MonthlyTrigger(
              1, Microsoft.Win32.TaskScheduler.MonthsOfTheYear.AllMonths);
            tt.Id = TaskSettings.strTaskName;

            tt.StartBoundary = TaskSettings.dtStartTime;

            // Day 0 means the last day of the month, which is refused before major version 6 by a
            // report through FaultHandler.ThrowFault.
            if (TaskSettings.Day == 0)
            {
              // Though api supports for 2003 Server and Windows XP
              // Windows would not allow the feature. Hence throwing explicit error.

              if (Environment.OSVersion.Version.Major < 6)
              {
                FaultHandler.ThrowFault(PELVEMEX.Data.ERROR_CODE.ERROR_PELVEMEX_SCHEDULE_NOT_SUPPORTED, "Given schedule settings are not supported on 2k3 and XP.");
              }
              tt.RunOnLastDayOfMonth = true;
              // DaysOfMonth is emptied so that the last-day flag alone picks the run day.
              tt.DaysOfMonth = new int[0];
            }
            else
            {
              tt.DaysOfMonth = new int[] { TaskSettings.Day };
            }

            td.Triggers.Add(tt);
          }
          else
          {
            // Any frequency other than WEEKLY or MONTHLY is reported as invalid here.
            FaultHandler.ThrowFault(PELVEMEX.Data.ERROR_CODE.ERROR_PELVEMEX_INVALID_SCHEDULE_FREQUENCY, "");
          }

          Microsoft.Win32.TaskScheduler.ExecAction ea = new Microsoft.Win32.TaskScheduler.ExecAction();
          ea.Path = TaskSettings.strExePath;
          ea.Arguments = PARAM_SCHEDULE;
          // The working directory is the executable's own folder, taken from its path; a null path
          // throws, and that exception is rethrown.
          ea.WorkingDirectory = new System.IO.FileInfo(TaskSettings.strExePath).Directory.FullName;
          td.Actions.Add(ea);

          // Registers the definition in the root folder under the task name, the same name
          // DeleteTaskFromScheduler removes.
          ts.RootFolder.RegisterTaskDefinition(TaskSettings.strTaskName, td); 
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// This method Converts native dayofweek to Task scheduler dayofweek format. 
    /// </summary>
    /// <param name="DayOfWeekNative"></param>
    /// <returns></returns>
    private Microsoft.Win32.TaskScheduler.DaysOfTheWeek ToTskSchDayOfWeek(DayOfWeek DayOfWeekNative)
    {
      // Maps each System.DayOfWeek to the matching flag; AllDays is returned only for a value
      // outside the seven named days.
      Microsoft.Win32.TaskScheduler.DaysOfTheWeek rVal = Microsoft.Win32.TaskScheduler.DaysOfTheWeek.AllDays;
      switch (DayOfWeekNative)
      {
        case DayOfWeek.Sunday:
          rVal = Microsoft.Win32.TaskScheduler.DaysOfTheWeek.Sunday;
          break;
        case DayOfWeek.Monday:
          rVal = Microsoft.Win32.TaskScheduler.DaysOfTheWeek.Monday;
          break;
        case DayOfWeek.Tuesday:
          rVal = Microsoft.Win32.TaskScheduler.DaysOfTheWeek.Tuesday;
          break;
        case DayOfWeek.Wednesday:
          rVal = Microsoft.Win32.TaskScheduler.DaysOfTheWeek.Wednesday;
          break;
        case DayOfWeek.Thursday:
          rVal = Microsoft.Win32.TaskScheduler.DaysOfTheWeek.Thursday;
          break;
        case DayOfWeek.Friday:
          rVal = Microsoft.Win32.TaskScheduler.DaysOfTheWeek.Friday;
          break;
        case DayOfWeek.Saturday:
          rVal = Microsoft.Win32.TaskScheduler.DaysOfTheWeek.Saturday;
          break;
      }
      return rVal;
    }

    /// <summary>
    /// This method Converts native dayofweek to Task scheduler dayofweek format. 
    /// </summary>
    /// <param name="Day"></param>
    /// <returns></returns>
    private Microsoft.Win32.TaskScheduler.DaysOfTheWeek ToTskSchDayOfWeek(int Day)
    {
      // Here 1 is Sunday, whereas System.DayOfWeek puts Sunday at 0. For example, 7 gives
      // Saturday, while 0 or 8 fall through to AllDays and make the weekly trigger fire every day.
      Microsoft.Win32.TaskScheduler.DaysOfTheWeek rVal = Microsoft.Win32.TaskScheduler.DaysOfTheWeek.AllDays;
      switch (Day)
      {
        case 1:
          rVal = Microsoft.Win32.TaskScheduler.DaysOfTheWeek.Sunday;
          break;
        case 2:
          rVal = Microsoft.Win32.TaskScheduler.DaysOfTheWeek.Monday;
          break;
        case 3:
          rVal = Microsoft.Win32.TaskScheduler.DaysOfTheWeek.Tuesday;
          break;
        case 4:
          rVal = Microsoft.Win32.TaskScheduler.DaysOfTheWeek.Wednesday;
          break;
        case 5:
          rVal = Microsoft.Win32.TaskScheduler.DaysOfTheWeek.Thursday;
          break;
        case 6:
          rVal = Microsoft.Win32.TaskScheduler.DaysOfTheWeek.Friday;
          break;
        case 7:
          rVal = Microsoft.Win32.TaskScheduler.DaysOfTheWeek.Saturday;
          break;
      }
      return rVal;
    }
    #endregion
  }
}
