// Stand-in for the ERP's WCF client library, see README.md. It opens no connection: its calls go to the
// in-process ErpServer. With ThrowExceptions off, a refusal comes back as its error text.
using System;
using System.Text;
using System.Xml;
using ErpStandIn;

namespace SYSPROWCFServicesClientLibrary40
{
    public enum SYSPROWCFBinding { NamedPipe, TCP, WSHttp, Secure }

    public class SYSPROWCFServicesPrimitiveClient
    {
        /// <summary>
        /// The address scheme each binding takes, in SYSPROWCFBinding's order
        /// </summary>
        private static readonly string[] Schemes = { "net.pipe", "net.tcp", "http", "https" };

        /// <summary>
        /// Like a WCF channel, refuses an address whose scheme is not the binding's
        /// </summary>
        public SYSPROWCFServicesPrimitiveClient(string EndpointAddress, SYSPROWCFBinding Binding)
        {
            int SchemeEnd = EndpointAddress.IndexOf("://");
            if (SchemeEnd >= 0 && EndpointAddress.Substring(0, SchemeEnd) != Schemes[(int)Binding])
            {
                throw new ArgumentException("The address scheme of '" + EndpointAddress + "' is not '" + Schemes[(int)Binding] + "', which the " + Binding + " binding takes");
            }
        }

        /// <summary>
        /// True: a refusal or a business object's ErrorDescription is thrown as an exception
        /// </summary>
        public bool ThrowExceptions { get; set; }

        public string Logon(string Operator, string OperatorPassword, string CompanyId, string CompanyPassword, string LanguageCode, string LogLevel, string EncoreInstance, string XmlIn)
        {
            // Only the operator and company are passed on; the passwords and the other arguments
            // are ignored, so any password logs on. The real service's Logon checks the passwords.
            return this.Answer(() => ErpServer.Logon(Operator, CompanyId));
        }

        public string Logoff(string UserId)
        {
            return this.Answer(() => { ErpServer.Logoff(UserId); return "0"; });
        }

        public string QueryQuery(string UserId, string BusinessObject, string XmlIn) { return this.Answer(() => ErpServer.Call(UserId, "Query", BusinessObject, null, XmlIn)); }

        public byte[] QueryQueryW(string UserId, string BusinessObject, string XmlIn) { return Encoding.UTF8.GetBytes(QueryQuery(UserId, BusinessObject, XmlIn)); }

        public string TransactionBuild(string UserId, string BusinessObject, string XmlIn) { return this.Answer(() => ErpServer.Call(UserId, "Build", BusinessObject, null, XmlIn)); }

        public string TransactionPost(string UserId, string BusinessObject, string XmlParameters, string XmlIn) { return this.Answer(() => ErpServer.Call(UserId, "Post", BusinessObject, XmlParameters, XmlIn)); }

        public byte[] TransactionPostW(string UserId, string BusinessObject, string XmlParameters, string XmlIn) { return Encoding.UTF8.GetBytes(TransactionPost(UserId, BusinessObject, XmlParameters, XmlIn)); }

        public string TransactionPostW_Byte(string UserId, string BusinessObject, string XmlParameters, byte[] XmlIn) { return TransactionPost(UserId, BusinessObject, XmlParameters, Encoding.UTF8.GetString(XmlIn)); }

        public string SetupAdd(string UserId, string BusinessObject, string XmlParameters, string XmlIn) { return this.Answer(() => ErpServer.Call(UserId, "Add", BusinessObject, XmlParameters, XmlIn)); }

        public string SetupAddW(string UserId, string BusinessObject, string XmlParameters, byte[] XmlIn) { return SetupAdd(UserId, BusinessObject, XmlParameters, Encoding.UTF8.GetString(XmlIn)); }

        public string SetupUpdate(string UserId, string BusinessObject, string XmlParameters, string XmlIn) { return this.Answer(() => ErpServer.Call(UserId, "Update", BusinessObject, XmlParameters, XmlIn)); }

        public string SetupUpdateW(string UserId, string BusinessObject, string XmlParameters, byte[] XmlIn) { return SetupUpdate(UserId, BusinessObject, XmlParameters, Encoding.UTF8.GetString(XmlIn)); }

        public string SetupDelete(string UserId, string BusinessObject, string XmlParameters, string XmlIn) { return this.Answer(() => ErpServer.Call(UserId, "Delete", BusinessObject, XmlParameters, XmlIn)); }

        private string Answer(Func<string> Call)
        {
            try
            {
                string Answer = Call();
                if (this.ThrowExceptions && Answer.Contains("<ErrorDescription>"))
                {
                    throw new Exception(new XmlDocument { InnerXml = Answer }.SelectSingleNode("//ErrorDescription").InnerText);
                }
                return Answer;
            }
            catch (Exception ex) when (!this.ThrowExceptions)
            {
                return ex.Message;
            }
        }
    }
}
