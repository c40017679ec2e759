/*
 * Encrypts and decrypts XML with triple-DES, using the key and IV from SYSPROKeys, through
 * TrippleDESDocumentEncryption. EncryptXMLString and DecryptString are a pair: the first wraps a
 * fragment in a SysproSecrets element and returns only the cipher text. The second rebuilds an XML
 * Encryption envelope around that text and returns the decrypted fragment.
 */
using System;
using System.Text;
using System.Xml;
using System.Security.Cryptography.Xml;

using System.Security.Cryptography;

namespace MelraVio
{
    public class SYSPROEncryption
    {
        public string EncryptXMLString(string XMLStringToEncrypt)
        {
            XmlDocument tempDoc = new XmlDocument();
            tempDoc.XmlResolver = null;
            tempDoc.PreserveWhitespace = true;
            // The input is wrapped in a SysproSecrets root so a fragment or plain text becomes a
            // single element to encrypt. Input that is not well-formed inside that root makes
            // LoadXml throw.
            tempDoc.LoadXml(string.Format("<SysproSecrets>{0}</SysproSecrets>", XMLStringToEncrypt));	
            TripleDESCryptoServiceProvider TDip = new TripleDESCryptoServiceProvider();
			try
            {
                if (XMLStringToEncrypt != null || XMLStringToEncrypt == "") 
                {
                    
                    TDip.Key = SYSPROKeys.SYSDESKey;
                    TDip.IV = SYSPROKeys.SYSDESIV;
			       TrippleDESDocumentEncryption TDde = new TrippleDESDocumentEncryption(tempDoc, TDip);
			       TDde.Encrypt("SysproSecrets");
			       // Only the content of the first CipherValue is returned, so the caller gets
			       // bare cipher text without the envelope, and DecryptString has to rebuild it.
			       XmlNodeList tNodeList = TDde.Doc.GetElementsByTagName("CipherValue");
			       TDde.Clear();
			       TDde.Dispose();
			       return tNodeList.Item(0).InnerXml;
                }
		        return string.Empty;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                tempDoc = null;
                TDip = null;
            }
        }

        public string DecryptString(string EncryptedString)
        {
            StringBuilder sb = new StringBuilder();
            XmlDocument TempDoc = new XmlDocument();
            TempDoc.XmlResolver = null;
	        if (EncryptedString != null ) 
            {
                // The envelope uses the W3C XML Encryption namespace and declares triple-DES CBC.
                // string.Format places EncryptedString into the CipherValue placeholder.
                sb.Append("<EncryptedData Type='http://www.w3.org/2001/04/xmlenc#Element' ");
                sb.Append("xmlns='http://www.w3.org/2001/04/xmlenc#'>");
                sb.Append("<EncryptionMethod Algorithm='http://www.w3.org/2001/04/xmlenc#tripledes-cbc' />");
                sb.Append("<CipherData><CipherValue>{0}</CipherValue></CipherData></EncryptedData>");  
                TempDoc.PreserveWhitespace = true;
                TempDoc.LoadXml(string.Format(sb.ToString(), EncryptedString));
                TripleDESCryptoServiceProvider TDip = new TripleDESCryptoServiceProvider();
                TDip.Key = SYSPROKeys.SYSDESKey;
                TDip.IV = SYSPROKeys.SYSDESIV;
                //Decrypt String must pass doc with element 'CipherValue'
                TrippleDESDocumentEncryption TDde = new TrippleDESDocumentEncryption(TempDoc, TDip);
		        try 
                {
			        TDde.Decrypt();
			       // After decryption, the SysproSecrets element added by EncryptXMLString must be
			       // the document root for this lookup to find it. Its inner XML is the original
			       // fragment.
			       return TDde.Doc.SelectSingleNode("SysproSecrets").InnerXml;
		        }
                catch (Exception ex)
                {
                    throw ex;
                }
			    finally 
                {
                    TDde.Clear();
                    TDde.Dispose();
                    sb = null;
                    TempDoc = null;
                }
	        }
	        // A null EncryptedString yields an empty string rather than an exception.
	        return string.Empty;
        }

        public XmlDocument EncryptXMLDocument(XmlDocument xmldoc) 
        {
            TripleDESCryptoServiceProvider TDip = new TripleDESCryptoServiceProvider();
            TDip.Key = SYSPROKeys.SYSDESKey;
            TDip.IV = SYSPROKeys.SYSDESIV;
            TrippleDESDocumentEncryption TDde = new TrippleDESDocumentEncryption(xmldoc, TDip);
            try 
            {
                // Encrypt is given the root element's name, so the root element is the one
                // encrypted.
                TDde.Encrypt(xmldoc.DocumentElement.Name);
		        return TDde.Doc;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                TDde.Clear();
                TDde.Dispose();
                TDde = null;
                TDip = null;
            }
        }
			
        public XmlDocument DecryptXMLDocument(XmlDocument xmldoc) 
        {
            TripleDESCryptoServiceProvider TDip = new TripleDESCryptoServiceProvider();
            TDip.Key = SYSPROKeys.SYSDESKey;
            TDip.IV = SYSPROKeys.SYSDESIV;
            TrippleDESDocumentEncryption TDde =	new TrippleDESDocumentEncryption(xmldoc, TDip);
            try 
            {
			    TDde.Decrypt();
			    return TDde.Doc;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                TDde.Clear();
                TDde.Dispose();
                TDde = null;
                TDip = null;
            }
        }
			
        public byte[] ToBinary(string InputStr) 
        {
            try
            {
                // A null input makes GetBytes throw ArgumentNullException, which is rethrown to
                // the caller.
                return Encoding.GetEncoding("UTF-8").GetBytes(InputStr);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
