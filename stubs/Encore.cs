// Stand-in for the ERP's COM objects (Encore.dll), see README.md. Each ...Class is a COM object to the runtime,
// so that Marshal.FinalReleaseComObject accepts it (base class in ComObject.il); its calls go to the in-process ErpServer.
using System.Runtime.InteropServices;
using System.Text;
using ErpStandIn;

namespace Encore
{
    public enum Language { ENGLISH, FRENCH, GERMAN, SPANISH, PORTUGUESE }

    public enum LogDetail { None, Errors, Full }

    public enum Instance
    {
        EncoreInstance_0, EncoreInstance_1, EncoreInstance_2, EncoreInstance_3, EncoreInstance_4,
        EncoreInstance_5, EncoreInstance_6, EncoreInstance_7, EncoreInstance_8, EncoreInstance_9
    }

    public interface Utilities
    {
        string Logon(string Operator, string OperatorPassword, string CompanyId, string CompanyPassword, Language LanguageCode, LogDetail LogLevel, Instance EncoreInstance, string XmlIn);
        bool Logoff(string UserId);
        string GetLogonProfile(string UserId);
        string Run(string UserId, string BusinessObject, string Parameter);
    }

    public interface Query
    {
        string Browse(string UserId, string XmlIn);
        string Fetch(string UserId, string XmlIn);
        string Query(string UserId, string BusinessObject, string XmlIn);
        string PreviousKey(string UserId, string XmlIn);
        string NextKey(string UserId, string XmlIn);
        object QueryW(string UserId, string BusinessObject, string XmlIn);
    }

    public interface Setup
    {
        string Add(string UserId, string BusinessObject, string XmlParameters, string XmlIn);
        string Add_Byte(string UserId, string BusinessObject, string XmlParameters, byte[] XmlIn);
        string Delete(string UserId, string BusinessObject, string XmlParameters, string XmlIn);
        string Update(string UserId, string BusinessObject, string XmlParameters, string XmlIn);
        string Update_Byte(string UserId, string BusinessObject, string XmlParameters, byte[] XmlIn);
    }

    public interface Transaction
    {
        string Build(string UserId, string BusinessObject, string XmlIn);
        string Post(string UserId, string BusinessObject, string XmlParameters, string XmlIn);
        object PostW(string UserId, string BusinessObject, string XmlParameters, string XmlIn);
        string Post_Byte(string UserId, string BusinessObject, string XmlParameters, byte[] XmlIn);
    }

    public class UtilitiesClass : ComObject, Utilities
    {
        static UtilitiesClass() { ExtensibleClassFactory.RegisterObjectCreationCallback(p => Marshal.GetIUnknownForObject(new object())); }

        /// <summary>
        /// Only the operator and company are passed on; this stub ignores the passwords, language,
        /// log level, instance and XmlIn, so any password logs on. The ERP's real Logon checks the
        /// operator and company passwords it is given.
        /// </summary>
        public string Logon(string Operator, string OperatorPassword, string CompanyId, string CompanyPassword, Language LanguageCode, LogDetail LogLevel, Instance EncoreInstance, string XmlIn)
        {
            return ErpServer.Logon(Operator, CompanyId);
        }

        public bool Logoff(string UserId)
        {
            ErpServer.Logoff(UserId);
            return true;
        }

        public string GetLogonProfile(string UserId) { return ErpServer.Call(UserId, "GetLogonProfile", null, null, null); }

        public string Run(string UserId, string BusinessObject, string Parameter) { return ErpServer.Call(UserId, "Run", BusinessObject, Parameter, null); }
    }

    public class QueryClass : ComObject, Query
    {
        static QueryClass() { ExtensibleClassFactory.RegisterObjectCreationCallback(p => Marshal.GetIUnknownForObject(new object())); }

        public string Browse(string UserId, string XmlIn) { return ErpServer.Call(UserId, "Browse", null, null, XmlIn); }

        public string Fetch(string UserId, string XmlIn) { return ErpServer.Call(UserId, "Fetch", null, null, XmlIn); }

        public string Query(string UserId, string BusinessObject, string XmlIn) { return ErpServer.Call(UserId, "Query", BusinessObject, null, XmlIn); }

        public string PreviousKey(string UserId, string XmlIn) { return ErpServer.Call(UserId, "PreviousKey", null, null, XmlIn); }

        public string NextKey(string UserId, string XmlIn) { return ErpServer.Call(UserId, "NextKey", null, null, XmlIn); }

        public object QueryW(string UserId, string BusinessObject, string XmlIn) { return Encoding.UTF8.GetBytes(Query(UserId, BusinessObject, XmlIn)); }
    }

    public class SetupClass : ComObject, Setup
    {
        static SetupClass() { ExtensibleClassFactory.RegisterObjectCreationCallback(p => Marshal.GetIUnknownForObject(new object())); }

        public string Add(string UserId, string BusinessObject, string XmlParameters, string XmlIn) { return ErpServer.Call(UserId, "Add", BusinessObject, XmlParameters, XmlIn); }

        public string Add_Byte(string UserId, string BusinessObject, string XmlParameters, byte[] XmlIn) { return Add(UserId, BusinessObject, XmlParameters, Encoding.UTF8.GetString(XmlIn)); }

        public string Delete(string UserId, string BusinessObject, string XmlParameters, string XmlIn) { return ErpServer.Call(UserId, "Delete", BusinessObject, XmlParameters, XmlIn); }

        public string Update(string UserId, string BusinessObject, string XmlParameters, string XmlIn) { return ErpServer.Call(UserId, "Update", BusinessObject, XmlParameters, XmlIn); }

        public string Update_Byte(string UserId, string BusinessObject, string XmlParameters, byte[] XmlIn) { return Update(UserId, BusinessObject, XmlParameters, Encoding.UTF8.GetString(XmlIn)); }
    }

    public class TransactionClass : ComObject, Transaction
    {
        static TransactionClass() { ExtensibleClassFactory.RegisterObjectCreationCallback(p => Marshal.GetIUnknownForObject(new object())); }

        public string Build(string UserId, string BusinessObject, string XmlIn) { return ErpServer.Call(UserId, "Build", BusinessObject, null, XmlIn); }

        public string Post(string UserId, string BusinessObject, string XmlParameters, string XmlIn) { return ErpServer.Call(UserId, "Post", BusinessObject, XmlParameters, XmlIn); }

        public object PostW(string UserId, string BusinessObject, string XmlParameters, string XmlIn) { return Encoding.UTF8.GetBytes(Post(UserId, BusinessObject, XmlParameters, XmlIn)); }

        public string Post_Byte(string UserId, string BusinessObject, string XmlParameters, byte[] XmlIn) { return Post(UserId, BusinessObject, XmlParameters, Encoding.UTF8.GetString(XmlIn)); }
    }
}
