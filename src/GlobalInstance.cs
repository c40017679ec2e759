using System;
using System.Xml;
using System.Configuration;
using SYSPROWCFServicesClientLibrary40;

namespace MelraVio
{
    /// <summary>
    /// Puts three SYSPRO connection modes behind one API: Encore, Reporting Services and WCF.
    /// Construction fixes InfrastructureInUse and creates only the matching client field; the other
    /// two stay null, so every method must branch on that same value. UserId stays null until
    /// SetOperatorDetails logs on in Encore or WCF mode.
    /// </summary>
    public class GlobalInstance : IDisposable
    {
        /// <summary>
        /// Variable refrences the internal mode that SYSPROInstance Librray uses
        /// </summary>
        private ActualInfrastructure InfrastructureInUse;

        /// <summary>
        /// Internal reference to the Encore Instance
        /// </summary>
        private SYSPROEncoreInstance encoreInstance;

        /// <summary>
        /// Internal reference to the SYSPROInstance
        /// </summary>
        private SYSPROInstance sysproInstance;

        /// <summary>
        /// Internal reference to the SYSPROWCFServicesClientLibrary40.SYSPROInstance
        /// </summary>
        private SYSPROWCFServicesPrimitiveClient wcfInstance;

        #region Public Properties

        /// <summary>
        /// Set this property to True if you want the CLR to throw exceptions if the WCF Service returns a SOAP Fault.
        /// </summary>
        public bool ThrowExceptions
        {
            // This property is write-only. It forwards the flag to whichever client the current
            // mode uses; if no branch matches, the value is dropped.
            set
            {
                //If Encore Mode Set Throw Exception Flag
                if (InfrastructureInUse == ActualInfrastructure.Encore)
                {
                    this.encoreInstance.ThrowExceptions = value;
                }
                else if (InfrastructureInUse == ActualInfrastructure.ReportingServices)
                {
                    this.sysproInstance.ThrowExceptions = value;
                }
                else if (InfrastructureInUse == ActualInfrastructure.WCF)
                {
                    this.wcfInstance.ThrowExceptions = value;
                }//Endif
            }
        }

        #endregion

        #region Local Members

        /// <summary>
        /// Internal Reference to the requested workflow infrastructure mode
        /// </summary>
        private SYSPROInfrastructure InfrastructureSelected;

        /// <summary>
        /// SYSPRO Operator Network Username
        /// </summary>
        private string NetworkUserName;

        /// <summary>
        /// SYSPRO Operator Password
        /// </summary>
        private string Password;

        /// <summary>
        /// SYSPRO Operator's Company Code
        /// </summary>
        private string CompanyCode;

        /// <summary>
        /// SYSPRO Operator Company Password
        /// </summary>
        private string CompanyPassword;
        /// <summary>
        /// Encore Language Code
        /// </summary>
        private string LanguageCode;

        /// <summary>
        /// Encore Log Level
        /// </summary>
        private string LogLevel;

        /// <summary>
        /// Encore Instance
        /// </summary>
        private string EncoreInstance;

        /// <summary>
        /// Encore Session XmlIn
        /// </summary>
        private string XmlIn;

        /// <summary>
        /// Returned SYSPRO User ID from SYSPROPrimaryServices.LogonPrimaryServices,
        /// or returned Encore User ID from ENCORE COM Components CreateUser.Logon.
        /// </summary>
        private string UserId;

        /// <summary>
        /// Encore/Workflow Product for Logon
        /// </summary>
        private string Product;

        /// <summary>
        /// Encore/Workflow Token for Logon
        /// </summary>
        private string Token;
        
        #endregion

        #region Constructors

        /// <summary>
        /// This constructor will run workflow based on config settings
        /// </summary>
        /// <param name="BaseDir">The BaseDir of the SYSPRO Instance</param>
        /// <param name="Product">Encore/Workflow Product for Logon</param>
        /// <param name="Token">Encore/Workflow Token for Logon</param>
        public GlobalInstance(string BaseDir, string Product, string Token)
        {
            try
            {
                // This records only the requested mode. The mode actually used is decided by
                // SetupWorkflowInfrastructure from the config settings.
                this.InfrastructureSelected = SYSPROInfrastructure.Workflow;
                //Set main paramters
                this.Product = Product;
                this.Token = Token;
                //Format the BaseDir
                if (!string.IsNullOrEmpty(BaseDir) && BaseDir.Length > 1) { BaseDir = BaseDir.ToUpper().Replace("INSTANCE", ""); }
                //Get Workflow Config in the constructor
                SetupWorkflowInfrastructure(BaseDir);
            }
            catch (Exception ex)
            {
                //Pass the exception out to the caller
                throw ex;
            }
        }

        /// <summary>
        /// This constructor will run as Reporting Services
        /// </summary>
        /// <param name="BaseDir">The BaseDir of the SYSPRO Instance</param>
        /// <param name="Impwrk"><impwrk>The implementation Parameter of the SYSPRO.INI File</impwrk></param>
        /// <param name="Impact"><impact>The implementation Parameter of the SYSPRO.INI File</impact></param>
        /// <param name="Port">The SYSPRO Port to be used default port is 2005</param>
        /// <param name="Ip">The SYSPRO IP defined for the SYSPRO port (Defult is 127.0.0.1)</param>
        /// <param name="Host">The SYSPRO Host to be used (Default is Localhost)</param>
        /// <param name="Product">Encore/Workflow Product for Logon</param>
        /// <param name="Token">Encore/Workflow Token for Logon</param>
        public GlobalInstance(string BaseDir, string Impwrk, string Impact, string Port, string Ip, string Host, string Product, string Token)
        {
            try
            {
                this.InfrastructureSelected = SYSPROInfrastructure.ReportingServices;
                InfrastructureInUse = ActualInfrastructure.ReportingServices;
                //Set main paramters
                this.Product = Product;
                this.Token = Token;
                //Format the BaseDir
                if (!string.IsNullOrEmpty(BaseDir) && BaseDir.Length > 1) { BaseDir = BaseDir.ToUpper().Replace("INSTANCE", ""); }
                //Create instance
                sysproInstance = new SYSPROInstance(BaseDir, Impwrk, Impact, Port, Ip, Host);
            }
            catch (Exception ex)
            {
                //Pass the exception out to the caller
                throw ex;
            }
        }

        /// <summary>
        /// This constructor will force to to remain in Encore Mode
        /// </summary>
        /// <param name="LanguageCode">Language Code for the Encore Instance</param>
        /// <param name="LogLevel">Log Level for the Encore Instance</param>
        /// <param name="EncoreInstance">Encore Instance</param>
        /// <param name="XmlIn">XmlIn String of "<Logon><LanguageCode>ENGLISH</LanguageCode></Logon>"</param>
        public GlobalInstance(string LanguageCode, string LogLevel, string EncoreInstance, string XmlIn)
        {
            try
            {
                this.InfrastructureSelected = SYSPROInfrastructure.Encore;
                InfrastructureInUse = ActualInfrastructure.Encore;
                //Set main paramters
                this.LanguageCode = LanguageCode;
                this.LogLevel = LogLevel;
                this.EncoreInstance = EncoreInstance;
                this.XmlIn = XmlIn;
                //Create instance
                encoreInstance = new SYSPROEncoreInstance();
            }
            catch (Exception ex)
            {
                //Pass the exception out to the caller
                throw ex;
            }
        }

        /// <summary>
        /// Sets up the SYSPRO Instance based on the config values, also checks for the Encore Flag
        /// </summary>
        /// <param name="BaseDir">The BaseDir of the SYSPRO Instance</param>
        private void SetupWorkflowInfrastructure(string BaseDir)
        {
            try
            {
                string ip   = ConfigurationManager.AppSettings["ip"];
                string host = ConfigurationManager.AppSettings["host"];
                // Workflow mode choice: a non-empty "usewcf" setting always wins. Otherwise Encore
                // is used only when both "ip" and "host" are empty, and Reporting Services when
                // either one is set. A missing appSettings key reads as null and counts as empty.
                string wcfAddress = ConfigurationManager.AppSettings["usewcf"];
                //Workflow Mode -> WCF Mode
                if (!string.IsNullOrEmpty(wcfAddress))
                {
                    //Set to use WCF Service
                    InfrastructureInUse = ActualInfrastructure.WCF;
                    //Set the params
                    XmlIn = "<Logon><DisconnectSQLPostLogon>Y</DisconnectSQLPostLogon>" +
                            "<Product>" + Product + "</Product><Token>" + Token + "</Token></Logon>";
                    // The formatted BaseDir is passed to Logon as the instance name.
                    EncoreInstance = BaseDir; 
                    
                    SYSPROWCFBinding binding;
                    if (wcfAddress.StartsWith("net.pipe://"))
                    {
                        binding = SYSPROWCFBinding.NamedPipe;
                    }
                    else if (wcfAddress.StartsWith("net.tcp://"))
                    {
                        binding = SYSPROWCFBinding.TCP;
                    }
                    else if (wcfAddress.StartsWith("http://"))
                    {
                        binding = SYSPROWCFBinding.WSHttp;
                    }
                    else if (wcfAddress.StartsWith("https://"))
                    {
                        binding = SYSPROWCFBinding.Secure;
                    }
                    else
                    {
                        binding = SYSPROWCFBinding.TCP;
                    }//Endif
                    //Create instance using the wcf connection
                    wcfInstance = new SYSPROWCFServicesClientLibrary40.SYSPROWCFServicesPrimitiveClient(wcfAddress, binding);
                }
                //Encore Mode
                else if (string.IsNullOrEmpty(ip) && string.IsNullOrEmpty(host))
                {
                    //Set to use encore services
                    InfrastructureInUse = ActualInfrastructure.Encore;
                    //Set the params
                    XmlIn = "<Logon><DisconnectSQLPostLogon>Y</DisconnectSQLPostLogon>" +
                            "<Product>" + Product + "</Product><Token>" + Token + "</Token></Logon>";
                    EncoreInstance = BaseDir;
                    encoreInstance = new SYSPROEncoreInstance();
                }
                else
                {
                    //Set to use RS Services SYSPROPrimativeServices
                    InfrastructureInUse = ActualInfrastructure.ReportingServices;
                    //Create instance
                    sysproInstance = new SYSPROInstance(BaseDir, ConfigurationManager.AppSettings["impwrk"], ConfigurationManager.AppSettings["impact"],
                                                        ConfigurationManager.AppSettings["port"], ip, host);                    
                }
            }
            catch (Exception ex)
            {
                //Pass the exception out to the caller
                throw ex;
            }
        }

        #endregion

        #region Class Members
        
        /// <summary>
        /// Call this method to set your operator details that will be used for the duration of the class.  This method will automatically log in to SYSPRO.
        /// </summary>
        /// <param name="OperatorCode"><OperatorCode>The SYSPRO Operator Code if NetworkUserName is blank this Operator Code will be used as the NetworkUserName</OperatorCode></param>
        /// <param name="NetworkUserName"><NetworkUserName>The SYSPRO Operator Network username</NetworkUserName></param>
        /// <param name="Password"><Password>The SYSPRO Operator Passowrd</Password></param>
        /// <param name="CompanyCode"><CompanyCode>The SYSPRO Operator's Company Code</CompanyCode></param>
        /// <param name="CompanyPassword"><CompanyPassword>The SYSPRO Operator's Company Password</CompanyPassword></param>
        public void SetOperatorDetails(string OperatorCode, string NetworkUserName, string Password, string CompanyCode, string CompanyPassword)
        {
            try
            {
                //Set the network username
                if (string.IsNullOrEmpty(NetworkUserName))
                {
                    // A null or empty network user name falls back to the operator code. For
                    // example, operator "ADMIN" with "" logs on as "ADMIN".
                    this.NetworkUserName = OperatorCode;
                }
                else
                {
                    this.NetworkUserName = NetworkUserName;
                }//Endif
                this.Password = Password;
                this.CompanyCode = CompanyCode;
                this.CompanyPassword = CompanyPassword;
                //Reporting Services Mode -> Seed userid with null
                if (InfrastructureInUse == ActualInfrastructure.ReportingServices)
                {
                    //Set the Operator Details - Always throw exceptions
                    sysproInstance.SetOperatorDetails(OperatorCode, NetworkUserName, Password, CompanyCode, CompanyPassword, Product, Token);
                }
                //Encore Mode -> Authenticate Logon by Getting User ID
                else if (InfrastructureInUse == ActualInfrastructure.Encore)
                {
                    //Encore Login bypsses System Activity Monitor (SAM)
                    UserId = encoreInstance.Logon(this.NetworkUserName, this.Password, this.CompanyCode, this.CompanyPassword, LanguageCode, LogLevel, EncoreInstance, XmlIn);
                }
                //WCF Mode -> Authenticate Logon by Getting User ID
                else if (InfrastructureInUse == ActualInfrastructure.WCF)
                {
                    //WCF Login connect to the system activity monitor (SAM)
                    UserId = wcfInstance.Logon(this.NetworkUserName, this.Password, this.CompanyCode, this.CompanyPassword, LanguageCode, LogLevel, EncoreInstance, XmlIn);
                }
            }
            catch (Exception ex)
            {
                //Pass the exception out to the caller
                throw ex;
            }
        }

        /// <summary>
        /// Query BO
        /// </summary>
        /// <param name="BusinessObject">The Business Object (BO) name to query</param>
        /// <param name="XmlIn">The Xml Filter to be used for querying the Business Object</param>
        /// <returns>Returns an XML string of the query output</returns>
        public string Query(string BusinessObject, string XmlIn)
        {
            try
            {
                //Encore Mode -> Query By Encore 
                if (InfrastructureInUse == ActualInfrastructure.Encore)
                {
                    return encoreInstance.QueryQuery(UserId, BusinessObject, XmlIn);
                }
                //Reporting Services Mode
                else if (InfrastructureInUse == ActualInfrastructure.ReportingServices)
                {
                    return sysproInstance.CallBusinessObjectQuery(BusinessObject, XmlIn, CompanyCode);
                }
                //WCF Mode
                else
                {
                    // Any mode other than Encore or Reporting Services is treated as WCF here.
                    return wcfInstance.QueryQuery(UserId, BusinessObject, XmlIn);
                }
            }
            catch (Exception ex)
            {
                //Pass the exception out to the caller
                throw ex;
            }
        }

        /// <summary>
        /// Post BO
        /// </summary>
        /// <param name="BusinessObject">The Business Object (BO) to use</param>
        /// <param name="XmlIn">The actual XML to pass to the BO</param>
        /// <param name="XmlParameters">The XMLParameters that affects the way the BO runs</param>
        /// <returns>Returns an XML string based on the result of the BO request</returns>
        public string Post(string BusinessObject, string XmlParameters, string XmlIn)
        {
            try
            {
                //Encore Mode -> Post By Encore
                if (InfrastructureInUse == ActualInfrastructure.Encore)
                {
                    return encoreInstance.TransactionPost(UserId, BusinessObject, XmlParameters, XmlIn);
                }
                //Reporting Services Mode
                else if (InfrastructureInUse == ActualInfrastructure.ReportingServices)
                {
                    // The Reporting Services call takes XmlIn before XmlParameters, the reverse of
                    // this method's parameter order.
                    return sysproInstance.CallBusinessObjectPost(BusinessObject, XmlIn, XmlParameters, CompanyCode);
                }
                //WCF Mode
                else
                {
                    return wcfInstance.TransactionPost(UserId, BusinessObject, XmlParameters, XmlIn);
                }
            }
            catch (Exception ex)
            {
                //Pass the exception out to the caller
                throw ex;
            }
        }
        
        /// <summary>
        /// Post BO and returns a byte array as the XML output
        /// </summary>
        /// <param name="BusinessObject">The Business Object (BO) to use</param>
        /// <param name="XmlIn">The actual XML to pass to the BO</param>
        /// <param name="XmlParameters">The XMLParameters that affects the way the BO runs</param>
        /// <returns>Returns a byte array of the result of the BO request</returns>
        public string PostW_Byte(string BusinessObject, string XmlParameters, byte[] XmlIn)
        {
            try
            {
                //Encore Mode -> Post By Encore
                if (InfrastructureInUse == ActualInfrastructure.Encore)
                {
                    return encoreInstance.TransactionPostW_Byte(UserId, BusinessObject, XmlParameters, XmlIn);
                }
                //Reporting Services Mode
                else if (InfrastructureInUse == ActualInfrastructure.ReportingServices)
                {
                    // The byte-array input variants have no Reporting Services branch, so this
                    // mode always throws. The catch below rethrows the exception.
                    throw new Exception("PostW_Byte is not supported when running the SYSPRO WCF Service in Reporting Services Mode.");
                }
                //WCF Mode
                else
                {
                    return wcfInstance.TransactionPostW_Byte(UserId, BusinessObject, XmlParameters, XmlIn);
                }
            }
            catch (Exception ex)
            {
                //Pass the exception out to the caller
                throw ex;
            }
        }

        /// <summary>
        /// Post BO and returns a byte array as the XML output
        /// </summary>
        /// <param name="BusinessObject">The Business Object (BO) to use</param>
        /// <param name="XmlIn">The actual XML to pass to the BO</param>
        /// <param name="XmlParameters">The XMLParameters that affects the way the BO runs</param>
        /// <returns>Returns a byte array of the result of the BO request</returns>
        public byte[] PostW(string BusinessObject, string XmlParameters, string XmlIn)
        {
            try
            {
                //Encore Mode -> Post By Encore
                if (InfrastructureInUse == ActualInfrastructure.Encore)
                {
                    return encoreInstance.TransactionPostW(UserId, BusinessObject, XmlParameters, XmlIn);
                }
                //Reporting Services Mode
                else if (InfrastructureInUse == ActualInfrastructure.ReportingServices)
                {
                    // Reporting Services returns a string, which is encoded as UTF-8 to fit the
                    // byte[] return type.
                    return System.Text.Encoding.UTF8.GetBytes(sysproInstance.CallBusinessObjectPost(BusinessObject, XmlIn, XmlParameters, CompanyCode));
                }
                //WCF Mode
                else
                {
                    return wcfInstance.TransactionPostW(UserId, BusinessObject, XmlParameters, XmlIn);
                }
            }
            catch (Exception ex)
            {
                //Pass the exception out to the caller
                throw ex;
            }
        }

        /// <summary>
        /// Build BO
        /// </summary>
        /// <param name="BusinessObject">The Business Object (BO) to use</param>
        /// <param name="XmlIn">The actual XML to pass to the BO</param>
        /// <returns>Returns an XML string based on the result of the BO request</returns>
        public string Build(string BusinessObject, string XmlIn)
        {
            try
            {
                //Encore Mode -> Post By Encore
                if (InfrastructureInUse == ActualInfrastructure.Encore)
                {
                    return encoreInstance.TransactionBuild(UserId, BusinessObject, XmlIn);
                }
                //Reporting Services Mode
                else if (InfrastructureInUse == ActualInfrastructure.ReportingServices)
                {
                    return sysproInstance.CallBusinessObjectBuild(BusinessObject, XmlIn, CompanyCode);
                }
                //WCF Mode
                else
                {
                    return wcfInstance.TransactionBuild(UserId, BusinessObject, XmlIn);
                }
            }
            catch (Exception ex)
            {
                //Pass the exception out to the caller
                throw ex;
            }
        }

        /// <summary>
        /// Update BO
        /// </summary>
        /// <param name="BusinessObject">The Business Object (BO) to use</param>
        /// <param name="XmlIn">The actual XML to pass to the BO</param>
        /// <param name="XmlParameters">The XMLParameters that affects the way the BO runs</param>
        /// <returns>Returns an XML string based on the result of the BO request</returns>
        public string Update(string BusinessObject, string XmlParameters, string XmlIn)
        {
            try
            {
                //Encore Mode -> Post By Encore
                if (InfrastructureInUse == ActualInfrastructure.Encore)
                {
                    return encoreInstance.SetupUpdate(UserId, BusinessObject, XmlParameters, XmlIn);
                }
                //Reporting Services Mode
                else if (InfrastructureInUse == ActualInfrastructure.ReportingServices)
                {
                    return sysproInstance.CallBusinessObjectUpdate(BusinessObject, XmlIn, XmlParameters, CompanyCode);
                }
                //WCF Mode
                else
                {
                    return wcfInstance.SetupUpdate(UserId, BusinessObject, XmlParameters, XmlIn);
                }
            }
            catch (Exception ex)
            {
                //Pass the exception out to the caller
                throw ex;
            }
        }
        
        /// <summary>
        /// Add BO
        /// </summary>
        /// <param name="BusinessObject">The Business Object (BO) to use</param>
        /// <param name="XmlIn">The actual XML to pass to the BO</param>
        /// <param name="XmlParameters">The XMLParameters that affects the way the BO runs</param>
        /// <returns>Returns an XML string based on the result of the BO request</returns>
        public string Add(string BusinessObject, string XmlParameters, string XmlIn)
        {
            try
            {
                //Encore Mode -> Post By Encore
                if (InfrastructureInUse == ActualInfrastructure.Encore)
                {
                    return encoreInstance.SetupAdd(UserId, BusinessObject, XmlParameters, XmlIn);
                }
                //Reporting Services Mode
                else if (InfrastructureInUse == ActualInfrastructure.ReportingServices)
                {
                    return sysproInstance.CallBusinessObjectAdd(BusinessObject, XmlIn, XmlParameters, CompanyCode);
                }
                //WCF Mode
                else
                {
                    return wcfInstance.SetupAdd(UserId, BusinessObject, XmlParameters, XmlIn);
                }
            }
            catch (Exception ex)
            {
                //Pass the exception out to the caller
                throw ex;
            }
        }

        /// <summary>
        /// Update BO using a byte array input to pass the XML in
        /// </summary>
        /// <param name="BusinessObject">The Business Object (BO) to use</param>
        /// <param name="XmlIn">The actual XML to pass to the BO in a byte array format</param>
        /// <param name="XmlParameters">The XMLParameters that affects the way the BO runs</param>
        /// <returns>Returns an XML string based on the result of the BO request</returns>
        public string UpdateW(string BusinessObject, string XmlParameters, byte[] XmlIn)
        {
            try
            {
                //Encore Mode -> Post By Encore
                if (InfrastructureInUse == ActualInfrastructure.Encore)
                {
                    return encoreInstance.SetupUpdateW(UserId, BusinessObject, XmlParameters, XmlIn);
                }
                //Reporting Services Mode
                else if (InfrastructureInUse == ActualInfrastructure.ReportingServices)
                {
                    throw new Exception("UpdateW is not supported when running the SYSPRO WCF Service in Reporting Services Mode.");
                }
                //WCF Mode
                else
                {
                    return wcfInstance.SetupUpdateW(UserId, BusinessObject, XmlParameters, XmlIn);
                }
            }
            catch (Exception ex)
            {
                //Pass the exception out to the caller
                throw ex;
            }
        }
        
        /// <summary>
        /// Add BO using a byte array input to pass the XML in
        /// </summary>
        /// <param name="BusinessObject">The Business Object (BO) to use</param>
        /// <param name="XmlIn">The actual XML to pass to the BO in a byte array format</param>
        /// <param name="XmlParameters">The XMLParameters that affects the way the BO runs</param>
        /// <returns>Returns an XML string based on the result of the BO request</returns>
        public string AddW(string BusinessObject, string XmlParameters, byte[] XmlIn)
        {
            try
            {
                //Encore Mode -> Post By Encore
                if (InfrastructureInUse == ActualInfrastructure.Encore)
                {
                    return encoreInstance.SetupAddW(UserId, BusinessObject, XmlParameters, XmlIn);
                }
                //Reporting Services Mode
                else if (InfrastructureInUse == ActualInfrastructure.ReportingServices)
                {
                    throw new Exception("AddW is not supported when running the SYSPRO WCF Service in Reporting Services Mode.");
                }
                //WCF Mode
                else
                {
                    return wcfInstance.SetupAddW(UserId, BusinessObject, XmlParameters, XmlIn);
                }
            }
            catch (Exception ex)
            {
                //Pass the exception out to the caller
                throw ex;
            }
        }

        /// <summary>
        /// Delete BO
        /// </summary>
        /// <param name="BusinessObject">The Business Object (BO) to use</param>
        /// <param name="XmlIn">The actual XML to pass to the BO</param>
        /// <param name="XmlParameters">The XMLParameters that affects the way the BO runs</param>
        /// <returns>Returns an XML string based on the result of the BO request</returns>
        public string Delete(string BusinessObject, string XmlParameters, string XmlIn)
        {
            try
            {
                //Encore Mode -> Post By Encore
                if (InfrastructureInUse == ActualInfrastructure.Encore)
                {
                    return encoreInstance.SetupDelete(UserId, BusinessObject, XmlParameters, XmlIn);
                }
                //Reporting Services Mode
                else if (InfrastructureInUse == ActualInfrastructure.ReportingServices)
                {
                    return sysproInstance.CallBusinessObjectDelete(BusinessObject, XmlIn, XmlParameters, CompanyCode);
                }
                //WCF Mode
                else
                {
                    return wcfInstance.SetupDelete(UserId, BusinessObject, XmlParameters, XmlIn);
                }
            }
            catch (Exception ex)
            {
                //Pass the exception out to the caller
                throw ex;
            }
        }

        /// <summary>
        /// Query BO that creates a file on the client machine of the result
        /// </summary>
        /// <param name="BusinessObject">The Business Object (BO) name to query</param>
        /// <param name="XmlIn">The Xml Filter to be used for querying the Business Object</param>
        /// <param name="FullPathToLocalFile">The actual file location to write the byte[] result out to</param>
        /// <returns>Returns a string 'Done' if it had completed successfully</returns>
        public string QueryFileToClient(string BusinessObject, string XmlIn, string FullPathToLocalFile)
        {
            try
            {
                //Encore Mode -> Query By Encore Then write to the client (as this is local anyway)
                if (InfrastructureInUse == ActualInfrastructure.Encore)
                {
                    System.IO.File.WriteAllBytes(FullPathToLocalFile, encoreInstance.QueryQueryW(UserId, BusinessObject, XmlIn));
                    // WriteAllBytes creates the file or overwrites an existing one, then the
                    // literal "Done" is returned.
                    return "Done";
                }
                //Reporting Services Mode
                else if (InfrastructureInUse == ActualInfrastructure.ReportingServices)
                {
                    return sysproInstance.CallBusinessObjectQueryFileToClient(BusinessObject, XmlIn, FullPathToLocalFile, CompanyCode);
                }
                //WCF Mode -> Query By WCF Then write to the client (as this is local anyway)
                else
                {
                    System.IO.File.WriteAllBytes(FullPathToLocalFile, wcfInstance.QueryQueryW(UserId, BusinessObject, XmlIn));
                    return "Done";
                }
            }
            catch (Exception ex)
            {
                //Pass the exception out to the caller
                throw ex;
            }
        }

        /// <summary>
        /// Post BO that creates a file on the server machine of the result
        /// </summary>
        /// <param name="BusinessObject">The Business Object (BO) to use</param>
        /// <param name="XmlIn">The actual XML to pass to the BO</param>
        /// <param name="FullPathToLocalFile">The actual file to open to read from and pass to the BO</param>
        /// <returns>Returns a string 'Done' if it had completed successfully</returns>
        public string PostFileToServer(string BusinessObject, string XmlIn, string FullPathToLocalFile)
        {
            try
            {
                //Encore Mode -> Post by Encore
                if (InfrastructureInUse == ActualInfrastructure.Encore)
                {
                    // The caller's XmlIn fills the XmlParameters position. The file, read whole as
                    // text, is the document posted. The reply is discarded and "Done" is returned.
                    encoreInstance.TransactionPostW(UserId, BusinessObject, XmlIn, System.IO.File.ReadAllText(FullPathToLocalFile));
                    return "Done";
                }
                //Reporting Services Mode
                else if (InfrastructureInUse == ActualInfrastructure.ReportingServices)
                {
                    return sysproInstance.CallBusinessObjectPostFileToServer(BusinessObject, XmlIn, FullPathToLocalFile, CompanyCode);
                }
                //WCF Mode -> Post by WCF
                else
                {
                    wcfInstance.TransactionPostW(UserId, BusinessObject, XmlIn, System.IO.File.ReadAllText(FullPathToLocalFile));
                    return "Done";
                }
            }
            catch (Exception ex)
            {
                //Pass the exception out to the caller
                throw ex;
            }
        }

        /// <summary>
        /// Add BO that creates a file on the server machine of the result
        /// </summary>
        /// <param name="BusinessObject">The Business Object (BO) to use</param>
        /// <param name="XmlIn">The actual XML to pass to the BO</param>
        /// <param name="FullPathToLocalFile">The actual file to open to read from and pass to the BO</param>
        /// <returns>Returns a string 'Done' if it had completed successfully</returns>
        public string SetupAddFileToServer(string BusinessObject, string XmlIn, string FullPathToLocalFile)
        {
            try
            {
                //Encore Mode -> Add by Encore
                if (InfrastructureInUse == ActualInfrastructure.Encore)
                {
                    // Encore and WCF receive the file as raw bytes, while Reporting Services below
                    // receives it read as text. In every branch the caller's XmlIn fills the
                    // parameters position.
                    return encoreInstance.SetupAddW(UserId, BusinessObject, XmlIn, System.IO.File.ReadAllBytes(FullPathToLocalFile));
                }
                //Reporting Services Mode
                else if (InfrastructureInUse == ActualInfrastructure.ReportingServices)
                {
                    return sysproInstance.CallBusinessObjectAdd(BusinessObject, System.IO.File.ReadAllText(FullPathToLocalFile), XmlIn, CompanyCode);
                }
                //WCF Mode -> Add by WCF
                else
                {
                    return wcfInstance.SetupAddW(UserId, BusinessObject, XmlIn, System.IO.File.ReadAllBytes(FullPathToLocalFile));
                }
            }
            catch (Exception ex)
            {
                //Pass the exception out to the caller
                throw ex;
            }
        }
        
        /// <summary>
        /// Get the translated SYSPRO Message Key, used in exception handling for better reporting to the customer
        /// </summary>
        /// <param name="MessageNumber">The SYSPRO Message Key</param>
        /// <returns>Returns the translated SYSPRO Message Key</returns>
        public string GetTranslatedMessage(string MessageNumber)
        {
            try
            {
                //Format Xml
                string XmlIn = string.Format("<Query><ErrorMessage><ErrorCode>{0}</ErrorCode></ErrorMessage></Query>", MessageNumber);
                //Create a new XmlDocument
                XmlDocument xmlResult = new XmlDocument();
                //Load the return into the XmlDocument
                xmlResult.LoadXml(this.Query("COMQER", XmlIn));
                //Select Node and check if has Xml
                if (xmlResult.SelectSingleNode("//TranslatedMessages/MessageDetails/TranslatedMessage") != null)
                {
                    //Return the result of the xml
                    return xmlResult.SelectSingleNode("//TranslatedMessages/MessageDetails/TranslatedMessage").InnerText;
                }
                else
                {
                    //Otherwise return empty
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                //Otherwise pass up to developer
                throw ex;
            }
        }

        /// <summary>
        /// Gets the tranaslated SYSPRO Message Key and replaces the X Parameter in the message with Parameter1 value
        /// </summary>
        /// <param name="MessageNumber">SYSPRO Message Key</param>
        /// <param name="Parameter1">Used to replace instance of [X] in the translated Message</param>
        /// <returns>Returns the translated SYSPRO Message Key</returns>
        public string GetTranslatedMessage(string MessageNumber, string Parameter1)
        {
            try
            {
                //Format Xml
                string XmlIn = string.Format("<Query><ErrorMessage><ErrorCode>{0}</ErrorCode><Parameter1><![CDATA[{1}]]></Parameter1></ErrorMessage></Query>", MessageNumber, Parameter1);
                //Create a new XmlDocument
                XmlDocument xmlResult = new XmlDocument();
                //Load the return into the XmlDocument
                xmlResult.LoadXml(this.Query("COMQER", XmlIn));
                //Select Node and check if has Xml
                if (xmlResult.SelectSingleNode("//TranslatedMessages/MessageDetails/TranslatedMessage") != null)
                {
                    //Return the result of the xml
                    return xmlResult.SelectSingleNode("//TranslatedMessages/MessageDetails/TranslatedMessage").InnerText;
                }
                else
                {
                    //Otherwise return empty
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                //Otherwise pass up to developer
                throw ex;
            }
        }

        /// <summary>
        /// Gets the tranaslated SYSPRO Message Key and replaces the X, Y Parameter in the message with Parameter1 and Parameter2 values
        /// </summary>
        /// <param name="MessageNumber">SYSPRO Message Key</param>
        /// <param name="Parameter1">Value to use for [X] in the translated Message</param>
        /// <param name="Parameter2">Value to use for [Y] in the translated Message</param>
        /// <returns>Returns the translated SYSPRO Message Key</returns>
        public string GetTranslatedMessage(string MessageNumber, string Parameter1, string Parameter2)
        {
            try
            {
                //Format Xml
                string XmlIn = string.Format("<Query><ErrorMessage><ErrorCode>{0}</ErrorCode><Parameter1><![CDATA[{1}]]></Parameter1><Parameter2><![CDATA[{2}]]></Parameter2></ErrorMessage></Query>", MessageNumber, Parameter1, Parameter2);
                //Create a new XmlDocument
                XmlDocument xmlResult = new XmlDocument();
                //Load the return into the XmlDocument
                xmlResult.LoadXml(this.Query("COMQER", XmlIn));
                //Select Node and check if has Xml
                if (xmlResult.SelectSingleNode("//TranslatedMessages/MessageDetails/TranslatedMessage") != null)
                {
                    //Return the result of the xml
                    return xmlResult.SelectSingleNode("//TranslatedMessages/MessageDetails/TranslatedMessage").InnerText;
                }
                else
                {
                    //Otherwise return empty
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                //Otherwise pass up to developer
                throw ex;
            }
        }
        
        #endregion

        #region Dispose Memory

        /// <summary>
        /// This will logoff the user based on the SYSPRO Generated UserID (The ID assigned to the key in the SYSPROCache Directory).
        /// This will call all Dispose functions to close any open handles and stop any errors due to locking.
        /// </summary>
        public void Dispose()
        {
            // Encore and WCF log off with the UserId from SetOperatorDetails; Reporting Services
            // disposes its instance instead. Each branch then clears its client field, so the
            // object cannot be used for further calls.
            try
            {
                //Encore Mode
                if (InfrastructureInUse == ActualInfrastructure.Encore)
                {
                    encoreInstance.Logoff(UserId);
                    encoreInstance = null;
                }
                //Reporting Services Mode
                else if (InfrastructureInUse == ActualInfrastructure.ReportingServices)
                {
                    sysproInstance.DisposeSYSPROInstance();
                    sysproInstance = null;
                }
                //WCF Mode
                else
                {
                    wcfInstance.Logoff(UserId);
                    wcfInstance = null;
                }//Endif
            }
            catch (Exception ex)
            {
                //Pass the exception out to the caller
                throw ex;
            }
        }

        #endregion
    }
}
