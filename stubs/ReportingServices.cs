// Stand-in for the ERP's reporting-services COM object, see README.md. Its calls go to the in-process ErpServer.
using System;
using System.IO;
using System.Xml;
using ErpStandIn;

namespace sysproreportingservices
{
    public enum ClientServer { Client_Server, Desktop }

    public class sysproreportingservices
    {
        private string Session;

        public ClientServer ClientServer { get; set; }

        public string InitializeSession(string SessionXml)
        {
            new XmlDocument().LoadXml(SessionXml);
            this.Session = Guid.NewGuid().ToString("N");
            return this.Session;
        }

        public void CloseSession(string Session)
        {
            if (Session != this.Session)
            {
                throw new Exception("CloseSession refused: '" + Session + "' is not this object's session");
            }
            this.Session = null;
        }

        public void LoadTranslation(string LanguageCode)
        {
        }

        public void UnloadTranslation()
        {
        }

        /// <summary>
        /// The stand-in has no translation tables: the phrase comes back as it is
        /// </summary>
        public string Translate(string Phrase)
        {
            return Phrase;
        }

        /// <summary>
        /// Logs on with the report's credentials and calls its business object. With a file named in the
        /// parameters, the XmlIn is read from it (ObjectDirection i) or the answer is written to it.
        /// </summary>
        public string CallSYSPRO(string XmlParameters, string ReportXml)
        {
            if (this.Session == null)
            {
                throw new Exception("CallSYSPRO refused: no session is open");
            }
            XmlDocument Report = new XmlDocument();
            try
            {
                Report.LoadXml(ReportXml);
            }
            catch (XmlException ex)
            {
                return ErpServer.Error(ex.Message);
            }
            XmlNode FileName = null;
            bool FileIn = false;
            if (!string.IsNullOrEmpty(XmlParameters))
            {
                XmlDocument Parameters = new XmlDocument();
                Parameters.LoadXml(XmlParameters);
                if (Parameters.SelectSingleNode("//objecttype")?.InnerText == "f")
                {
                    FileName = Parameters.SelectSingleNode("//filename");
                    FileIn = Parameters.SelectSingleNode("//ObjectDirection")?.InnerText == "i";
                }
            }
            string XmlIn = FileName != null && FileIn ? File.ReadAllText(FileName.InnerText) : Report.SelectSingleNode("//FunctionXMLIn").InnerXml;
            string UserId = ErpServer.Logon(Report.SelectSingleNode("//FunctionCredentials/UserName").InnerText, Report.SelectSingleNode("//FunctionCredentials/CompanyID").InnerText);
            try
            {
                string Answer = ErpServer.Call(UserId, Report.SelectSingleNode("//FunctionMethod").InnerText, Report.SelectSingleNode("//FunctionObject").InnerText,
                                               Report.SelectSingleNode("//FunctionParameterXmlIn").InnerXml, XmlIn);
                if (FileName != null && !FileIn)
                {
                    File.WriteAllText(FileName.InnerText, Answer);
                }
                return Answer;
            }
            finally
            {
                ErpServer.Logoff(UserId);
            }
        }
    }
}
