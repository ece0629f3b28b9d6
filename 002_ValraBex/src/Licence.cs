using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Windows.Forms;

namespace ValraBex
{
    /// <summary>
    /// Checks a key that sits between start and end markers as Base64 UTF-8 XML carrying an XML
    /// signature.
    /// </summary>
    class Licence
    {
        /// <summary>
        /// Returns true only when the signature checks out against the embedded RSA public key;
        /// otherwise error holds the reason, and name and num may be partly filled.
        /// </summary>
        public static bool Verify(string orig, out string name, out string num, out string error)
        {
            // The out values start empty, so every early return leaves them set.
            name = "";
            num = "";
            error = "";

            // Load public key

            Stream stream = typeof(Licence).Assembly.GetManifestResourceStream(Settings.DecodeString("P mdta 2JaZzptbVpc Y SdCZ19oJ2BiXw.."));
            if (stream == null)
            {
                error = Settings.DecodeString("RWJcXm dsXh ls YmBnWm1u a 14Zb1plY l 1a bWJ oZxlfWmJlXl0n");
                return false;
            }
            StreamReader reader = new StreamReader(stream);
            string keystring = reader.ReadToEnd();
            reader.Close();

            RSACryptoServiceProvider key = new RSACryptoServiceProvider();
            key.FromXmlString(keystring);

            // Extract data and certificate

            string start = Settings.DecodeString("JiY mGT5nbWtiW mc ZOm1tWlxh GUViXF5nb F4ZO2VoXGQZJiYm");
            string end = Settings.DecodeString("JiY mGT5 nXR l o X xk,Z2 1rYlpnGTpt bVpcYRl FYlxeZ2 xeG TtlaFxkGSYmJg..");

            int startpos = orig.IndexOf(start);
            int endpos = orig.IndexOf(end);

            // A missing marker, or an end marker before the start one, is rejected before any
            // Substring call could throw.
            if (startpos == -1 || endpos == -1 || startpos > endpos)
            {
                error = Settings.DecodeString("U mhu a xllYlxeZ2xe GWRech libBlnaG0Zb1plYl0n GR lCb R lsYWhuZ V0ZZWhoZBlsaGZebWFiZ2A ZZWJk XhltYWJsMwYDBgM.") + start + Settings.DecodeString("BgM6WjtbPFw9XT5eP19AYE FhQmJ DY0RkRWVGZkd nSGh JaUpq S 2tMbE1 tTm5Pb1B wUXFSclNzBgM6 W j tbPFw9XT 5eP19AYEFhQmJ D Y0 RkR WVGZkd nSG hJaUpqS2tMbE1tTm5 Pb1B wUXFSclNzBgM6WjtbPFw9XT5eP19AY EFhQmJDY0 RkRWVGZkdn S G hJaUpq S2tMbE1tTm5Pb1BwUXFSclNzBgM.") + end;
                return false;
            }

            // Extract data

            string data;

            // Exception fallbacks make bad bytes throw instead of turning quietly into replacement
            // characters, so broken input ends in the catch.
            Encoding utf8 = Encoding.GetEncoding(65001, new EncoderExceptionFallback(), new DecoderExceptionFallback());
            Encoding cp1252 = Encoding.GetEncoding(1252, new EncoderExceptionFallback(), new DecoderExceptionFallback());

            try
            {
                startpos += start.Length;
                // Trimming removes the line breaks and spaces that pasting usually adds around the
                // Base64 block.
                orig = orig.Substring(startpos, endpos - startpos).Trim();

                byte[] bytes = Convert.FromBase64String(orig);
                data = utf8.GetString(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                error = Settings.DecodeString("RWJcXmds X hlfWmJ l Xl0 ZbW gZX V5caF1eMxk.") + ex.Message;
                return false;
            }

            // Parse message

            XmlDocument document;

            try
            {
                document = new XmlDocument();
                // With no resolver, external entities and DTDs in the key text are never fetched.
                document.XmlResolver = null;
                document.LoadXml(data);
            }
            catch (Exception ex)
            {
                error = Settings.DecodeString("R WJc XmdsXhldXlxo XV5dGUhEJ Rl b bm0ZX1piZV 5dGW1oGW laa 2xeGVFGRTMZ") + ex.Message;
                return false;
            }

            // Decode and verify

            try
            {
                SignedXml signedXml = new SignedXml(document);
                XmlNode node = document.GetElementsByTagName(Settings.DecodeString("TGJgZ1ptbmte"), Settings.DecodeString("Y W1taTMoKHBwc CdwLCdoa 2AoKykpK SgpMihxZmVdbGJgHA..")).Item(0);
                signedXml.LoadXml((XmlElement) node);

                // Name, number and code are read before the signature is checked, so they may be
                // filled even when false is returned.
                name = document.GetElementsByTagName(Settings.DecodeString("Z1pmXg..")).Item(0).InnerText;
                try
                {
                    // A name stored as UTF-8 bytes but read as CP-1252 characters is put back
                    // together here; the exception fallbacks make any other name throw and stay as
                    // it is.
                    name = utf8.GetString(cp1252.GetBytes(name.ToCharArray()));
                }
                catch (ArgumentException) { } // The name was not stored as UTF-8 bytes read as CP-1252 characters, so it is kept as it is.
                num = document.GetElementsByTagName(Settings.DecodeString("b F 5rYlpl")).Item(0).InnerText;
                string code = document.GetElementsByTagName(Settings.DecodeString("X GhuZ20.")).Item(0).InnerText;
                // Any code other than the expected value is added to the shown name.
                if (code != Settings.DecodeString("Kg..")) name += Settings.DecodeString("GSE.") + code + Settings.DecodeString("GW5sXmtsIg..");

                if (!signedXml.CheckSignature(key))
                {
                    error = Settings.DecodeString("RWJcXm dsXh ls YmBnWm1u a 14Zb1plY l 1a bWJ oZxlfWmJlXl0n");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                error = Settings.DecodeString("RW JcX mdsXh ldXlxoXV5dGVpnXRlRRkU ZaVprbF 5 dJRlbbm0ZX1pi Z V 5dGW1 oGW9aZWJdWm1eMxk.") + ex.Message;
                return false;
            }
        }

    }
}
