/*
 * Converts a four-character PIN into 16 characters of text by passing its ASCII bytes to the
 * native HECMETHODComputeHECPAC routine, which fills a fixed 17-byte marshalled buffer.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace com.selvenex.services.mppa.core.Assets
{
    public class PINConverter
    {
        [DllImport("HECMethodsPool.dll", EntryPoint = "HECMETHODComputeHECPAC", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int HECMETHODComputeHECPAC(byte[] PIN, ref THECPAC pHecPAC);

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct THECPAC
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public byte[] szHecPAC;
        };

        public string EncryptPIN(string PIN)
        {
            // Only the length is checked; a null PIN fails here with a NullReferenceException.
            if (PIN.Length != 4)
                throw(new Exception("PIN must contain exactly 4 charactes"));
            THECPAC HecPAC = new THECPAC();
            byte[] bytePin = Encoding.ASCII.GetBytes(PIN);
            HECMETHODComputeHECPAC(bytePin, ref HecPAC);

            // Reads the first 16 of the 17 bytes that the native call filled.
            return Encoding.ASCII.GetString(HecPAC.szHecPAC, 0, 16);
        }
    }
}
