using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using MelraVio;
using Xunit;

namespace MelraVio.Tests
{
    public class GlobalInstanceTests
    {
        /// <summary>
        /// A GlobalInstance on the route named: WCF comes from the Workflow constructor and tests/App.config's usewcf
        /// </summary>
        private static GlobalInstance Connect(string Route)
        {
            // Any route name other than Encore and ReportingServices, including "WCF", falls
            // through to the three-argument constructor.
            return Route == "Encore" ? new GlobalInstance("ENGLISH", "", "0", "")
                 : Route == "ReportingServices" ? new GlobalInstance("0", "", "", "2005", "127.0.0.1", "localhost", "", "")
                 : new GlobalInstance("0", "", "");
        }

        /// <summary>
        /// Connected and logged on as ADMIN (network user name left blank) in company A
        /// </summary>
        private static GlobalInstance LogOn(string Route)
        {
            GlobalInstance global = Connect(Route);
            global.SetOperatorDetails("ADMIN", "", "secret", "A", "");
            return global;
        }

        /// <summary>
        /// The inner XML of one element of the stand-in's answer
        /// </summary>
        internal static string Part(string Answer, string Name)
        {
            XmlDocument Doc = new XmlDocument();
            Doc.LoadXml(Answer);
            // The path starts at the Response root, so an answer with a different root, such as
            // the COMQER message answer, gives a null node, and reading InnerXml then throws
            // NullReferenceException.
            return Doc.SelectSingleNode("/Response/" + Name).InnerXml;
        }

        [Theory, InlineData("Encore"), InlineData("ReportingServices"), InlineData("WCF")]
        public void LogsOnQueriesAndDisposes(string Route)
        {
            using (GlobalInstance global = LogOn(Route))
            {
                string Answer = global.Query("INVQRY", "<Query><Key>A100</Key></Query>");

                Assert.Equal("Query", Part(Answer, "Method"));
                Assert.Equal("INVQRY", Part(Answer, "BusinessObject"));
                Assert.Equal("ADMIN", Part(Answer, "Operator"));
                Assert.Equal("A", Part(Answer, "Company"));
                Assert.Equal("<Query><Key>A100</Key></Query>", Part(Answer, "XmlIn"));
            }
        }

        [Theory, InlineData("Encore"), InlineData("ReportingServices"), InlineData("WCF")]
        public void PostsAndBuildsTransactions(string Route)
        {
            using (GlobalInstance global = LogOn(Route))
            {
                string Answer = global.Post("SORTOI", "<Parameters><Validate>Y</Validate></Parameters>", "<Orders/>");
                Assert.Equal("Post", Part(Answer, "Method"));
                Assert.Equal("<Parameters><Validate>Y</Validate></Parameters>", Part(Answer, "XmlParameters"));
                // XmlDocument writes an empty element with a space before "/>", which is why
                // "<Orders/>" comes back as "<Orders />".
                Assert.Equal("<Orders />", Part(Answer, "XmlIn"));

                Answer = global.Build("SORRSH", "<Build><Order>100</Order></Build>");
                Assert.Equal("Build", Part(Answer, "Method"));
                Assert.Equal("<Build><Order>100</Order></Build>", Part(Answer, "XmlIn"));

                byte[] Bytes = global.PostW("SORTOI", "<Parameters/>", "<Orders><Order>7</Order></Orders>");
                // PostW returns the answer as UTF-8 bytes, so they are decoded before the XmlIn is
                // read.
                Assert.Equal("<Orders><Order>7</Order></Orders>", Part(Encoding.UTF8.GetString(Bytes), "XmlIn"));
                byte[] XmlIn = Encoding.UTF8.GetBytes("<Orders><Order>8</Order></Orders>");
                if (Route == "ReportingServices")
                {
                    // Assert.Throws requires exactly Exception, not a subclass, so this route must
                    // throw a plain Exception that contains "not supported".
                    Assert.Contains("not supported", Assert.Throws<Exception>(() => global.PostW_Byte("SORTOI", "<Parameters/>", XmlIn)).Message);
                }
                else
                {
                    Assert.Equal("<Orders><Order>8</Order></Orders>", Part(global.PostW_Byte("SORTOI", "<Parameters/>", XmlIn), "XmlIn"));
                }
            }
        }

        [Theory, InlineData("Encore"), InlineData("ReportingServices"), InlineData("WCF")]
        public void MaintainsSetupData(string Route)
        {
            using (GlobalInstance global = LogOn(Route))
            {
                Assert.Equal("Add", Part(global.Add("INVSST", "<Parameters/>", "<Item>A1</Item>"), "Method"));
                Assert.Equal("Update", Part(global.Update("INVSST", "<Parameters/>", "<Item>A1</Item>"), "Method"));
                string Answer = global.Delete("INVSST", "<Parameters><Mode>D</Mode></Parameters>", "<Item>A1</Item>");
                Assert.Equal("Delete", Part(Answer, "Method"));
                Assert.Equal("<Parameters><Mode>D</Mode></Parameters>", Part(Answer, "XmlParameters"));
                Assert.Equal("<Item>A1</Item>", Part(Answer, "XmlIn"));

                byte[] XmlIn = Encoding.UTF8.GetBytes("<Item>B2</Item>");
                if (Route == "ReportingServices")
                {
                    // Both byte-array setup calls are refused on this route in the same way as
                    // PostW_Byte.
                    Assert.Contains("not supported", Assert.Throws<Exception>(() => global.AddW("INVSST", "<Parameters/>", XmlIn)).Message);
                    Assert.Contains("not supported", Assert.Throws<Exception>(() => global.UpdateW("INVSST", "<Parameters/>", XmlIn)).Message);
                }
                else
                {
                    Assert.Equal("<Item>B2</Item>", Part(global.AddW("INVSST", "<Parameters/>", XmlIn), "XmlIn"));
                    Assert.Equal("Update", Part(global.UpdateW("INVSST", "<Parameters/>", XmlIn), "Method"));
                }
            }
        }

        [Theory, InlineData("Encore"), InlineData("ReportingServices"), InlineData("WCF")]
        public void FileJobsReadAndWriteLocalFiles(string Route)
        {
            // The folder name is unique, and the finally block deletes it even when an assertion
            // fails.
            string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            try
            {
                using (GlobalInstance global = LogOn(Route))
                {
                    string Result = Path.Combine(Folder, "result.xml");
                    // The answer is written to the file at Result, and the test reads it back to
                    // check the echoed XmlIn.
                    global.QueryFileToClient("INVQRY", "<Query><Key>A100</Key></Query>", Result);
                    Assert.Equal("<Query><Key>A100</Key></Query>", Part(File.ReadAllText(Result), "XmlIn"));

                    string Document = Path.Combine(Folder, "document.xml");
                    File.WriteAllText(Document, "<Item>C3</Item>");
                    // The document's file content is sent as the XmlIn, so the answer echoes
                    // "<Item>C3</Item>".
                    string Added = global.SetupAddFileToServer("INVSST", "<Parameters><Mode>A</Mode></Parameters>", Document);
                    Assert.Equal("Add", Part(Added, "Method"));
                    Assert.Equal("<Item>C3</Item>", Part(Added, "XmlIn"));
                    Assert.Equal("<Parameters><Mode>A</Mode></Parameters>", Part(Added, "XmlParameters"));
                    string Posted = global.PostFileToServer("SORTOI", "<Parameters/>", Document);
                    // The two routes return different things: ReportingServices returns the full
                    // answer, whose XmlIn is the file content, while the other routes return just
                    // the text "Done".
                    Assert.Equal(Route == "ReportingServices" ? "<Item>C3</Item>" : "Done", Route == "ReportingServices" ? Part(Posted, "XmlIn") : Posted);

                    // A missing file must surface as FileNotFoundException rather than as an error
                    // answer.
                    Assert.Throws<FileNotFoundException>(() => global.PostFileToServer("SORTOI", "<Parameters/>", Path.Combine(Folder, "missing.xml")));
                }
            }
            finally
            {
                Directory.Delete(Folder, true);
            }
        }

        [Theory, InlineData("Encore"), InlineData("ReportingServices"), InlineData("WCF")]
        public void TranslatesMessagesWithTheirParameters(string Route)
        {
            using (GlobalInstance global = LogOn(Route))
            {
                Assert.Equal("Message 100123", global.GetTranslatedMessage("100123"));
                Assert.Equal("Message 100123 A100", global.GetTranslatedMessage("100123", "A100"));
                Assert.Equal("Message 100123 A100 <B>", global.GetTranslatedMessage("100123", "A100", "<B>"));
            }
        }

        [Theory, InlineData("Encore"), InlineData("ReportingServices"), InlineData("WCF")]
        public void ThrowExceptionsRaisesErrorsAndRefusesABlankOperator(string Route)
        {
            using (GlobalInstance global = LogOn(Route))
            {
                global.ThrowExceptions = false;
                Assert.Contains("<ErrorDescription>", global.Query("INVQRY", "<Query><Key>"));

                global.ThrowExceptions = true;
                // With ThrowExceptions on, the same ErrorDescription must be raised as a plain
                // Exception.
                Assert.Throws<Exception>(() => global.Query("INVQRY", "<Query><Key>"));
            }

            GlobalInstance refused = Connect(Route);
            refused.ThrowExceptions = true;
            Assert.Throws<Exception>(() =>
            {
                refused.SetOperatorDetails("", "", "", "A", "");
                refused.Query("INVQRY", "<Query/>");
            });
        }

        /// <summary>
        /// Runs the Workflow constructor, logs on and queries in an AppDomain whose config file holds the given
        /// appSettings, and gives back the route GlobalInstance took
        /// </summary>
        private static ActualInfrastructure WorkflowRoute(string AppSettings)
        {
            string ConfigFile = Path.GetTempFileName();
            File.WriteAllText(ConfigFile, "<configuration><appSettings>" + AppSettings + "</appSettings></configuration>");
            // ConfigurationFile makes the new domain read the temporary appSettings.
            // ApplicationBase points at the test folder so that the domain can load the same
            // assemblies.
            AppDomainSetup Setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = ConfigFile };
            AppDomain Domain = AppDomain.CreateDomain("Workflow", null, Setup);
            try
            {
                // The callback uses no local of this method and returns its result only through
                // the domain's data slot under the name "Route".
                Domain.DoCallBack(() =>
                {
                    using (GlobalInstance global = new GlobalInstance("0", "", ""))
                    {
                        global.SetOperatorDetails("ADMIN", "", "", "A", "");
                        Assert.Equal("Query", Part(global.Query("INVQRY", "<Query/>"), "Method"));
                        // The route is read by reflection from the private InfrastructureInUse
                        // field. Its ActualInfrastructure value is an enum, so it can pass between
                        // domains through SetData and GetData.
                        FieldInfo Route = typeof(GlobalInstance).GetField("InfrastructureInUse", BindingFlags.NonPublic | BindingFlags.Instance);
                        AppDomain.CurrentDomain.SetData("Route", Route.GetValue(global));
                    }
                });
                return (ActualInfrastructure)Domain.GetData("Route");
            }
            finally
            {
                // The finally block unloads the domain and deletes the temporary config file even
                // when an assertion inside the callback fails.
                AppDomain.Unload(Domain);
                File.Delete(ConfigFile);
            }
        }

        /// <summary>
        /// A usewcf value gives WCF whatever its scheme, with or without a scheme, and even when ip
        /// is also set. Host and port without usewcf give ReportingServices, and blank ip and host
        /// give Encore.
        /// </summary>
        [Theory]
        [InlineData("<add key='usewcf' value='net.pipe://localhost/SYSPROWCFService'/>", ActualInfrastructure.WCF)]
        [InlineData("<add key='usewcf' value='net.tcp://localhost:31001/SYSPROWCFService'/><add key='ip' value='127.0.0.1'/>", ActualInfrastructure.WCF)]
        [InlineData("<add key='usewcf' value='http://localhost:31002/SYSPROWCFService'/>", ActualInfrastructure.WCF)]
        [InlineData("<add key='usewcf' value='https://localhost:31003/SYSPROWCFService'/>", ActualInfrastructure.WCF)]
        [InlineData("<add key='usewcf' value='localhost:31001'/>", ActualInfrastructure.WCF)]
        [InlineData("<add key='host' value='localhost'/><add key='port' value='2005'/>", ActualInfrastructure.ReportingServices)]
        [InlineData("<add key='ip' value=''/><add key='host' value=''/>", ActualInfrastructure.Encore)]
        public void WorkflowConstructorTakesTheRouteFromAppSettings(string AppSettings, ActualInfrastructure Route)
        {
            Assert.Equal(Route, WorkflowRoute(AppSettings));
        }
    }
}
