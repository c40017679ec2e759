/*
 * Checks that SYSPROEncryption round-trips a string and an XmlDocument, and that ToBinary returns
 * UTF-8 bytes. It also checks that SYSPROInstance builds a SQL Server connection string from
 * encrypted company settings, where the Authentication value picks integrated security or a SQL
 * login.
 */
using System.Data.SqlClient;
using System.Xml;
using MelraVio;
using Xunit;

namespace MelraVio.Tests
{
    public class EncryptionTests
    {
        [Fact]
        public void EncryptedXmlStringDecryptsBackToTheXml()
        {
            SYSPROEncryption encryption = new SYSPROEncryption();
            string xml = "<CompanySettings><SQL>db01</SQL></CompanySettings>";

            string cipher = encryption.EncryptXMLString(xml);

            // The plain value must not appear in the cipher text, and decrypting must restore the
            // exact original string.
            Assert.DoesNotContain("db01", cipher);
            Assert.Equal(xml, encryption.DecryptString(cipher));
        }

        [Fact]
        public void ToBinaryGivesTheUtf8Bytes()
        {
            // 'A' is the single byte 0x41, and U+00E9 takes the two UTF-8 bytes C3 A9.
            Assert.Equal(new byte[] { 0x41, 0xC3, 0xA9 }, new SYSPROEncryption().ToBinary("A\u00E9"));
        }

        [Fact]
        public void EncryptedXmlDocumentDecryptsBackToTheDocument()
        {
            SYSPROEncryption encryption = new SYSPROEncryption();
            // The document is tried once bare and once with an XML declaration and a comment ahead
            // of the root. The comparison of OuterXml then demands that both are restored after
            // decryption.
            foreach (string xml in new[] { "", "<?xml version=\"1.0\"?><!-- order -->" })
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml + "<Order><Customer>0000001</Customer><Quantity>3</Quantity></Order>");
                string original = doc.OuterXml;

                XmlDocument encrypted = encryption.EncryptXMLDocument(doc);
                // LocalName is compared so that any namespace prefix on EncryptedData does not
                // matter.
                Assert.Equal("EncryptedData", encrypted.DocumentElement.LocalName);
                Assert.DoesNotContain("0000001", encrypted.OuterXml);

                Assert.Equal(original, encryption.DecryptXMLDocument(encrypted).OuterXml);
            }
        }

        [Fact]
        public void CompanyConnectionStringComesFromTheEncryptedSettings()
        {
            SYSPROInstance instance = new SYSPROInstance();
            // The {0} placeholder is the Authentication value: "0" for the first case and "1" for
            // the second.
            string settings = "<CompanySettings><SQL>sqlhost</SQL><DatabaseName>CompanyA</DatabaseName><Authentication>{0}</Authentication>" +
                              "<UserName>report</UserName><Password>secret</Password></CompanySettings>";
            string integrated = string.Format(settings, "0");
            Assert.Equal(integrated, instance.DecryptString(instance.EncryptString(integrated)));

            // The result is parsed with SqlConnectionStringBuilder, so the test checks values
            // rather than keyword spelling or order.
            SqlConnectionStringBuilder connection = new SqlConnectionStringBuilder(instance.GetCompanyConnectionString(instance.EncryptString(integrated)));
            Assert.Equal("sqlhost", connection.DataSource);
            Assert.Equal("CompanyA", connection.InitialCatalog);
            Assert.True(connection.IntegratedSecurity);
            // With Authentication 0, the UserName in the settings must not reach the connection
            // string.
            Assert.Equal("", connection.UserID);

            connection = new SqlConnectionStringBuilder(instance.GetCompanyConnectionString(instance.EncryptString(string.Format(settings, "1"))));
            Assert.False(connection.IntegratedSecurity);
            Assert.Equal("report", connection.UserID);
            Assert.Equal("secret", connection.Password);
        }
    }
}
