using System;
using System.IO;
using System.Collections;
using NetFwTypeLib;

namespace FwRuleManager
{
    /// <summary>
    /// This class manages firewall rules. A firewall rule can be used to determine authorization to
    /// communicate with a system on a specific port, or with an application over the network
    /// </summary>
    public static class CFwRuleManager
    {
        // progID of the FW Exception "object"
        const string cstrProgramIDFirewallRules = "HNetCfg.FWRule";
        // progID of the firewall policy
        const string cstrProgramIDFirewallPolicy = "HNetCfg.FwPolicy2";
        // progID of the firewall manager
        private const string cstrProgramIDFirewallManager = "HNetCfg.FwMgr";
        // programID of the opened ports object
        private const string cstrProgramIDOpenPort = "HNetCfg.FWOpenPort";
        /// <summary>
        /// A matching rule is renamed to this before removal, so the Remove call that follows
        /// targets that one rule rather than every rule sharing the caller's title.
        /// </summary>
        private const string cstrRenameFWRule = "Old Patch Server - Remove";
        /// <summary>
        /// Returns a reference to the firewall manager, that can be used to assess the use and the configuration
        /// of the firewall
        /// </summary>
        /// <returns>		- firewall administration object
        /// </returns>
        private static INetFwMgr GetFirewallManager()
        {
			//Initialize the INetFwMgr object.
			INetFwMgr fwManager = null;
			try
			{
				// With throwOnError false, an unknown ProgID gives a null Type. CreateInstance
				// then throws, and the catch returns null. Callers must handle a null manager.
				fwManager = (INetFwMgr)Activator.
											CreateInstance(Type.GetTypeFromProgID(cstrProgramIDFirewallManager,false));
				//Return just in case. 
				if(fwManager== null)
					return fwManager;
			}
			catch(Exception ex)
			{
				//Return just in case. 
				return fwManager;
			}
            return fwManager;
        }

        /// <summary>
        /// Get the current firewall profile (profile represents the network location: domain, private or public)
        /// </summary>
        /// <returns>		- The INetFwProfile object that can be further administered
        /// </returns>
        private static INetFwProfile GetCurrentProfile() 
        {
            // A null manager makes this chain throw, and the result is then null. Callers that
            // dereference the profile must expect that.
            INetFwProfile profile;
            try
            {
                profile = GetFirewallManager().LocalPolicy.CurrentProfile;
            }
            catch (Exception ex)
            {
                return null;
            }

            return profile;
        }
        /// <summary>
        /// Check whether the firewall policy allows exceptions
        /// </summary>
        /// <param name="strFirewallRuleTitle">	- title of the firewall rule
        /// </param>
        /// <returns>		- True if the firewall is already configured to allow communication with the application
        /// </returns>
        private static bool IsApplicationInExceptionList(string strFirewallRuleTitle) 
        {
			INetFwRule existingRule;

			if (string.IsNullOrEmpty(strFirewallRuleTitle))
			{
				return false;
			}

			try
			{
				INetFwPolicy2 fwPolicy =((INetFwPolicy2)System.Activator.CreateInstance(System.Type.GetTypeFromProgID(cstrProgramIDFirewallPolicy)));
				// Item throws when no rule has this name, so the exception path means "not
				// present". Failing to create the policy object also reports false.
				existingRule = fwPolicy.Rules.Item(strFirewallRuleTitle);
			}
			catch(Exception ex)
			{
				return false;
			}
			return true;
        }

        /// <summary>
        /// returns whether the Windows Firewal is installed.
        /// </summary>
        private static bool IsFirewallInstalled
        {
            get
            {
                INetFwMgr fwManager = GetFirewallManager();
                // True only when the manager, its local policy and the current profile all
                // resolve.
                if (fwManager != null && fwManager.LocalPolicy != null && fwManager.LocalPolicy.CurrentProfile != null)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// returns whether the Windows Firewal can be managed.
        /// </summary>
        private static bool AppAuthorizationsAllowed
        {
            get
            {
                INetFwMgr fwManager = GetFirewallManager();
                // This is checked before fwManager is dereferenced below. It obtains its own
                // manager, so each call creates two manager instances.
                if (!IsFirewallInstalled)
                {
                    return false;
                }

                return !fwManager.LocalPolicy.CurrentProfile.ExceptionsNotAllowed;
            }
        }

        /// <summary>
        /// Adds an application to the list of Exceptions.clr
        /// </summary>
        /// <param name="strApplicationPath">
        /// Name of the application to be added to the Windows Firewall Exceptions List. 
        /// This is both the key of the registerkey under App Paths under HKLM (eg. "Postman.exe") 
        /// and the full and valid path to the application (eg. "c:\Program Files\pman\Postman.exe"
        /// </param>
        /// <returns>
        /// True if success
        /// </returns>
        private static bool AddApplication(string strFirewallRuleTitle, string strApplicationPath)
        {
			INetFwPolicy2 fwPolicy;
			INetFwRule newudprule ;
			INetFwRule newtcprule;

			try
			{

				// Validate input
				if(strFirewallRuleTitle == null || strFirewallRuleTitle.Trim().Length == 0)
				{
					return false;
				}

				// The path must be non-blank, free of invalid characters, rooted, and an existing
				// file.
				if (strApplicationPath == null || strApplicationPath.Trim().Length == 0 || strApplicationPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || !Path.IsPathRooted(strApplicationPath) || !File.Exists(strApplicationPath))
				{
					return false;
				}
			}
			catch(Exception ex)
			{
				return false;
			}
   
            if (!IsFirewallInstalled)
            {
                return false;
            }

            if (!AppAuthorizationsAllowed)
            {
                return false;
            }

            // If a rule with this title already exists, nothing is added and the method still
            // returns true.
            if (!IsApplicationInExceptionList(strFirewallRuleTitle))
            {
				//Create the UDP object
                try
                {
                    newudprule =
                        (INetFwRule)Activator.CreateInstance(
                            Type.GetTypeFromProgID(cstrProgramIDFirewallRules));

                }
                catch (Exception ex)
                {
                    return false;
                }

                // Configure the rule for PELVEMEX communication
                // using the application executable and path, the provided ports
                // http://msdn2.microsoft.com/en-us/library/aa365340(VS.85).aspx

                newudprule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                newudprule.Description = null;
                newudprule.ApplicationName = strApplicationPath;
                newudprule.Enabled = true;
                newudprule.InterfaceTypes = "All";
                // The UDP and TCP rules share one title. RemoveApplication depends on this.
                newudprule.Name = strFirewallRuleTitle;
                newudprule.Protocol = (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP;

				//Create the TCP object
                try
                {
                    newtcprule =
                        (INetFwRule)Activator.CreateInstance(
                            Type.GetTypeFromProgID(cstrProgramIDFirewallRules));
                }
                catch (Exception ex)
                {
                    return false;
                }

                // Configure the rule for PELVEMEX communication
                // using the application executable and path, the provided ports
                // http://msdn2.microsoft.com/en-us/library/aa365340(VS.85).aspx

                newtcprule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                newtcprule.Description = null;
                newtcprule.ApplicationName = strApplicationPath;
                newtcprule.Enabled = true;
                newtcprule.InterfaceTypes = "All";
                newtcprule.Name = strFirewallRuleTitle;
                newtcprule.Protocol = (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;

				//Get the fw policy to add the Firewall rule
                 try
                 {
                    fwPolicy = (INetFwPolicy2)Activator.CreateInstance(
                            Type.GetTypeFromProgID(cstrProgramIDFirewallPolicy));

                 }
                catch (Exception ex)
                 {
                    return false;
                 }

                // TCP is added before UDP. Exceptions from Add are not caught here and reach the
                // caller.
                fwPolicy.Rules.Add(newtcprule);
                fwPolicy.Rules.Add(newudprule);
            }

            return true;
        }
        /// <summary>
        /// Remove an application from the list f exceptions. If the application is not there, don't bother
        /// </summary>
        /// <param name="strFirewallRuleTitle">	- title of the firewall rule of the application
        /// </param>
        /// <param name="strApplicationPath">	- full path to the application (eg. "c:\Program Files\App\App.exe"
        /// </param>
        /// <returns>		- True if success
        /// </returns>
        private static bool RemoveApplication(string strFirewallRuleTitle, string strApplicationPath) 
        {
            // Validate application path
            if(strFirewallRuleTitle == null || strFirewallRuleTitle.Trim().Length == 0)
            {
                return false;
            }

            if (strApplicationPath == null || strApplicationPath.Trim().Length == 0 || strApplicationPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || !Path.IsPathRooted(strApplicationPath) || !File.Exists(strApplicationPath))
            {
                return false;
            }

            if (!IsFirewallInstalled)
            {
                return false;
            }
            
            if (IsApplicationInExceptionList(strFirewallRuleTitle))
            {
					//Create the FwPolicy2 object.
					INetFwPolicy2 fwPolicy;
					try
					{
							fwPolicy = (INetFwPolicy2)Activator.CreateInstance(
											Type.GetTypeFromProgID(cstrProgramIDFirewallPolicy));
				}
				catch (Exception ex)
					{
							return false;
					}

                // Remove the application rules from the policy
                fwPolicy.Rules.Remove(strFirewallRuleTitle);
                // Called twice because AddApplication creates two rules, one TCP and one UDP,
                // under the same title.
                fwPolicy.Rules.Remove(strFirewallRuleTitle);
            }
            else
            {
                // Returns false when no rule with this title exists. It does not report success.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check whether a certain port is enabled.
        /// </summary>
        /// <param name="iPortNumber">	- Port number to evaluate
        /// </param>
        /// <param name="iProtocol">	- Protocol to evaluate
        /// </param>
        /// <returns>		- True if the port is enabled
        /// </returns>
        private static bool IsPortEnabled(int iPortNumber, NET_FW_IP_PROTOCOL_ iProtocol) 
        {
			INetFwOpenPorts openPorts;
			INetFwProfile currentProfile;

            // Uses only the legacy profile's GloballyOpenPorts. Any failure, including a null
            // profile, yields false.
            try
            {
				currentProfile = GetCurrentProfile();
				openPorts = currentProfile.GloballyOpenPorts;
				
				if(openPorts == null)
				{
					return false;
				}

				if (openPorts.Item(iPortNumber, iProtocol) == null)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Add a designated port to the firewall exceptions list and return the result of the action
        /// </summary>
        /// <param name="strFirewallPortTitle">	- Title of the port to be inserted in the firewall list
        /// </param>
        /// <param name="iPortNumber">			- numerical value of the port to be enabled
        /// </param>
        /// <returns>			- True if success
        /// </returns>
        private static bool AddPort(string strFirewallPortTitle, int iPortNumber) 
        {
			// Adds two inbound allow rules, TCP then UDP, with the same name and local port.
			// Existing rules are not checked, so each call adds another pair.
			INetFwPolicy2 fwPolicy = null;
			try
			{	
				fwPolicy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID(cstrProgramIDFirewallPolicy));
				if(fwPolicy == null)
				{
					return false;

				}

				Type objFwRuleType = Type.GetTypeFromProgID(cstrProgramIDFirewallRules);
				if (null == objFwRuleType)
				{
					return false;
				}

				INetFwRule TCPrule = (INetFwRule)Activator.CreateInstance(objFwRuleType);

	            // Configure the rule for PELVEMEX communication
	            // using the application executable and path, the provided ports
	            // http://msdn2.microsoft.com/en-us/library/aa365340(VS.85).aspx

	            TCPrule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
	            TCPrule.Description = null;
	            TCPrule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
	            TCPrule.ApplicationName = null;
	            TCPrule.Enabled = true;
	            TCPrule.InterfaceTypes = "All";
	            // int.MaxValue sets every profile bit, so the rule applies in the domain, private
	            // and public profiles.
	            TCPrule.Profiles = int.MaxValue;
	            TCPrule.Name = strFirewallPortTitle;
	            TCPrule.Protocol = (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
	            // Stored as a single port string. RemovePort matches against this exact string.
	            TCPrule.LocalPorts = iPortNumber.ToString();
				
				try
				{
						fwPolicy.Rules.Add(TCPrule);
						
				}
				catch (Exception ex)
				{
					return false;
				}
				  

	            INetFwRule UDPrule = (INetFwRule)Activator.CreateInstance(objFwRuleType);

	            // Configure the rule for PELVEMEX communication
	            // using the application executable and path, the provided ports
	            // http://msdn2.microsoft.com/en-us/library/aa365340(VS.85).aspx

	            UDPrule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
	            UDPrule.Description = null;
	            UDPrule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
	            UDPrule.ApplicationName = null;
	            UDPrule.Enabled = true;
	            UDPrule.InterfaceTypes = "All";
	            UDPrule.Profiles = int.MaxValue;
	            UDPrule.Name = strFirewallPortTitle;
	            UDPrule.Protocol = (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP;
	            UDPrule.LocalPorts = iPortNumber.ToString();
				
				try
				{
					// If this fails after the TCP rule was added, the TCP rule stays in the policy
					// and the method returns false.
					fwPolicy.Rules.Add(UDPrule);
				
				}
				catch (Exception ex)
				{
					return false;
				}
			}
			catch (Exception ex)
		    {
					return false;
			}

            return true;
        }
        /// <summary>
        /// Remove an existing port by title and number from the Windows Firewall exception list
        /// </summary>
        /// <param name="strFirewallPortTitle">	- Title of the port
        /// </param>
        /// <param name="iPortNumber">			- Number of the port
        /// </param>
        /// <returns>			- True if success, false otherwise
        /// </returns>
        private static bool RemovePort(string strFirewallPortTitle, int iPortNumber = 0) 
        {
            try
            {
                // remove port
				INetFwPolicy2 fwPolicy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID(cstrProgramIDFirewallPolicy));
				// Counts matched rules. The scan stops after two, the TCP and UDP pair that
				// AddPort creates.
				Int32 iMatchCount = 0 ;
				
				foreach(INetFwRule fwRule in fwPolicy.Rules)
                {
                    // A null entry ends the whole scan with false.
                    if (fwRule == null)
                    {
                        return false;
                    }
					
					// Port 0, the default, means every rule with this title is removed whatever
					// its port.
					if (iPortNumber != 0)
					{
						// Titles compare case-insensitively. Ports compare as exact strings, so
						// "80" matches 80 but a range or list containing 80 does not.
						if((strFirewallPortTitle.ToLower() == fwRule.Name.ToLower() && fwRule.LocalPorts.Equals(iPortNumber.ToString())))
						{
							//Try to rename the firewallrule first in case if it still blocks the network access. 
							try
							{
								fwRule.Name = cstrRenameFWRule;
								fwPolicy.Rules.Remove(cstrRenameFWRule);
							}
							catch(Exception ex)
							{
								//Try to delete it anyway. 
							}

							// Counted even when the rename or removal threw.
							iMatchCount++;
							if(iMatchCount == 2)
							{
								break;
							}
						} 
					}
                    else
                    {
						
						if (strFirewallPortTitle.ToLower() == fwRule.Name.ToLower())
						{
							//Remove the firewallrule by its title. 
							try
							{
								fwPolicy.Rules.Remove(strFirewallPortTitle);
							}
							catch(Exception ex)
							{
							}
						}
				   }
			  }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
		}
        /// <summary>
        /// Add a designated port to the firewall exceptions list and return the result of the action
        /// </summary>
        /// <param name="strFirewallPortTitle">	- Title of the port to be inserted in the firewall list
        /// </param>
        /// <param name="iPortNumber">			- numerical value of the port to be enabled
        /// </param>
        /// <returns>			- True if success
        /// </returns>
        private static bool AddPortBeforeVista(string strFirewallPortTitle, int iPortNumber) 
        {
			// Legacy path: adds TCP and then UDP entries with the same name to GloballyOpenPorts,
			// open to all scopes and any IP version.
			INetFwOpenPort oFwOpenedPort = null;
			INetFwOpenPort oFwAppPort = null;
			INetFwOpenPorts oOpenedPorts = null;
	
            try
            {
                // check authorization and perform addition 
                if (!AppAuthorizationsAllowed)
                { 
                    return false;
                }


				Type progType = Type.GetTypeFromProgID(cstrProgramIDOpenPort);
				if(null == progType)
				{
					return false;
				}
				
                // A null profile throws here, and the catch returns false.
                oOpenedPorts = GetCurrentProfile().GloballyOpenPorts;
                // "as" gives null if the cast fails. The next line then throws and is caught.
                oFwOpenedPort = Activator.CreateInstance(progType) as INetFwOpenPort;
                oFwOpenedPort.Name = strFirewallPortTitle;
                oFwOpenedPort.Port = iPortNumber;
                oFwOpenedPort.Scope = NET_FW_SCOPE_.NET_FW_SCOPE_ALL;
                oFwOpenedPort.Protocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
                oFwOpenedPort.IpVersion = NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY;
                oOpenedPorts.Add(oFwOpenedPort);


                oFwAppPort = Activator.CreateInstance(progType) as INetFwOpenPort;
                oFwAppPort.Name = strFirewallPortTitle;
                oFwAppPort.Port = iPortNumber;
                oFwAppPort.Scope = NET_FW_SCOPE_.NET_FW_SCOPE_ALL;
                oFwAppPort.Protocol = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP;
                oFwAppPort.IpVersion = NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY;
                // If this Add fails, the TCP entry added above stays and the method returns false.
                oOpenedPorts.Add(oFwAppPort);

            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Remove a designated port from the firewall exceptions list
        /// </summary>
        /// <param name="strFirewallPortTitle">	- Title of the port to be removed from the firewall list
        /// </param>
        /// <param name="iPortNumber">			- numerical value of the port to be removed
        /// </param>
        /// <returns>			- True if success
        /// </returns>
        private static bool RemovePortBeforeVista(string strFirewallPortTitle, int iPortNumber = 0)
        {
            INetFwOpenPort oFwOpenedPort = null;
            // Not guarded: a null profile throws to the caller, and RemovePortFromFirewall catches
            // it.
            INetFwOpenPorts oOpenedPorts = GetCurrentProfile().GloballyOpenPorts;

            // The entries are walked in a copy, since removing them changes the collection. A port's
            // TCP and UDP entries share its title, and both go at its first match.
            ArrayList lstEntries = new ArrayList();
            ArrayList lstRemovedPorts = new ArrayList();
            foreach (INetFwOpenPort entry in oOpenedPorts)
            {
                lstEntries.Add(entry);
            }

            foreach (INetFwOpenPort entry in lstEntries)
            {
                oFwOpenedPort = entry;
				// Case-insensitive title match. A port of 0 below means any port with this title.
				if(oFwOpenedPort.Name.ToLower() == strFirewallPortTitle.ToLower())
				{

					if(iPortNumber != 0)
					{
						if(!oFwOpenedPort.Port.Equals(iPortNumber))
						{
							continue;
						}
					}

					if(lstRemovedPorts.Contains(oFwOpenedPort.Port))
					{
						continue;
					}
					lstRemovedPorts.Add(oFwOpenedPort.Port);

					try
					{
						// A failure to remove the TCP entry is ignored. A failure to remove the
						// UDP entry ends the method with false.
						oOpenedPorts.Remove(oFwOpenedPort.Port , NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP);
					}
					catch(Exception ex)
					{
					}
					try
					{
						oOpenedPorts.Remove(oFwOpenedPort.Port , NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP);
					}
					catch(Exception ex)
					{
						return false;
					}
				}
            }
            return true;
        }
        /// <summary>
        /// Controlling authority to remove an open port from the firewall exception list. 
        /// </summary>
        /// <param name="strFirewallPortTitle">	- port title
        /// </param>
        /// <param name="iPortNumber">			- port number
        /// </param>
        /// <returns>			- True if success, false otherwise
        /// </returns>
        public static bool RemovePortFromFirewall(string strFirewallPortTitle, int iPortNumber = 0)
        {
            // Null, empty and whitespace-only titles are rejected.
            if(string.IsNullOrEmpty(strFirewallPortTitle) || strFirewallPortTitle.Trim().Length == 0)
            {
                return false;
            }
            // Negative ports are rejected. 0 is allowed and means "all ports with this title".
            if (0 > iPortNumber)
            {
                return false;
            }
            try
            {
                // Versions below 6, and 6.0, use the legacy INetFwMgr path. Later versions use
                // INetFwPolicy2. Windows 8.1 and later report 6.2 to apps without a compatibility
                // manifest, which still selects the newer path.
                if (System.Environment.OSVersion.Version.Major < 6 || 
					(6 == System.Environment.OSVersion.Version.Major && System.Environment.OSVersion.Version.Minor == 0))
                {
                    if (!RemovePortBeforeVista(strFirewallPortTitle, iPortNumber))
                    {
                        return false;
                    }
                }
                else if (!RemovePort(strFirewallPortTitle, iPortNumber))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Controlling authority to add an open port to the firewall exception list. 
        /// </summary>
        /// <param name="strFirewallPortTitle">	- port title
        /// </param>
        /// <param name="iPortNumber">			- port number
        /// </param>
        /// <returns>			- True if success, false otherwise
        /// </returns>
        public static bool AddPortToFirewall(string strFirewallPortTitle, int iPortNumber)
        {
            if(string.IsNullOrEmpty(strFirewallPortTitle) || strFirewallPortTitle.Trim().Length == 0)
            {
                return false;
            }
            // 0 is accepted here and passed through as the port number.
            if (0 > iPortNumber)
            {
                return false;
            }
            try
            {
                // The same version split as RemovePortFromFirewall, so adding and removing use the
                // same API.
                if (System.Environment.OSVersion.Version.Major < 6 || 
					(6 == System.Environment.OSVersion.Version.Major && System.Environment.OSVersion.Version.Minor == 0))
                {
                    if (!AddPortBeforeVista(strFirewallPortTitle, iPortNumber))
                    {
                        return false;
                    }
                }
                else if (!AddPort(strFirewallPortTitle, iPortNumber))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }
    }
}
