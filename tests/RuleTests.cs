/*
 * Pins down the low-level rules the rest of the code leans on. These cover the TLV length format,
 * hex and UTF-8 conversions, and tag-delimited substring extraction. They also cover RSA message
 * signatures and AES storage of a private key bound to a device identity. Each fact builds its
 * input, calls one utility, and compares the result against fixed literals or a round trip.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using com.galvorio.lynx.security;
using com.galvorio.lynx.util;
using Xunit;

namespace com.galvorio.lynx.tests
{
    /// <summary>
    /// The TLV and hex rules that every packager rests on.
    /// </summary>
    public class EncodingTests
    {
        [Fact]
        public void tlvLengthIsWrittenInOneOrTwoBytesAndNotPast16383()
        {
            // Lengths up to 127 take one byte. Longer ones split into 7-bit groups, with the high
            // bit set on every byte but the last: 200 is 1*128+72, written 0x81 0x48.
            Assert.Equal("7f", TlvUtils.getTLVFormatLenght(127));
            Assert.Equal("8148", TlvUtils.getTLVFormatLenght(200));
            // 16383 is 127*128+127, the largest value two bytes can carry, so 16384 must throw.
            Assert.Equal("ff7f", TlvUtils.getTLVFormatLenght(16383));
            Assert.ThrowsAny<Exception>(() => TlvUtils.getTLVFormatLenght(16384));
            Assert.ThrowsAny<Exception>(() => TlvUtils.getTLVFormatLenght(-1));
        }

        [Fact]
        public void tlvLengthIsReadInOneTwoOrThreeBytes()
        {
            // Three TLVs back to back: tag 01 holds one byte, and tag 02 has the two-byte length
            // 200. Tag 03 has the three-byte length 81 82 03, which is 1*16384+2*128+3 = 16643.
            // Each value is padded with enough hex digits to match its length.
            string hex = "0101ab" + "028148" + new string('c', 2 * 200) + "03818203" + new string('d', 2 * 16643);
            TLVFather father = new TlvUtils().builderTlvList(hex);
            Assert.Equal(new[] { 1, 200, 16643 }, father.tlvs.Select(tlv => tlv.Length));
            Assert.Equal("ab", father.tlvs[0].Value);
        }

        [Fact]
        public void tlvValuePastTheEndOrLengthOfFiveBytesIsRejected()
        {
            // The first input declares length 5 but leaves only two value bytes. The second keeps
            // setting the high bit in its length bytes past three bytes.
            Assert.ThrowsAny<Exception>(() => new TlvUtils().builderTlvList("0105abcd"));
            Assert.ThrowsAny<Exception>(() => new TlvUtils().builderTlvList("01818181818101"));
        }

        [Fact]
        public void textGoesToHexAndBackAsUtf8()
        {
            string name = "Café 网络";
            // Hex is upper case and works on UTF-8 bytes: é becomes C3 A9, and each of the last
            // two characters takes three bytes.
            Assert.Equal("436166C3A920E7BD91E7BB9C", HEXUtils.stringToHex(name));
            Assert.Equal(name, HEXUtils.hexToString(HEXUtils.stringToHex(name)));
            Assert.Equal(name + "\n", HEXUtils.unicodeToString(HEXUtils.stringToUnicode(name + "\n")));
        }

        [Fact]
        public void numbersAndBytesTakeFixedWidthHex()
        {
            Assert.Equal("0a", HEXUtils.intToHex(10));
            // Only the low byte is kept, so -1 becomes ff.
            Assert.Equal("ff", HEXUtils.intToHex(-1));
            // Fixed widths: 100000 is 0x186a0, padded to eight digits, and 300 is 0x12c, padded to
            // four.
            Assert.Equal("000186a0", HEXUtils.int2Uint32Hex(100000));
            Assert.Equal("012c", HEXUtils.int2Uint16Hex(300));
            // A signed byte value maps to its unsigned one, so -1 becomes 255.
            Assert.Equal(255, HEXUtils.byteToInt(-1));
            Assert.Equal("0AFF", HEXUtils.byteToHex(new byte[] { 0x0A, 0xFF }));
            // Parsing accepts lower case and skips the space.
            Assert.Equal(new byte[] { 0x0A, 0xFF }, HEXUtils.hexToBytes("0a ff"));
        }
    }

    /// <summary>
    /// The message, signature and key rules that the handshake rests on.
    /// </summary>
    public class SecurityTests
    {
        /// <summary>
        /// Each test gets a fresh 2048-bit key, since xUnit builds a new instance of the class for
        /// each fact.
        /// </summary>
        private RSACryptoServiceProvider mRsa = new RSACryptoServiceProvider(2048);

        [Fact]
        public void middleStringWithoutHeadIsEmptyAndWithoutTailRunsToTheEnd()
        {
            Assert.Equal("x", HwXMLUtil.GetMiddleString("<A>x</A>", "<A>", "</A>"));
            Assert.Equal("", HwXMLUtil.GetMiddleString("<A>x</A>", "<B>", "</A>"));
            // A missing tail makes the result run to the end; the true flag keeps the head in the
            // result.
            Assert.Equal("x<C>", HwXMLUtil.GetMiddleString("<A>x<C>", "<A>", "</A>"));
            Assert.Equal("<A>x<C>", HwXMLUtil.GetMiddleString("<A>x<C>", "<A>", "</A>", true));
            // The tail is looked for only after the head, so identical markers still yield the
            // text between them.
            Assert.Equal("x", HwXMLUtil.GetMiddleString("|x|", "|", "|"));
        }

        [Fact]
        public void alteredMessageFailsItsSignatureCheck()
        {
            string xml = HwFormatUtil.TransMsg2XML(new HwMessage("S1", HwSession.RECEIVE_END_VERIFY, "hello"), mRsa.ToXmlString(true));
            Assert.True(signatureHolds(xml));
            // Changing one letter inside the message body changes its hash, so the stored
            // signature no longer matches.
            Assert.False(signatureHolds(xml.Replace("hello", "hellO")));
        }

        private bool signatureHolds(string xml)
        {
            string hash = "";
            // Hashes only the text between the Message tags, then checks that hash with the public
            // key against the signature parsed back out of the XML.
            HwSecurityUtil.GetHash(HwXMLUtil.GetMiddleString(xml, "<Message>", "</Message>"), ref hash);
            return HwSecurityUtil.SignatureDeformatter(mRsa.ToXmlString(false), hash, HwFormatUtil.TransXML2Msg(xml).getSignature());
        }

        [Fact]
        public void privateKeyDecryptsOnlyUnderItsOwnDeviceIdentity()
        {
            string privateKey = mRsa.ToXmlString(true);
            string publicKey = mRsa.ToXmlString(false);
            byte[] salt = HwSecurityUtil.getSalt();
            // Decoding must be given the same identity string, public key and salt.
            string stored = HwSecurityUtil.AESEncode(privateKey, "Vendor--Board--1", publicKey, salt);

            Assert.Equal(privateKey, HwSecurityUtil.AESDecode(stored, "Vendor--Board--1", publicKey, salt));
            // Stays null when decoding throws, and null still differs from the private key, so
            // either failure mode passes.
            string other = null;
            try
            {
                other = HwSecurityUtil.AESDecode(stored, "Vendor--Board--2", publicKey, salt);
            }
            catch (CryptographicException)
            {
                // Most wrong keys end in bad padding.
            }
            Assert.NotEqual(privateKey, other);
        }
    }
}
