using System;


namespace IIoTEnablement
{
    /// <summary>
    /// Holds the GeneralSetting section; GetGeneralSetting fills requestTimeout and
    /// SetGeneralSetting saves it.
    /// </summary>
    public class GeneralSetting
    {
        public int requestTimeout;
    }

    public class Setting
    {

        /// <summary>
        /// A missing key or file reads as an empty string, which Convert.ToInt32 rejects with a
        /// FormatException, as it does any non-numeric text.
        /// </summary>
        public static int GetGeneralSetting(ref GeneralSetting generalSetting)
        {
            int rtnValue = 0;
            var setupIni = new SetupIni();
            string tempStr = string.Empty;

            tempStr = setupIni.IniReadValue("GeneralSetting", "RequestTimeout", "Setting.ini");
            // generalSetting must not be null, since only its field is assigned.
            generalSetting.requestTimeout = Convert.ToInt32(tempStr);

            return rtnValue;
        }

        /// <summary>
        /// Writes requestTimeout as decimal text under the section and key GetGeneralSetting reads,
        /// so the value round-trips.
        /// </summary>
        public static int SetGeneralSetting(GeneralSetting generalSetting)
        {
            int rtnValue = 0;

            var setupIni = new SetupIni();

            setupIni.IniWriteValue("GeneralSetting", "RequestTimeout", generalSetting.requestTimeout.ToString(), "Setting.ini");

            return rtnValue;

        }


        /// <summary>
        /// Reads the keys in the order shown; the first numeric key that is missing or not a number
        /// throws, leaving the fields before it already assigned.
        /// </summary>
        public static int GetBasicNetworkSetting(ref BasicNetworkSetting basicNetworkSetting)
        {
            int rtnValue = 0;
            var setupIni = new SetupIni();
            string tempStr = string.Empty;

            tempStr = setupIni.IniReadValue("BasicNetworkSetting", "ipAddressEnable", "Setting.ini");
            basicNetworkSetting.ipAddressEnable = Convert.ToInt32(tempStr);

            tempStr = setupIni.IniReadValue("BasicNetworkSetting", "startIPAddress", "Setting.ini");
            // Address-like values such as startIPAddress, netmask, gateway, subnet and the DNS
            // entries stay strings, so a missing key gives an empty string rather than an
            // exception.
            basicNetworkSetting.startIPAddress = tempStr;

            tempStr = setupIni.IniReadValue("BasicNetworkSetting", "step", "Setting.ini");
            basicNetworkSetting.step = Convert.ToInt32(tempStr);

            tempStr = setupIni.IniReadValue("BasicNetworkSetting", "netmaskEnable", "Setting.ini");
            basicNetworkSetting.netmaskEnable = Convert.ToInt32(tempStr);

            tempStr = setupIni.IniReadValue("BasicNetworkSetting", "netmask", "Setting.ini");
            basicNetworkSetting.netmask = tempStr;

            tempStr = setupIni.IniReadValue("BasicNetworkSetting", "gatewayEnable", "Setting.ini");
            basicNetworkSetting.gatewayEnable = Convert.ToInt32(tempStr);

            tempStr = setupIni.IniReadValue("BasicNetworkSetting", "gateway", "Setting.ini");
            basicNetworkSetting.gateway = tempStr;

            tempStr = setupIni.IniReadValue("BasicNetworkSetting", "subnetEnable", "Setting.ini");
            basicNetworkSetting.subnetEnable = Convert.ToInt32(tempStr);

            tempStr = setupIni.IniReadValue("BasicNetworkSetting", "subnet", "Setting.ini");
            basicNetworkSetting.subnet = tempStr;

            tempStr = setupIni.IniReadValue("BasicNetworkSetting", "dns1Enable", "Setting.ini");
            basicNetworkSetting.dns1Enable = Convert.ToInt32(tempStr);

            tempStr = setupIni.IniReadValue("BasicNetworkSetting", "dns1", "Setting.ini");
            basicNetworkSetting.dns1 = tempStr;

            tempStr = setupIni.IniReadValue("BasicNetworkSetting", "dns2Enable", "Setting.ini");
            basicNetworkSetting.dns2Enable = Convert.ToInt32(tempStr);

            tempStr = setupIni.IniReadValue("BasicNetworkSetting", "dns2", "Setting.ini");
            basicNetworkSetting.dns2 = tempStr;

            tempStr = setupIni.IniReadValue("BasicNetworkSetting", "gpsEnable", "Setting.ini");
            basicNetworkSetting.gpsEnable = Convert.ToInt32(tempStr);


            tempStr = setupIni.IniReadValue("BasicNetworkSetting", "latitude", "Setting.ini");           
            basicNetworkSetting.latitude = Convert.ToDouble(tempStr);


            tempStr = setupIni.IniReadValue("BasicNetworkSetting", "longtitude", "Setting.ini");
            basicNetworkSetting.longtitude = Convert.ToDouble(tempStr);


            return rtnValue;

        }

        /// <summary>
        /// Writes every field back under BasicNetworkSetting; ToString on a null string field
        /// throws before its key is written, after the earlier keys are already saved.
        /// </summary>
        public static int SetBasicNetworkSetting(BasicNetworkSetting basicNetworkSetting)
        {
            int rtnValue = 0;

            var setupIni = new SetupIni();

            setupIni.IniWriteValue("BasicNetworkSetting", "ipAddressEnable", basicNetworkSetting.ipAddressEnable.ToString(), "Setting.ini");
            setupIni.IniWriteValue("BasicNetworkSetting", "startIPAddress", basicNetworkSetting.startIPAddress.ToString(), "Setting.ini");
            setupIni.IniWriteValue("BasicNetworkSetting", "step", basicNetworkSetting.step.ToString(), "Setting.ini");
            setupIni.IniWriteValue("BasicNetworkSetting", "netmaskEnable", basicNetworkSetting.netmaskEnable.ToString(), "Setting.ini");
            setupIni.IniWriteValue("BasicNetworkSetting", "netmask", basicNetworkSetting.netmask.ToString(), "Setting.ini");
            setupIni.IniWriteValue("BasicNetworkSetting", "gatewayEnable", basicNetworkSetting.gatewayEnable.ToString(), "Setting.ini");
            setupIni.IniWriteValue("BasicNetworkSetting", "gateway", basicNetworkSetting.gateway.ToString(), "Setting.ini");
            setupIni.IniWriteValue("BasicNetworkSetting", "subnetEnable", basicNetworkSetting.subnetEnable.ToString(), "Setting.ini");
            setupIni.IniWriteValue("BasicNetworkSetting", "subnet", basicNetworkSetting.subnet.ToString(), "Setting.ini");
            setupIni.IniWriteValue("BasicNetworkSetting", "dns1Enable", basicNetworkSetting.dns1Enable.ToString(), "Setting.ini");
            setupIni.IniWriteValue("BasicNetworkSetting", "dns1", basicNetworkSetting.dns1.ToString(), "Setting.ini");
            setupIni.IniWriteValue("BasicNetworkSetting", "dns2Enable", basicNetworkSetting.dns2Enable.ToString(), "Setting.ini");
            setupIni.IniWriteValue("BasicNetworkSetting", "dns2", basicNetworkSetting.dns2.ToString(), "Setting.ini");
            setupIni.IniWriteValue("BasicNetworkSetting", "gpsEnable", basicNetworkSetting.gpsEnable.ToString(), "Setting.ini");
            // double.ToString also uses the current culture, matching the parse in
            // GetBasicNetworkSetting.
            setupIni.IniWriteValue("BasicNetworkSetting", "latitude", basicNetworkSetting.latitude.ToString(), "Setting.ini");
            setupIni.IniWriteValue("BasicNetworkSetting", "longtitude", basicNetworkSetting.longtitude.ToString(), "Setting.ini");
            
            return rtnValue;

        }

        /// <summary>
        /// ignoreSSLCertificateError is read as an int, so the ini holds a number such as 0 or 1
        /// rather than true or false; a missing key throws FormatException.
        /// </summary>
        public static int GetSecuritySetting(ref SecuritySetting securitySetting)
        {
            int rtnValue = 0;
            var setupIni = new SetupIni();
            string tempStr = string.Empty;

            tempStr = setupIni.IniReadValue("SecuritySetting", "ignoreSSLCertificateError", "Setting.ini");
            securitySetting.ignoreSSLCertificateError = Convert.ToInt32(tempStr);

            return rtnValue;

        }

        public static int SetSecuritySetting(SecuritySetting securitySetting)
        {
            int rtnValue = 0;

            var setupIni = new SetupIni();

            // Stores the int as decimal text, for example 1 as "1", which GetSecuritySetting
            // parses back.
            setupIni.IniWriteValue("SecuritySetting", "ignoreSSLCertificateError", securitySetting.ignoreSSLCertificateError.ToString(), "Setting.ini");

            return rtnValue;
        }

        /// <summary>
        /// Only brokerPort is parsed here, so it is the one key in this section whose absence
        /// throws; missing string keys come back empty.
        /// </summary>
        public static int GetRegistrationSetting(ref RegistrationSetting registrationSetting)
        {

            int rtnValue = 0;
            var setupIni = new SetupIni();
            string tempStr = string.Empty;

            tempStr = setupIni.IniReadValue("RegistrationSetting", "csHost", "Setting.ini");
            registrationSetting.csHost = tempStr;

            tempStr = setupIni.IniReadValue("RegistrationSetting", "apiToken", "Setting.ini");
            registrationSetting.apiToken = tempStr;


            tempStr = setupIni.IniReadValue("RegistrationSetting", "csBrokerHost", "Setting.ini");
            registrationSetting.csBrokerHost = tempStr;

            tempStr = setupIni.IniReadValue("RegistrationSetting", "brokerPort", "Setting.ini");
            registrationSetting.brokerPort = Convert.ToInt32(tempStr);


            tempStr = setupIni.IniReadValue("RegistrationSetting", "azureConnectionString", "Setting.ini");
            registrationSetting.azureConnectionString = tempStr;


            tempStr = setupIni.IniReadValue("RegistrationSetting", "awsHost", "Setting.ini");
            registrationSetting.awsHost = tempStr;

            tempStr = setupIni.IniReadValue("RegistrationSetting", "awsRootKeyPath", "Setting.ini");
            registrationSetting.awsRootKeyPath = tempStr;

            return rtnValue;

        }

        /// <summary>
        /// Writes the same seven keys GetRegistrationSetting reads; their order does not matter to
        /// the ini file, but any null string field throws at its ToString call after earlier keys
        /// are written.
        /// </summary>
        public static int SetRegistrationSetting(RegistrationSetting registrationSetting)
        {
            int rtnValue = 0;

            var setupIni = new SetupIni();

            setupIni.IniWriteValue("RegistrationSetting", "csHost", registrationSetting.csHost.ToString(), "Setting.ini");
            setupIni.IniWriteValue("RegistrationSetting", "brokerPort", registrationSetting.brokerPort.ToString(), "Setting.ini");
            setupIni.IniWriteValue("RegistrationSetting", "apiToken", registrationSetting.apiToken.ToString(), "Setting.ini");
            setupIni.IniWriteValue("RegistrationSetting", "csBrokerHost", registrationSetting.csBrokerHost.ToString(), "Setting.ini");
            setupIni.IniWriteValue("RegistrationSetting", "azureConnectionString", registrationSetting.azureConnectionString.ToString(), "Setting.ini");
            setupIni.IniWriteValue("RegistrationSetting", "awsHost", registrationSetting.awsHost.ToString(), "Setting.ini");
            setupIni.IniWriteValue("RegistrationSetting", "awsRootKeyPath", registrationSetting.awsRootKeyPath.ToString(), "Setting.ini");

            return rtnValue;
        }
    }

    
    
}
