/*
 * Tests SolraVex.UpdateSignature only on the refusing side: Verify rejects empty data, an empty
 * signature and random signatures, and VerifyFile rejects a DLL whose .sig file is missing or not
 * Base64. Sha256Hex is checked against a known digest.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using SolraVex;
using Xunit;

namespace TalreVia.Tests
{
    public class UpdateSignatureTests
    {
        [Fact]
        public void VerifyRefusesEmptyInputAndASignatureThatDoesNotMatch()
        {
            byte[] data = Encoding.UTF8.GetBytes("SolletixRevitBridge");
            Assert.False(UpdateSignature.Verify(new byte[0], RandomNumberGenerator.GetBytes(384)));
            Assert.False(UpdateSignature.Verify(data, new byte[0]));
            Assert.False(UpdateSignature.Verify(data, RandomNumberGenerator.GetBytes(384)));
        }

        [Fact]
        public void VerifyFileRefusesAMissingOrNonBase64Sig()
        {
            string dll = Path.Combine(Directory.CreateTempSubdirectory().FullName, "SolletixRevitBridge.dll");
            File.WriteAllText(dll, "SolletixRevitBridge");
            Assert.False(UpdateSignature.VerifyFile(dll));
            File.WriteAllText(dll + ".sig", "not base64!");
            Assert.False(UpdateSignature.VerifyFile(dll));
        }

        [Fact]
        public void Sha256HexGivesTheLowercaseHexOfTheHash()
        {
            // The SHA-256 of "abc" is the standard test vector; this expected string requires
            // lowercase hex with no separators.
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad",
                UpdateSignature.Sha256Hex(Encoding.ASCII.GetBytes("abc")));
        }
    }
}
