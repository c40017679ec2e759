using System;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

namespace MelraVio
{
    /// <summary>
    /// Encrypts an element of an XML document into an EncryptedData element (W3C XML Encryption, tripledes-cbc)
    /// and decrypts it back, using the TripleDES key it is given.
    /// </summary>
    internal class TrippleDESDocumentEncryption : IDisposable
    {
        private TripleDESCryptoServiceProvider Key;

        /// <summary>
        /// The document being encrypted or decrypted
        /// </summary>
        public XmlDocument Doc { get; private set; }

        public TrippleDESDocumentEncryption(XmlDocument Doc, TripleDESCryptoServiceProvider Key)
        {
            this.Doc = Doc;
            this.Key = Key;
        }

        /// <summary>
        /// Replaces the first element with the given name by its EncryptedData element
        /// </summary>
        public void Encrypt(string ElementName)
        {
            XmlElement Element = (XmlElement)this.Doc.GetElementsByTagName(ElementName)[0];
            EncryptedXml Exml = new EncryptedXml();
            EncryptedData Data = new EncryptedData();
            Data.Type = EncryptedXml.XmlEncElementUrl;
            Data.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncTripleDESUrl);
            Data.CipherData.CipherValue = Exml.EncryptData(Element, this.Key, false);
            EncryptedXml.ReplaceElement(Element, Data, false);
        }

        /// <summary>
        /// Replaces the EncryptedData element by the element it holds
        /// </summary>
        public void Decrypt()
        {
            XmlElement Element = (XmlElement)this.Doc.GetElementsByTagName("EncryptedData")[0];
            EncryptedData Data = new EncryptedData();
            Data.LoadXml(Element);
            EncryptedXml Exml = new EncryptedXml();
            Exml.ReplaceData(Element, Exml.DecryptData(Data, this.Key));
        }

        public void Clear()
        {
            this.Key.Clear();
        }

        public void Dispose()
        {
            this.Key.Dispose();
        }
    }
}
