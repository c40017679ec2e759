/*
 * Tests SYSPROInstance: how it finds its base directory in the registry, its business object
 * calls, translation, and how it reports errors. Most tests build an instance with the LogOn
 * helper and set operator details before making any business object call. They end with
 * DisposeSYSPROInstance.
 */
using System;
using System.IO;
using Microsoft.Win32;
using MelraVio;
using Xunit;
using static MelraVio.Tests.GlobalInstanceTests;

namespace MelraVio.Tests
{
    public class SYSPROInstanceTests
    {
        private static SYSPROInstance LogOn()
        {
            SYSPROInstance instance = new SYSPROInstance("0", "", "", "2005", "127.0.0.1", "localhost");
            instance.SetOperatorDetails("ADMIN", "", "secret", "A", "", "", "");
            return instance;
        }

        [Fact]
        public void BaseDirPathsAreLookedUpInTheRegistry()
        {
            string Main = Path.Combine(Path.GetTempPath(), "erp-main");
            string Second = Path.Combine(Path.GetTempPath(), "erp-second");
            // Writing under HKLM needs rights to change the machine registry. The try/finally
            // deletes only the two values and leaves the subkey in place.
            RegistryKey Key = Registry.LocalMachine.CreateSubKey(@"Software\SYSPRO\e.net solutions");
            Key.SetValue("BaseDir", Main);
            Key.SetValue("BaseDir5", Second);
            try
            {
                // The path is passed in upper case but the stored BaseDir5 value comes back, so
                // the match ignores case and returns the registry's own spelling.
                Assert.Equal(Second, new SYSPROInstance(Second.ToUpper(), "", "", "2005", "127.0.0.1", "localhost").BaseDirPath);
                // The number "5" picks the BaseDir5 value.
                Assert.Equal(Second, new SYSPROInstance("5", "", "", "2005", "127.0.0.1", "localhost").BaseDirPath);

                SYSPROInstance instance = new SYSPROInstance();
                // A parameterless instance resolves the same lookup when SetSessionParameters is
                // called.
                instance.SetSessionParameters(Main, "", "", "2005", "127.0.0.1", "localhost");
                Assert.Equal(Main, instance.BaseDirPath);

                // A path that matches no registry value throws InvalidProgramException.
                Assert.Throws<InvalidProgramException>(() => new SYSPROInstance(Main + "-unknown", "", "", "2005", "127.0.0.1", "localhost"));
            }
            finally
            {
                Key.DeleteValue("BaseDir");
                Key.DeleteValue("BaseDir5");
            }
        }

        [Fact]
        public void CallsBusinessObjectsWithAndWithoutCompanyCode()
        {
            SYSPROInstance instance = LogOn();
            // Each of the six operations is called twice, once without and once with the company
            // code "A".
            Func<string>[] Calls =
            {
                () => instance.CallBusinessObjectQuery("INVQRY", "<Query/>"), () => instance.CallBusinessObjectQuery("INVQRY", "<Query/>", "A"),
                () => instance.CallBusinessObjectBuild("SORRSH", "<Build/>"), () => instance.CallBusinessObjectBuild("SORRSH", "<Build/>", "A"),
                () => instance.CallBusinessObjectPost("SORTOI", "<Post/>", "<P/>"), () => instance.CallBusinessObjectPost("SORTOI", "<Post/>", "<P/>", "A"),
                () => instance.CallBusinessObjectAdd("INVSST", "<Add/>", "<P/>"), () => instance.CallBusinessObjectAdd("INVSST", "<Add/>", "<P/>", "A"),
                () => instance.CallBusinessObjectUpdate("INVSST", "<Update/>", "<P/>"), () => instance.CallBusinessObjectUpdate("INVSST", "<Update/>", "<P/>", "A"),
                () => instance.CallBusinessObjectDelete("INVSST", "<Delete/>", "<P/>"), () => instance.CallBusinessObjectDelete("INVSST", "<Delete/>", "<P/>", "A")
            };
            foreach (Func<string> Call in Calls)
            {
                string Answer = Call();
                // Trimming the input strips its brackets, slash and spaces, so "<Query/>" becomes
                // "Query". Comparing that with the Method field shows that each call reached the
                // matching method.
                Assert.Equal(Part(Answer, "Method"), Part(Answer, "XmlIn").Trim('<', '/', '>', ' '));
                Assert.Equal("ADMIN", Part(Answer, "Operator"));
            }
            Assert.Equal("<P />", Part(instance.CallBusinessObjectPost("SORTOI", "<Post/>", "<P/>"), "XmlParameters"));

            // The values contain braces. The second argument, now set, shows up as Operator in
            // place of "ADMIN", and the braces arrive unchanged in both the query and the post
            // answers.
            instance.SetOperatorDetails("ADMIN", "AD{1}", "pass}word{", "A", "", "", "{Token}");
            Assert.Equal("AD{1}", Part(instance.CallBusinessObjectQuery("INVQRY", "<Query/>"), "Operator"));
            Assert.Equal("AD{1}", Part(instance.CallBusinessObjectPost("SORTOI", "<Post/>", "<P/>"), "Operator"));

            string Local = Path.GetTempFileName();
            try
            {
                // The answer is written to the local file instead of being returned.
                instance.CallBusinessObjectQueryFileToClient("INVQRY", "<Query><Key>A1</Key></Query>", Local);
                Assert.Equal("<Query><Key>A1</Key></Query>", Part(File.ReadAllText(Local), "XmlIn"));

                // The file contents become the posted XmlIn, and the parameters come back
                // normalized as "<Parameters />".
                File.WriteAllText(Local, "<Item>C3</Item>");
                string Answer = instance.CallBusinessObjectPostFileToServer("SORTOI", "<Parameters/>", Local);
                Assert.Equal("<Item>C3</Item>", Part(Answer, "XmlIn"));
                Assert.Equal("<Parameters />", Part(Answer, "XmlParameters"));
            }
            finally
            {
                File.Delete(Local);
            }
            instance.DisposeSYSPROInstance();
        }

        [Fact]
        public void TranslatesPhrasesAndMessages()
        {
            SYSPROInstance instance = new SYSPROInstance("0", "", "", "2005", "127.0.0.1", "localhost", true, "FRENCH");
            instance.SetOperatorDetails("ADMIN", "", "secret", "A", "", "", "");

            // With either flag value, the phrase comes back unchanged here.
            Assert.Equal("Save & Close", instance.Translate("Save & Close", true));
            Assert.Equal("Save & Close", instance.Translate("Save & Close", false));
            // Up to three substitution values are appended to the message, separated by spaces.
            Assert.Equal("Message 100123", instance.GetTranslatedMessage("100123"));
            Assert.Equal("Message 100123 X", instance.GetTranslatedMessage("100123", "X"));
            Assert.Equal("Message 100123 X Y", instance.GetTranslatedMessage("100123", "X", "Y"));
            Assert.Equal("Message 100123 X Y Z", instance.GetTranslatedMessage("100123", "X", "Y", "Z"));

            instance.DisposeSYSPROInstance();
            // A second dispose does not throw, but Translate afterwards throws
            // NullReferenceException.
            instance.DisposeSYSPROInstance();
            Assert.Throws<NullReferenceException>(() => instance.Translate("Save", false));
        }

        [Fact]
        public void ErrorDescriptionsThrowUnlessTurnedOffOrFromCOMGET()
        {
            SYSPROInstance instance = LogOn();

            // By default a malformed query throws, but for COMGET the ErrorDescription is
            // returned.
            Assert.Throws<Exception>(() => instance.CallBusinessObjectQuery("INVQRY", "<Query><Key>"));
            Assert.Contains("<ErrorDescription>", instance.CallBusinessObjectQuery("COMGET", "<Query><Key>"));

            // With ThrowExceptions turned off, the same malformed INVQRY query returns its error
            // text instead of throwing.
            instance.ThrowExceptions = false;
            Assert.Contains("<ErrorDescription>", instance.CallBusinessObjectQuery("INVQRY", "<Query><Key>"));
            instance.DisposeSYSPROInstance();
        }
    }
}
