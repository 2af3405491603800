using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Web.Configuration;
using System.Web;

namespace pmintsrv
{
    /// <summary>
    /// Holds the cache and throttling settings, read once from appSettings when constructed. Any
    /// missing, extra or invalid entry makes all five values fall back to the defaults together.
    /// </summary>
    public class CWebConfig
    {
        /// <summary>
        /// Upper limit for CacheSize. A larger configured value is clamped to this rather than
        /// rejected.
        /// </summary>
        public const int m_ciMAX_CACHE_SIZE = 60;
        /// <summary>
        /// Largest SlotCount accepted, and also the dividend for PERCENTAGE_SLOTSIZE.
        /// </summary>
        private const int m_ciMAX_SLOT_COUNT = 100;
        private const string m_cstrCACHE_SIZE = "CacheSize";
        private const string m_cstrSLOT_COUNT = "SlotCount";
        private const string m_cstrMAX_WAIT_TIME = "MaxWaitTime";

        private int m_iCACHE_SIZE;
        private int m_iSLOT_COUNT;
        private int m_iMAX_WAIT_TIME;
        private uint m_uiTIME_SLOTSIZE;
        private string[] m_arrstrConfigKeys;
        private int m_iPERCENTAGE_SLOTSIZE;

        public int PERCENTAGE_SLOTSIZE
        {
            get
            {
                return m_iPERCENTAGE_SLOTSIZE;
            }
        }

        public uint TIME_SLOTSIZE
        {
            get
            {
                return m_uiTIME_SLOTSIZE;
            }
        }
        public int SlotCount
        {
            get
            {
                return m_iSLOT_COUNT;
            }
        }
        public int CacheSize
        {
            get
            {
                return m_iCACHE_SIZE;
            }
        }

        public int MaxWaitTime
        {
            get
            {
                return m_iMAX_WAIT_TIME;
            }
        }
        /// <summary>
        /// If the web.config doeasn not have entries for 
        /// CacheThrottling
        /// ...or there was an exception getting the web.config values, set the defaulst stated in the functional spec.
        /// </summary>
        private void SetToDefault()
        {
            m_iMAX_WAIT_TIME = 8;
            m_iSLOT_COUNT = 4;
            m_iCACHE_SIZE = 30;
            // Integer division: the defaults give 8 / 4 = 2 for TIME_SLOTSIZE and 100 / 4 = 25 for
            // PERCENTAGE_SLOTSIZE.
            m_uiTIME_SLOTSIZE = Convert.ToUInt32((m_iMAX_WAIT_TIME) / m_iSLOT_COUNT);
            m_iPERCENTAGE_SLOTSIZE = m_ciMAX_SLOT_COUNT / m_iSLOT_COUNT;

        }

        public CWebConfig()
        {
            try
            {
                        //Collection of keys in the web.config.  The web.config allows for new keys to be added
                        //without compile.  This defines the required keys. 
                        m_arrstrConfigKeys = new string[]{m_cstrMAX_WAIT_TIME, 
						m_cstrSLOT_COUNT,
						m_cstrCACHE_SIZE};

						//Get the collection of keys from the web.config
	                    NameValueCollection col = ConfigurationManager.AppSettings;
						
						//Don't use the web.config since the count doesn't match the required collection
						if (col.Count != m_arrstrConfigKeys.Length)
						{
							// The count must be exactly three. Any additional appSettings key,
							// even one unrelated to throttling, causes the defaults to be used.
							SetToDefault();
							return;
						}

						//Check for  null values
						if (string.IsNullOrEmpty(col[m_cstrMAX_WAIT_TIME]) || 
							string.IsNullOrEmpty(col[m_cstrSLOT_COUNT]) || 
							string.IsNullOrEmpty(col[m_cstrCACHE_SIZE]))
						{
							SetToDefault();
							return;
						}

						// The range checks below keep SlotCount in 1..100 and MaxWaitTime at least
						// SlotCount, so both divisions are safe and TIME_SLOTSIZE is at least 1.
						// Example: MaxWaitTime 10 and SlotCount 3 give TIME_SLOTSIZE 3 and
						// PERCENTAGE_SLOTSIZE 33; remainders are dropped.
						try
						{
							//Initialize all values
							m_iMAX_WAIT_TIME = Convert.ToInt32(col[m_cstrMAX_WAIT_TIME]);
							// Non-numeric or out-of-range text makes Convert.ToInt32 throw, which
							// ends in the defaults.
							m_iSLOT_COUNT = Convert.ToInt32(col[m_cstrSLOT_COUNT]);
							m_iCACHE_SIZE = Convert.ToInt32(col[m_cstrCACHE_SIZE]); 

							//Check for obviously invalid values.
							if (m_iCACHE_SIZE <= 0 || 
								m_iMAX_WAIT_TIME <= 0 ||
								m_iSLOT_COUNT <= 0 ||
								m_iSLOT_COUNT > m_ciMAX_SLOT_COUNT ||
								m_iMAX_WAIT_TIME < m_iSLOT_COUNT
								)
							{
								//Use default values.
								throw new Exception("ERROR: Invalid value in web.config for one or more throttling parameters.");
							}
							
							//Calculate the TIME_SLOTSIZE
							m_uiTIME_SLOTSIZE = Convert.ToUInt32((m_iMAX_WAIT_TIME) / m_iSLOT_COUNT);
							
							//Calculate the PERCENTAGE_SLOTSIZE
							m_iPERCENTAGE_SLOTSIZE = m_ciMAX_SLOT_COUNT / m_iSLOT_COUNT;

							//Check for possible max values.
							if (m_iCACHE_SIZE > m_ciMAX_CACHE_SIZE)
								m_iCACHE_SIZE = m_ciMAX_CACHE_SIZE;
						}
						catch (System.Exception ex)
						{
							// The outer handler calls SetToDefault, which overwrites every field,
							// so no partly parsed value survives.
							throw;
						}
					}
			catch (System.Exception ex)
			{
				//Use the predefined, defaullt values as defined in the functional spec.
				SetToDefault();
			}



        }

    }
}
