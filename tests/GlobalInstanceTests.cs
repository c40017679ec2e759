using System.Configuration;
using System.Xml;
using MelraVio;
using Xunit;

namespace MelraVio.Tests
{
    public class GlobalInstanceTests
    {
        private static void LogOnQueryAndDispose(GlobalInstance global)
        {
            using (global)
            {
                global.SetOperatorDetails("ADMIN", "", "secret", "A", "");

                XmlDocument answer = new XmlDocument();
                answer.LoadXml(global.Query("INVQRY", "<Query><Key>A100</Key></Query>"));

                Assert.Equal("Query", answer.SelectSingleNode("/Response/Method").InnerText);
                Assert.Equal("INVQRY", answer.SelectSingleNode("/Response/BusinessObject").InnerText);
                Assert.Equal("ADMIN", answer.SelectSingleNode("/Response/Operator").InnerText);
                Assert.Equal("A", answer.SelectSingleNode("/Response/Company").InnerText);
                Assert.Equal("<Query><Key>A100</Key></Query>", answer.SelectSingleNode("/Response/XmlIn").InnerXml);
            }
        }

        [Fact]
        public void EncoreRouteLogsOnQueriesAndDisposes()
        {
            LogOnQueryAndDispose(new GlobalInstance("ENGLISH", "", "0", ""));
        }

        [Fact]
        public void ReportingServicesRouteLogsOnQueriesAndDisposes()
        {
            LogOnQueryAndDispose(new GlobalInstance("0", "", "", "2005", "127.0.0.1", "localhost", "", ""));
        }

        [Fact]
        public void WorkflowConstructorWithUseWcfTakesTheWcfRoute()
        {
            Assert.StartsWith("net.tcp://localhost", ConfigurationManager.AppSettings["usewcf"]);
            LogOnQueryAndDispose(new GlobalInstance("0", "", ""));
        }
    }
}
