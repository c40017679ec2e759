/*
 * Opens a session on a sysproreportingservices object, sends business-object requests to it as XML
 * and returns the XML replies. The constructors or SetSessionParameters turn the given base
 * directory into a registry index, store the connection settings and call CreateNewSession, which
 * sends the InitializeSession XML and keeps the session string it returns. Requests carry the
 * credentials, product and token stored by SetOperatorDetails. Until that method runs, those slots
 * are formatted as empty. Each Call method builds a request, sends it through
 * RetryCallSYSPROQuery, which rebuilds the session when a reply is null, and passes the reply to
 * CheckExceptions, which raises an exception for an ErrorDescription element. BONameCalledHolder
 * carries the object name from the request builders to CheckExceptions.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Xml;
using System.Data.SqlClient;

namespace MelraVio
{
    public enum SYSPROInfrastructure
    {
        Encore,
        ReportingServices,
        Workflow
    }

    public enum ActualInfrastructure
    {
        Encore,
        ReportingServices,
        WCF
    }

    /// <summary>
    /// Holds one session plus the settings needed to rebuild it. The session object, the session
    /// string and BONameCalledHolder are shared by every call made on the same instance.
    /// </summary>
    public class SYSPROInstance
    {
        /// <summary>
        /// Null until CreateNewSession runs, and set back to null by DisposeSYSPROInstance.
        /// </summary>
        private sysproreportingservices.sysproreportingservices SYSPROObject;
        /// <summary>
        /// Set only by BuildSYSPROSessionInfo, from whether Ip is empty, and read right afterwards
        /// by CreateNewSession to pick the ClientServer mode.
        /// </summary>
        private bool IsClientServer;
        private string Product = string.Empty;
        private string Token = string.Empty;
        /// <summary>
        /// First holds the InitializeSession request XML, then the session string that
        /// InitializeSession returns. CloseSession is given the latter.
        /// </summary>
        private string SYSPROSession = string.Empty;
        /// <summary>
        /// A single-character index, with "0" for the unnumbered registry entry.
        /// DetermineBaseDirectory produces it, and it is used both by BaseDirPath and in the
        /// sysproinstance element.
        /// </summary>
        private string BaseDir = "0";
        private string NetworkUserName;
        private string Password;
        private string CompanyCode;
        private string CompanyPassword;
        private string LanguageCode = string.Empty;
        private string Impwrk;
        private string Impact;
        private string Port;
        private string Ip;
        private string Host;
        private bool LoadTranslation;
        /// <summary>
        /// When false, CheckExceptions returns every non-empty reply unchanged, even one that
        /// carries an ErrorDescription.
        /// </summary>
        public bool ThrowExceptions = true;
        /// <summary>
        /// Name of the business object in the most recently built request. CheckExceptions reads it
        /// to let COMGET replies through unchecked.
        /// </summary>
        private string BONameCalledHolder;

        /// <summary>
        /// Maps the stored index back to a path by reading the value named "BaseDir" plus the
        /// index, so index "2" reads BaseDir2. A null or empty index returns null.
        /// </summary>
        public string BaseDirPath
        {
            get
            {
                if (string.IsNullOrEmpty(this.BaseDir))
                {
                    return null;
                }
                var key = Registry.LocalMachine.OpenSubKey(@"Software\SYSPRO\e.net solutions");
                var keyName = "BaseDir" + this.BaseDir;
                // Index "0" is also stored for an unnumbered "BaseDir" value, so when BaseDir0
                // does not exist the plain name is read instead.
                if ((this.BaseDir == "0") && (key.GetValue(keyName) == null))
                {
                    keyName = "BaseDir";
                }
                return key.GetValue(keyName) as string;
            }
        }

        /// <summary>
        /// Resolves the base directory, stores the settings and opens the session at once. A
        /// registry lookup or InitializeSession failure therefore surfaces from the constructor.
        /// When LoadTranslation is true, translations for LanguageCode are loaded after the session
        /// opens.
        /// </summary>
        public SYSPROInstance(string BaseDir, string Impwrk, string Impact, string Port, string Ip, string Host, bool LoadTranslation, string LanguageCode)
        {
            try
            {
                this.BaseDir = this.DetermineBaseDirectory(BaseDir);
                this.Impwrk = Impwrk;
                this.Impact = Impact;
                this.Port = Port;
                this.Ip = Ip;
                this.Host = Host;
                this.LoadTranslation = LoadTranslation;
                this.LanguageCode = LanguageCode;
                this.CreateNewSession();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same as the other constructor, but without translation. LanguageCode stays empty and
        /// LoadTranslation is false, so DisposeSYSPROInstance will not unload anything.
        /// </summary>
        public SYSPROInstance(string BaseDir, string Impwrk, string Impact, string Port, string Ip, string Host)
        {
            try
            {
                this.BaseDir = this.DetermineBaseDirectory(BaseDir);
                this.Impwrk = Impwrk;
                this.Impact = Impact;
                this.Port = Port;
                this.Ip = Ip;
                this.Host = Host;
                this.LoadTranslation = false;
                this.CreateNewSession();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Opens no session and leaves SYSPROObject null. SetSessionParameters has to run before
        /// any call that uses the session object.
        /// </summary>
        public SYSPROInstance()
        {
        }

        /// <summary>
        /// Opens a new session with new settings. LoadTranslation and LanguageCode keep their
        /// current values, so on a default-constructed instance translation stays off.
        /// DisposeSYSPROInstance is not called here.
        /// </summary>
        public void SetSessionParameters(string BaseDir, string Impwrk, string Impact, string Port, string Ip, string Host)
        {
            try
            {
                this.BaseDir = this.DetermineBaseDirectory(BaseDir);
                this.Impwrk = Impwrk;
                this.Impact = Impact;
                this.Port = Port;
                this.Ip = Ip;
                this.Host = Host;
                this.CreateNewSession();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Translates through the open session, so SYSPROObject must be non-null. A null phrase
        /// throws when StripAmpersend is true, because Replace is called on it.
        /// </summary>
        public string Translate(string PhraseToTranslate, bool StripAmpersend)
        {
            try
            {
                // Each "&" is sent as "~" and turned back after translation, so "&Save" goes out
                // as "~Save". A "~" that the translation itself returns also comes back as "&".
                if (StripAmpersend)
                {
                    return this.SYSPROObject.Translate(PhraseToTranslate.Replace("&", "~")).Replace("~", "&");
                }
                else
                {
                    return this.SYSPROObject.Translate(PhraseToTranslate);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Only stores values. They take effect when the next request is built, because both
        /// request builders read these fields each time.
        /// </summary>
        public void SetOperatorDetails(string OperatorCode, string NetworkUserName, string Password, string CompanyCode, string CompanyPassword, string Product, string Token)
        {
            try
            {
                this.Product = Product;
                this.Token = Token;

                // When the network user name is null or empty, the operator code is used as the
                // user name. For example, ("ADM", "", ...) stores "ADM".
                if (string.IsNullOrEmpty(NetworkUserName))
                {
                    this.NetworkUserName = OperatorCode;
                }
                else
                {
                    this.NetworkUserName = NetworkUserName;
                }

                this.Password = Password;
                this.CompanyCode = CompanyCode;
                this.CompanyPassword = CompanyPassword;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends the XML as FunctionXMLIn with method Query and an empty parameter string, then
        /// applies the retry and error checks.
        /// </summary>
        public string CallBusinessObjectQuery(string BusinessObjectName, string XmlInstance)
        {
            try
            {
                return this.CheckExceptions(this.RetryCallSYSPROQuery("", this.BuildOneParmXml(BusinessObjectName, XmlInstance, "Query")));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same path as the query call, with method Build.
        /// </summary>
        public string CallBusinessObjectBuild(string BusinessObjectName, string XmlInstance)
        {
            try
            {
                return this.CheckExceptions(this.RetryCallSYSPROQuery("", this.BuildOneParmXml(BusinessObjectName, XmlInstance, "Build")));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same as the query call, but the first argument of CallSYSPRO is a small XML block. It
        /// carries the local file path in a CDATA filename element and a fixed objecttype element.
        /// </summary>
        public string CallBusinessObjectQueryFileToClient(string BusinessObjectName, string XmlInstance, string FullPathToLocalFile)
        {
            try
            {
                StringBuilder Temp = new StringBuilder();
                Temp.Append("<?xml version='1.0' encoding='Windows-1252'?>");
                Temp.Append("<test>");
                Temp.Append("<filename><![CDATA[{0}]]></filename>");
                Temp.Append("<objecttype>f</objecttype>");
                Temp.Append("</test>");
                // The path is passed as a format argument, so braces inside it are not read as
                // placeholders. The template itself has only {0}.
                string Params = string.Format(Temp.ToString(), FullPathToLocalFile);
                return this.CheckExceptions(this.RetryCallSYSPROQuery(Params, this.BuildOneParmXml(BusinessObjectName, XmlInstance, "Query")));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends the message number to COMQER as a Query and returns the TranslatedMessage text, or
        /// an empty string when that node is missing. CheckExceptions still runs first, so an
        /// ErrorDescription reply throws instead.
        /// </summary>
        public string GetTranslatedMessage(string MessageNumber)
        {
            try
            {
                StringBuilder Temp = new StringBuilder();
                Temp.Append("<Query>");
                Temp.Append("<ErrorMessage>");
                Temp.Append("<ErrorCode>{0}</ErrorCode>");
                Temp.Append("</ErrorMessage>");
                Temp.Append("</Query>");
                string Params = string.Format(Temp.ToString(), MessageNumber);

                XmlDocument Doc = new XmlDocument();
                // A reply that is not well-formed XML makes LoadXml throw an XmlException.
                Doc.LoadXml(this.CheckExceptions(this.RetryCallSYSPROQuery("", this.BuildOneParmXml("COMQER", Params, "Query"))));
                if (Doc.SelectSingleNode("//TranslatedMessages/MessageDetails/TranslatedMessage") != null)
                {
                    return Doc.SelectSingleNode("//TranslatedMessages/MessageDetails/TranslatedMessage").InnerText;
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same as the one-argument form, with the parameter added in a CDATA Parameter1 element.
        /// </summary>
        public string GetTranslatedMessage(string MessageNumber, string Parameter1)
        {
            try
            {
                StringBuilder Temp = new StringBuilder();
                Temp.Append("<Query>");
                Temp.Append("<ErrorMessage>");
                Temp.Append("<ErrorCode>{0}</ErrorCode>");
                Temp.Append("<Parameter1><![CDATA[{1}]]></Parameter1>");
                Temp.Append("</ErrorMessage>");
                Temp.Append("</Query>");
                string Params = string.Format(Temp.ToString(), MessageNumber, Parameter1);

                XmlDocument Doc = new XmlDocument();
                Doc.LoadXml(this.CheckExceptions(this.RetryCallSYSPROQuery("", this.BuildOneParmXml("COMQER", Params, "Query"))));
                if (Doc.SelectSingleNode("//TranslatedMessages/MessageDetails/TranslatedMessage") != null)
                {
                    return Doc.SelectSingleNode("//TranslatedMessages/MessageDetails/TranslatedMessage").InnerText;
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Same as the one-argument form, with two parameters in CDATA elements.
        /// </summary>
        public string GetTranslatedMessage(string MessageNumber, string Parameter1, string Parameter2)
        {
            try
            {
                StringBuilder Temp = new StringBuilder();
                Temp.Append("<Query>");
                Temp.Append("<ErrorMessage>");
                Temp.Append("<ErrorCode>{0}</ErrorCode>");
                Temp.Append("<Parameter1><![CDATA[{1}]]></Parameter1>");
                Temp.Append("<Parameter2><![CDATA[{2}]]></Parameter2>");
                Temp.Append("</ErrorMessage>");
                Temp.Append("</Query>");
                string Params = string.Format(Temp.ToString(), MessageNumber, Parameter1, Parameter2);

                XmlDocument Doc = new XmlDocument();
                Doc.LoadXml(this.CheckExceptions(this.RetryCallSYSPROQuery("", this.BuildOneParmXml("COMQER", Params, "Query"))));
                if (Doc.SelectSingleNode("//TranslatedMessages/MessageDetails/TranslatedMessage") != null)
                {
                    return Doc.SelectSingleNode("//TranslatedMessages/MessageDetails/TranslatedMessage").InnerText;
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Same as the one-argument form, with three parameters in CDATA elements.
        /// </summary>
        public string GetTranslatedMessage(string MessageNumber, string Parameter1, string Parameter2, string Parameter3)
        {
            try
            {
                StringBuilder Temp = new StringBuilder();
                Temp.Append("<Query>");
                Temp.Append("<ErrorMessage>");
                Temp.Append("<ErrorCode>{0}</ErrorCode>");
                Temp.Append("<Parameter1><![CDATA[{1}]]></Parameter1>");
                Temp.Append("<Parameter2><![CDATA[{2}]]></Parameter2>");
                Temp.Append("<Parameter3><![CDATA[{3}]]></Parameter3>");
                Temp.Append("</ErrorMessage>");
                Temp.Append("</Query>");
                string Params = string.Format(Temp.ToString(), MessageNumber, Parameter1, Parameter2, Parameter3);

                XmlDocument Doc = new XmlDocument();
                Doc.LoadXml(this.CheckExceptions(this.RetryCallSYSPROQuery("", this.BuildOneParmXml("COMQER", Params, "Query"))));
                if (Doc.SelectSingleNode("//TranslatedMessages/MessageDetails/TranslatedMessage") != null)
                {
                    return Doc.SelectSingleNode("//TranslatedMessages/MessageDetails/TranslatedMessage").InnerText;
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// XmlInstance goes into FunctionXMLIn and XmlParameterInstance into
        /// FunctionParameterXmlIn, with method Post.
        /// </summary>
        public string CallBusinessObjectPost(string BusinessObjectName, string XmlInstance, string XmlParameterInstance)
        {
            try
            {
                return this.CheckExceptions(this.RetryCallSYSPROQuery("", this.BuildTwoParmsXml(BusinessObjectName, XmlInstance, XmlParameterInstance, "Post")));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same request shape as the Post call, with method Add.
        /// </summary>
        public string CallBusinessObjectAdd(string BusinessObjectName, string XmlInstance, string XmlParameterInstance)
        {
            try
            {
                return this.CheckExceptions(this.RetryCallSYSPROQuery("", this.BuildTwoParmsXml(BusinessObjectName, XmlInstance, XmlParameterInstance, "Add")));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same request shape as the Post call, with method Update.
        /// </summary>
        public string CallBusinessObjectUpdate(string BusinessObjectName, string XmlInstance, string XmlParameterInstance)
        {
            try
            {
                return this.CheckExceptions(this.RetryCallSYSPROQuery("", this.BuildTwoParmsXml(BusinessObjectName, XmlInstance, XmlParameterInstance, "Update")));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same request shape as the Post call, with method Delete.
        /// </summary>
        public string CallBusinessObjectDelete(string BusinessObjectName, string XmlInstance, string XmlParameterInstance)
        {
            try
            {
                return this.CheckExceptions(this.RetryCallSYSPROQuery("", this.BuildTwoParmsXml(BusinessObjectName, XmlInstance, XmlParameterInstance, "Delete")));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Unlike CallBusinessObjectPost, the XmlInstance argument is placed in
        /// FunctionParameterXmlIn and FunctionXMLIn is left empty. The file block adds an
        /// ObjectDirection element to the one used by the file query.
        /// </summary>
        public string CallBusinessObjectPostFileToServer(string BusinessObjectName, string XmlInstance, string FullPathToLocalFile)
        {
            try
            {
                StringBuilder Temp = new StringBuilder();
                Temp.Append("<?xml version='1.0' encoding='Windows-1252'?>");
                Temp.Append("<test>");
                Temp.Append("<filename><![CDATA[{0}]]></filename>");
                Temp.Append("<objecttype>f</objecttype>");
                Temp.Append("<ObjectDirection>i</ObjectDirection>");
                Temp.Append("</test>");
                string Params = string.Format(Temp.ToString(), FullPathToLocalFile);
                return this.CheckExceptions(this.RetryCallSYSPROQuery(Params, this.BuildTwoParmsXml(BusinessObjectName, string.Empty, XmlInstance, "Post")));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Closes the session and unloads translations when they were loaded. It then sets
        /// SYSPROObject to null, so a second call does nothing. Errors are written to the console
        /// rather than thrown, which lets RetryCallSYSPROQuery go on to open a new session even
        /// when closing fails.
        /// </summary>
        public void DisposeSYSPROInstance()
        {
            try 
            {
                if (this.SYSPROObject != null)
                {
                    this.SYSPROObject.CloseSession(this.SYSPROSession);
                    if (this.LoadTranslation)
                    {
                        this.SYSPROObject.UnloadTranslation();
                    }
                    this.SYSPROObject = null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("DisposeSYSPROInstance Error - " + ex.Message);                
            }
        }

        /// <summary>
        /// Decrypts the settings XML and builds a SQL Server connection string from its
        /// CompanySettings elements. An Authentication value of "0" selects integrated security,
        /// and any other value sets the user ID and password from the XML. A missing SQL,
        /// DatabaseName or Authentication element throws a NullReferenceException.
        /// </summary>
        public string GetCompanyConnectionString(string ConfigXml)
        {
            try
            {
                // Expects the encrypted form produced by the same encryption class, as used by
                // EncryptString.
                ConfigXml = this.DecryptString(ConfigXml);

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(ConfigXml);

                SqlConnectionStringBuilder sqlBuild = new SqlConnectionStringBuilder();
                sqlBuild.DataSource = doc.SelectSingleNode("//CompanySettings/SQL").InnerText;
                sqlBuild.InitialCatalog = doc.SelectSingleNode("//CompanySettings/DatabaseName").InnerText;

                if (doc.SelectSingleNode("//CompanySettings/Authentication").InnerText != "0")
                {
                    sqlBuild.IntegratedSecurity = false;
                    sqlBuild.UserID = doc.SelectSingleNode("//CompanySettings/UserName").InnerText;
                    sqlBuild.Password = doc.SelectSingleNode("//CompanySettings/Password").InnerText;
                }
                else
                {
                    sqlBuild.IntegratedSecurity = true;
                }
                return sqlBuild.ConnectionString;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Makes a new SYSPROEncryption object for each call, so no key state is kept on this
        /// instance.
        /// </summary>
        public string EncryptString(string StringToEncrypt)
        {
            try
            {
                SYSPROEncryption SYSPROEncryptionObject = new SYSPROEncryption();
                return SYSPROEncryptionObject.EncryptXMLString(StringToEncrypt);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Makes a new SYSPROEncryption object for each call, as EncryptString does.
        /// </summary>
        public string DecryptString(string StringToDecrypt)
        {
            try
            {
                SYSPROEncryption SYSPROEncryptionObject = new SYSPROEncryption();
                return SYSPROEncryptionObject.DecryptString(StringToDecrypt);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #region start - redundant methods  - CompanyCode parameter has no effect

        /// <summary>
        /// Builds the same request as the two-argument overload. The company in the request is the
        /// stored CompanyCode field.
        /// </summary>
        public string CallBusinessObjectQuery(string BusinessObjectName, string XmlInstance, string CompanyCode)
        {
            try
            {
                return this.CheckExceptions(this.RetryCallSYSPROQuery("", this.BuildOneParmXml(BusinessObjectName, XmlInstance, "Query")));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the same request as the two-argument Build overload.
        /// </summary>
        public string CallBusinessObjectBuild(string BusinessObjectName, string XmlInstance, string CompanyCode)
        {
            try
            {
                return this.CheckExceptions(this.RetryCallSYSPROQuery("", this.BuildOneParmXml(BusinessObjectName, XmlInstance, "Build")));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the same request and file block as the three-argument file query.
        /// </summary>
        public string CallBusinessObjectQueryFileToClient(string BusinessObjectName, string XmlInstance, string FullPathToLocalFile, string CompanyCode)
        {
            try
            {
                StringBuilder Temp = new StringBuilder();
                Temp.Append("<?xml version='1.0' encoding='Windows-1252'?>");
                Temp.Append("<test>");
                Temp.Append("<filename><![CDATA[{0}]]></filename>");
                Temp.Append("<objecttype>f</objecttype>");
                Temp.Append("</test>");
                string Params = string.Format(Temp.ToString(), FullPathToLocalFile);
                return this.CheckExceptions(this.RetryCallSYSPROQuery(Params, this.BuildOneParmXml(BusinessObjectName, XmlInstance, "Query")));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the same request as the three-argument Post overload.
        /// </summary>
        public string CallBusinessObjectPost(string BusinessObjectName, string XmlInstance, string XmlParameterInstance, string CompanyCode)
        {
            try
            {
                return this.CheckExceptions(this.RetryCallSYSPROQuery("", this.BuildTwoParmsXml(BusinessObjectName, XmlInstance, XmlParameterInstance, "Post")));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the same request as the three-argument Add overload.
        /// </summary>
        public string CallBusinessObjectAdd(string BusinessObjectName, string XmlInstance, string XmlParameterInstance, string CompanyCode)
        {
            try
            {
                return this.CheckExceptions(this.RetryCallSYSPROQuery("", this.BuildTwoParmsXml(BusinessObjectName, XmlInstance, XmlParameterInstance, "Add")));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the same request as the three-argument Update overload.
        /// </summary>
        public string CallBusinessObjectUpdate(string BusinessObjectName, string XmlInstance, string XmlParameterInstance, string CompanyCode)
        {
            try
            {
                return this.CheckExceptions(this.RetryCallSYSPROQuery("", this.BuildTwoParmsXml(BusinessObjectName, XmlInstance, XmlParameterInstance, "Update")));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the same request as the three-argument Delete overload.
        /// </summary>
        public string CallBusinessObjectDelete(string BusinessObjectName, string XmlInstance, string XmlParameterInstance, string CompanyCode)
        {
            try
            {
                return this.CheckExceptions(this.RetryCallSYSPROQuery("", this.BuildTwoParmsXml(BusinessObjectName, XmlInstance, XmlParameterInstance, "Delete")));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the same request as the three-argument file post, with XmlInstance in
        /// FunctionParameterXmlIn.
        /// </summary>
        public string CallBusinessObjectPostFileToServer(string BusinessObjectName, string XmlInstance, string FullPathToLocalFile, string CompanyCode)
        {
            try
            {
                StringBuilder Temp = new StringBuilder();
                Temp.Append("<?xml version='1.0' encoding='Windows-1252'?>");
                Temp.Append("<test>");
                Temp.Append("<filename><![CDATA[{0}]]></filename>");
                Temp.Append("<objecttype>f</objecttype>");
                Temp.Append("<ObjectDirection>i</ObjectDirection>");
                Temp.Append("</test>");
                string Params = string.Format(Temp.ToString(), FullPathToLocalFile);
                return this.CheckExceptions(this.RetryCallSYSPROQuery(Params, this.BuildTwoParmsXml(BusinessObjectName, string.Empty, XmlInstance, "Post")));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion end - redundant methods  - CompanyCode parameter has no effect

        /// <summary>
        /// The order matters. BuildSYSPROSessionInfo must run before ClientServer is set, because
        /// it is what sets IsClientServer. InitializeSession then replaces the request XML in
        /// SYSPROSession with the returned session string. Translation is loaded only after the
        /// session exists.
        /// </summary>
        private void CreateNewSession()
        {
            try
            {
                this.SYSPROObject = new sysproreportingservices.sysproreportingservices();
                this.SYSPROSession = this.BuildSYSPROSessionInfo();

                if (this.IsClientServer)
                {
                    this.SYSPROObject.ClientServer = sysproreportingservices.ClientServer.Client_Server;
                }
                else
                {
                    this.SYSPROObject.ClientServer = sysproreportingservices.ClientServer.Desktop;
                }

                this.SYSPROSession = this.SYSPROObject.InitializeSession(this.SYSPROSession);

                if (this.LoadTranslation)
                {
                    this.SYSPROObject.LoadTranslation(this.LanguageCode);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Puts the stored settings into CDATA sections and leaves TimeOut empty. As a side effect,
        /// it sets IsClientServer.
        /// </summary>
        private string BuildSYSPROSessionInfo()
        {
            try
            {
                StringBuilder Temp = new StringBuilder();
                Temp.Append("<InitializeSession>");
                Temp.Append("<sysproinstance><![CDATA[" + this.BaseDir + "]]></sysproinstance>");
                Temp.Append("<IMPWRK><![CDATA[" + this.Impwrk + "]]></IMPWRK>");
                Temp.Append("<IMPACTINI><![CDATA[" + this.Impact + "]]></IMPACTINI>");
                Temp.Append("<TimeOut></TimeOut>");
                Temp.Append("<PortNumber><![CDATA[" + this.Port + "]]></PortNumber>");

                // Only an exact empty string selects Desktop (ClientServer 0). A null Ip is not
                // equal to string.Empty, so it selects ClientServer 1.
                if (this.Ip == string.Empty)
                {
                    this.IsClientServer = false;
                    Temp.Append("<ClientServer>0</ClientServer>");
                }
                else
                {
                    this.IsClientServer = true;
                    Temp.Append("<ClientServer>1</ClientServer>");
                }

                Temp.Append("<IPAddress><![CDATA[" + this.Ip + "]]></IPAddress>");
                Temp.Append("<Serv><![CDATA[" + this.Host + "]]></Serv>");
                Temp.Append("</InitializeSession>");
                return Temp.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Placeholders map to the format arguments by position: {0} object name, {1} request XML,
        /// {2} method, {3}–{6} user, password, company and company password, {7} product and {8}
        /// token. Credentials sit in CDATA sections, while XmlInstance, product and token are
        /// inserted as raw markup. The request XML must therefore be a well-formed fragment.
        /// </summary>
        private string BuildOneParmXml(string BusinessObjectName, string XmlInstance, string FunctionMethod)
        {
            try
            {
                StringBuilder Temp = new StringBuilder();
                Temp.Append("<Report>");

                Temp.Append("<FunctionInformation>");
                Temp.Append("<FunctionMethod>{2}</FunctionMethod>");
                Temp.Append("<FunctionObject>{0}</FunctionObject>");
                Temp.Append("</FunctionInformation>");

                Temp.Append("<FunctionCredentials>");
                Temp.Append("<UserName><![CDATA[{3}]]></UserName>");
                Temp.Append("<Password><![CDATA[{4}]]></Password>");
                Temp.Append("<CompanyID><![CDATA[{5}]]></CompanyID>");
                Temp.Append("<CompanyPassword><![CDATA[{6}]]></CompanyPassword>");
                Temp.Append("<LanguageCode/>");
                Temp.Append("<LogLevel/>");
                Temp.Append("<ServiceAccount/>");
                Temp.Append("<ExtendedData>");
                Temp.Append("<Logon><Product>{7}</Product><Token>{8}</Token></Logon>");
                Temp.Append("</ExtendedData>");
                Temp.Append("</FunctionCredentials>");

                Temp.Append("<FunctionRequest><Printer/><Schema/>");
                Temp.Append("<RouteTo><Person>ADMIN</Person></RouteTo>");
                Temp.Append("<ReportName>Customer Query</ReportName>");
                Temp.Append("<ReportExtractType/>");
                Temp.Append("</FunctionRequest>");

                Temp.Append("<FunctionData>");
                // For one-parameter calls, FunctionParameterXmlIn always carries this fixed
                // content.
                Temp.Append("<FunctionParameterXmlIn><D>try</D></FunctionParameterXmlIn>");
                Temp.Append("<FunctionXMLIn>{1}</FunctionXMLIn></FunctionData></Report>");

                // Recorded before the request is sent so that CheckExceptions, which runs after
                // the reply, knows which object was called.
                this.BONameCalledHolder = BusinessObjectName;
                return string.Format(Temp.ToString(), BusinessObjectName, XmlInstance, FunctionMethod, this.NetworkUserName, this.Password, this.CompanyCode, this.CompanyPassword, this.Product, this.Token);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same layout as BuildOneParmXml, with every index shifted by one so that {2} can put
        /// XmlParameterInstance into FunctionParameterXmlIn. For example, {3} is now the method and
        /// {9} the token.
        /// </summary>
        private string BuildTwoParmsXml(string BusinessObjectName, string XmlInstance, string XmlParameterInstance, string FunctionMethod)
        {
            try
            {
                StringBuilder Temp = new StringBuilder();

                Temp.Append("<Report>");

                Temp.Append("<FunctionInformation>");
                Temp.Append("<FunctionMethod>{3}</FunctionMethod>");
                Temp.Append("<FunctionObject>{0}</FunctionObject>");
                Temp.Append("</FunctionInformation>");

                Temp.Append("<FunctionCredentials>");
                Temp.Append("<UserName><![CDATA[{4}]]></UserName>");
                Temp.Append("<Password><![CDATA[{5}]]></Password>");
                Temp.Append("<CompanyID><![CDATA[{6}]]></CompanyID>");
                Temp.Append("<CompanyPassword><![CDATA[{7}]]></CompanyPassword>");
                Temp.Append("<LanguageCode/>");
                Temp.Append("<LogLevel/>");
                Temp.Append("<ServiceAccount/>");
                Temp.Append("<ExtendedData>");
                Temp.Append("<Logon><Product>{8}</Product><Token>{9}</Token></Logon>");
                Temp.Append("</ExtendedData>");
                Temp.Append("</FunctionCredentials>");

                Temp.Append("<FunctionRequest><Printer/><Schema/>");
                Temp.Append("<RouteTo><Person>ADMIN</Person></RouteTo>");
                Temp.Append("<ReportName>Customer Query</ReportName>");
                Temp.Append("<ReportExtractType/>");
                Temp.Append("</FunctionRequest>");

                Temp.Append("<FunctionData>");
                Temp.Append("<FunctionParameterXmlIn>{2}</FunctionParameterXmlIn>");
                Temp.Append("<FunctionXMLIn>{1}</FunctionXMLIn></FunctionData></Report>");

                this.BONameCalledHolder = BusinessObjectName;
                return string.Format(Temp.ToString(), BusinessObjectName, XmlInstance, XmlParameterInstance, FunctionMethod, this.NetworkUserName, this.Password, this.CompanyCode, this.CompanyPassword, this.Product, this.Token);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Checks run in this order. A COMGET call returns its reply unchecked, even when it is
        /// null. A null or empty reply throws. With ThrowExceptions false, the reply is returned as
        /// is. Otherwise the reply is parsed only if it contains the text "ErrorDescription".
        /// </summary>
        private string CheckExceptions(string XmlFromBusinessObject)
        {
            try
            {
                if (!string.IsNullOrEmpty(this.BONameCalledHolder))
                {
                    if (this.BONameCalledHolder.ToUpper() == "COMGET")
                    {
                        return XmlFromBusinessObject;
                    }
                }

                // This check comes before the ThrowExceptions test, so an empty or null reply
                // throws even when ThrowExceptions is false.
                if (!string.IsNullOrEmpty(XmlFromBusinessObject))
                {
                    if (this.ThrowExceptions == false)
                    {
                        return XmlFromBusinessObject;
                    }

                    // A cheap text test that avoids parsing most replies. If the word appears but
                    // no element has that name, the reply is returned unchanged after parsing.
                    if (XmlFromBusinessObject.Contains("ErrorDescription"))
                    {
                        XmlDocument XmlDoc = new XmlDocument();
                        XmlDoc.LoadXml(XmlFromBusinessObject);


                        if (XmlDoc.SelectSingleNode("//ErrorDescription") != null)
                        {
                            // The first ErrorDescription element anywhere in the reply supplies
                            // the message, trimmed. For example, "<ErrorDescription> Bad key
                            // </ErrorDescription>" throws "Bad key".
                            throw new Exception(XmlDoc.SelectSingleNode("//ErrorDescription").InnerText.Trim());
                        }
                        else
                        {
                            return XmlFromBusinessObject;
                        }
                    }
                    else
                    {
                        return XmlFromBusinessObject;
                    }
                }
                else
                {
                    throw new Exception("Error on call to business object");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Makes up to three calls. Only a null reply causes a retry, and each null reply closes
        /// the session and opens a new one. An exception from CallSYSPRO is rethrown at once
        /// without retrying. An empty string is not null, so it is returned without a retry.
        /// </summary>
        private string RetryCallSYSPROQuery(string XmlParameters, string XmlIn)
        {
            try
            {
                int Attemps = 0;
                string ReturnData = null;
                for (Attemps = 0; Attemps < 3; Attemps++)
                {
                    try
                    {
                        ReturnData = this.SYSPROObject.CallSYSPRO(XmlParameters, XmlIn);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    // After three null replies the loop ends with a freshly reopened session and
                    // returns null. CheckExceptions then turns that null into an exception unless
                    // the object is COMGET.
                    if (ReturnData != null)
                    {
                        break;
                    }

                    // The request XML was built before this point and carries its own credentials,
                    // so it can be resent unchanged on the new session.
                    this.DisposeSYSPROInstance();
                    this.CreateNewSession();
                }
                return ReturnData;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// A one-character argument is taken to be an index already, such as "0" or "2", and is
        /// returned without checking the registry. Any other value is looked up as a path. A null
        /// argument throws when Length is read.
        /// </summary>
        private string DetermineBaseDirectory(string CurrentBaseDirPath)
        {
            try
            {
                if (CurrentBaseDirPath.Length == 1)
                {
                    return CurrentBaseDirPath;
                }

                string NewBaseDirPath = string.Empty;
                // A missing key and a path with no matching value both raise the same
                // InvalidProgramException.
                var key = Registry.LocalMachine.OpenSubKey(@"Software\SYSPRO\e.net solutions");

                if (key == null)
                {
                    throw new InvalidProgramException("SYSPRO Instance Library is unable to find a valid BaseDir entry in the registry.");                    
                }

                string[] ValueNames = key.GetValueNames();

                bool IsValid = false;
                foreach (string CurrentValueName in ValueNames)
                {
                    // Name and value are compared without regard to case, but the paths are not
                    // otherwise normalized. "C:\X\" therefore does not match a stored "C:\X".
                    if ((CurrentValueName.Length >= 7) && (CurrentValueName.Substring(0, 7).ToUpper() == "BASEDIR") && (key.GetValue(CurrentValueName).ToString().ToUpper() == CurrentBaseDirPath.ToUpper()))
                    {
                        IsValid = true;
                        // "BaseDir" yields "0" and "BaseDir3" yields "3". Only the eighth
                        // character is taken, so "BaseDir12" would yield "1". When several values
                        // match, the last one listed wins.
                        if (CurrentValueName.Length == 7)
                        {
                            NewBaseDirPath = "0";
                        }
                        else
                        {
                            NewBaseDirPath = CurrentValueName.Substring(7, 1);
                        }
                    }
                }

                if (!IsValid)
                {                   
                    throw new InvalidProgramException("SYSPRO Instance Library is unable to find a valid BaseDir entry in the registry.");                    
                }

                return NewBaseDirPath;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
