// Stand-in for the ERP server (a host program, not rebuilt): one small in-process server shared by the
// Encore, sysproreportingservices and SYSPROWCFServicesClientLibrary40 stand-ins. See README.md.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ErpStandIn
{
    internal static class ErpServer
    {
        /// <summary>
        /// Sessions logged on: id -> operator and company
        /// </summary>
        private static readonly Dictionary<string, string[]> Sessions = new Dictionary<string, string[]>();

        public static string Logon(string Operator, string CompanyId)
        {
            if (string.IsNullOrEmpty(Operator) || string.IsNullOrEmpty(CompanyId))
            {
                throw new Exception("Logon refused: an operator and a company are required");
            }
            string UserId = Guid.NewGuid().ToString("N").ToUpper();
            lock (Sessions) { Sessions[UserId] = new[] { Operator, CompanyId }; }
            return UserId;
        }

        public static void Logoff(string UserId)
        {
            lock (Sessions)
            {
                if (UserId == null || !Sessions.Remove(UserId))
                {
                    throw NotLoggedOn(UserId);
                }
            }
        }

        /// <summary>
        /// A business object call: answers the method, business object, session's operator and company,
        /// and the parameters and XmlIn given back as elements
        /// </summary>
        public static string Call(string UserId, string Method, string BusinessObject, string XmlParameters, string XmlIn)
        {
            string[] Session;
            lock (Sessions)
            {
                if (UserId == null || !Sessions.TryGetValue(UserId, out Session))
                {
                    throw NotLoggedOn(UserId);
                }
            }
            // This stub runs no business object, unlike the ERP server, which executes the one
            // named. COMQER gets a message built from its ErrorCode and Parameter1 to Parameter3.
            // Every other call gets the method, business object, operator, company and inputs
            // echoed back.
            XmlDocument Answer = new XmlDocument();
            try
            {
                XmlElement Parameters = Element(Answer, "XmlParameters", XmlParameters);
                XmlElement In = Element(Answer, "XmlIn", XmlIn);
                if (BusinessObject == "COMQER")
                {
                    string Text = "Message " + In.SelectSingleNode(".//ErrorCode")?.InnerText;
                    foreach (XmlNode Parameter in In.SelectNodes(".//Parameter1|.//Parameter2|.//Parameter3"))
                    {
                        Text += " " + Parameter.InnerText;
                    }
                    Answer.LoadXml("<TranslatedMessages><MessageDetails><TranslatedMessage/></MessageDetails></TranslatedMessages>");
                    Answer.SelectSingleNode("//TranslatedMessage").InnerText = Text;
                    return Answer.OuterXml;
                }
                XmlNode Root = Answer.AppendChild(Answer.CreateElement("Response"));
                string[,] Values = { { "Method", Method }, { "BusinessObject", BusinessObject }, { "Operator", Session[0] }, { "Company", Session[1] } };
                for (int i = 0; i < Values.GetLength(0); i++)
                {
                    Root.AppendChild(Answer.CreateElement(Values[i, 0])).InnerText = Values[i, 1];
                }
                Root.AppendChild(Parameters);
                Root.AppendChild(In);
            }
            catch (XmlException ex)
            {
                return Error(ex.Message);
            }
            return Answer.OuterXml;
        }

        /// <summary>
        /// An answer holding only an ErrorDescription
        /// </summary>
        public static string Error(string Message)
        {
            XmlDocument Answer = new XmlDocument();
            Answer.AppendChild(Answer.CreateElement("Response")).AppendChild(Answer.CreateElement("ErrorDescription")).InnerText = Message;
            return Answer.OuterXml;
        }

        private static Exception NotLoggedOn(string UserId)
        {
            return new Exception("Refused: user id '" + UserId + "' is not logged on");
        }

        /// <summary>
        /// A new element holding the given XML
        /// </summary>
        private static XmlElement Element(XmlDocument Doc, string Name, string InnerXml)
        {
            XmlElement Element = Doc.CreateElement(Name);
            Element.InnerXml = InnerXml ?? string.Empty;
            return Element;
        }
    }
}
