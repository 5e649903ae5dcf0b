/*
 * Exposes the native galvotix library: version strings, UUID and secret generation, HOTP and TOTP
 * code generation and checks, otpauth URI building, and Base64 encryption. Each public wrapper
 * forwards to exactly one extern function. The crypto key is passed on its own through
 * SetCryptoKey and ReleaseCryptoKey, not with each EncryptB64 or DecryptB64 call. The
 * string-returning wrappers discard the native integer result. The verify wrappers turn theirs
 * into a bool, and the key and crypto wrappers return it unchanged.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Markup;
using static System.Net.Mime.MediaTypeNames;

namespace GALVOTIX.Authenticator.Components
{
    /// <summary>
    /// Thin P/Invoke wrappers over galvotix.dll, all using the Cdecl convention. Output strings are
    /// passed by ref: each wrapper preallocates a string of '\0' characters whose length is the
    /// capacity handed to the library.
    /// </summary>
    public class DllCommand
    {
        /// <summary>
        /// Both version functions return a pointer that is read as zero-terminated UTF-8 by
        /// PtrToStringUtf8 and is not freed here.
        /// </summary>
        [DllImport("galvotix.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GALVOTIX_DLLVersion();

        [DllImport("galvotix.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GALVOTIX_OTPVersion();

        [DllImport("galvotix.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GALVOTIX_GenUUID(string META_JSON, ref string UUID);

        [DllImport("galvotix.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void GALVOTIX_GenSecret(ref string SECRET);

        [DllImport("galvotix.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GALVOTIX_GenHotpAuthUri(string OTP_AUTH_META_JSON, ref string URI);

        [DllImport("galvotix.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GALVOTIX_HotpCode(string BASE32_SECRET, int ALGORITHM, int DIGITS, long COUNTER, ref string OTPCODE);

        [DllImport("galvotix.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GALVOTIX_HotpVerify(string BASE32_SECRET, int ALGORITHM, int DIGITS, long COUNTER, string OTPCODE);

        [DllImport("galvotix.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GALVOTIX_GenTotpAuthUri(string OTP_AUTH_META_JSON, ref string URI);

        [DllImport("galvotix.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GALVOTIX_TotpCode(string BASE32_SECRET, int ALGORITHM, int DIGITS, int INTERVAL, ref string OTPCODE);

        [DllImport("galvotix.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GALVOTIX_TotpCodeForTime(string BASE32_SECRET, int ALGORITHM, int DIGITS, int INTERVAL, long FOR_TIME, ref string OTPCODE);

        [DllImport("galvotix.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GALVOTIX_TotpVerify(string BASE32_SECRET, int ALGORITHM, int DIGITS, int INTERVAL, string OTPCODE, int VALID_WINDOW);

        [DllImport("galvotix.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GALVOTIX_SetCryptoKey(string cryptoKey, uint cryptoKeyLen);

        [DllImport("galvotix.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GALVOTIX_ReleaseCryptoKey();

        [DllImport("galvotix.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GALVOTIX_EncryptB64(string plainTxt, uint plainTxtLen, ref string cipherTxt, out uint cipherTxtLen, int doPadding, int b64line);

        [DllImport("galvotix.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GALVOTIX_DecryptB64(string cipherTxt, uint cipherTxtLen, ref string plainTxt, out uint plainTxtLen, int doPadding);

        public static string DLLVersion()
        {
            IntPtr p = GALVOTIX_DLLVersion();
            return PtrToStringUtf8(p);
        }

        public static string OTPVersion()
        {
            IntPtr p = GALVOTIX_OTPVersion();
            return PtrToStringUtf8(p);
        }

        public static string GenUUID(string META_JSON)
        {
            // The 64 '\0' characters set the size of the buffer the library may write the UUID
            // into.
            string UUID = new('\0', 64);
            GALVOTIX_GenUUID(META_JSON, ref UUID);
            return UUID;
        }

        public static string GenSecret()
        {
            string secret = new('\0', 64);
            GALVOTIX_GenSecret(ref secret);
            return secret;
        }

        public static string GenHotpAuthUri(string OTP_AUTH_META_JSON)
        {
            string uri = new('\0', 1024);
            GALVOTIX_GenHotpAuthUri(OTP_AUTH_META_JSON, ref uri);
            return uri;
        }

        public static string HotpCode(string BASE32_SECRET, int ALGORITHM, int DIGITS, long COUNTER)
        {
            // DIGITS + 1 leaves room for the code and a terminator, for example 7 characters for a
            // 6-digit code.
            string code = new('\0', DIGITS + 1);
            GALVOTIX_HotpCode(BASE32_SECRET, ALGORITHM, DIGITS, COUNTER, ref code);
            return code;
        }

        public static bool HotpVerify(string BASE32_SECRET, int ALGORITHM, int DIGITS, long COUNTER, string OTPCODE)
        {
            // Any nonzero native result counts as a match, and zero counts as a failed check.
            return GALVOTIX_HotpVerify(BASE32_SECRET, ALGORITHM, DIGITS, COUNTER, OTPCODE) != 0;
        }

        public static string GenTotpAuthUri(string OTP_AUTH_META_JSON)
        {
            string uri = new('\0', 1024);
            GALVOTIX_GenTotpAuthUri(OTP_AUTH_META_JSON, ref uri);
            return uri;
        }

        public static string TotpCode(string BASE32_SECRET, int ALGORITHM, int DIGITS, int INTERVAL)
        {
            // This is the only wrapper that allocates DIGITS + 100 and catches exceptions. If the
            // native call throws, for example DllNotFoundException when galvotix.dll cannot be
            // loaded, it returns "" instead of the buffer.
            string code = new('\0', DIGITS + 100);
            try
            {
                GALVOTIX_TotpCode(BASE32_SECRET, ALGORITHM, DIGITS, INTERVAL, ref code);
            }
            catch (Exception)
            {
                code = "";
            }
            return code;
        }

        public static string TotpCodeForTime(string BASE32_SECRET, int ALGORITHM, int DIGITS, int INTERVAL, long FOR_TIME)
        {
            // This wrapper uses the same DIGITS + 1 sizing as HotpCode, with FOR_TIME passed in
            // place of the current time.
            string code = new('\0', DIGITS + 1);
            GALVOTIX_TotpCodeForTime(BASE32_SECRET, ALGORITHM, DIGITS, INTERVAL, FOR_TIME, ref code);
            return code;
        }

        public static bool TotpVerify(string BASE32_SECRET, int ALGORITHM, int DIGITS, int INTERVAL, string OTPCODE, int VALID_WINDOW)
        {
            // Any nonzero result means the code was accepted. VALID_WINDOW is passed through
            // unchanged.
            return GALVOTIX_TotpVerify(BASE32_SECRET, ALGORITHM, DIGITS, INTERVAL, OTPCODE, VALID_WINDOW) != 0;
        }

        public static int SetCryptoKey(string cryptoKey, uint cryptoKeyLen)
        {
            return GALVOTIX_SetCryptoKey(cryptoKey, cryptoKeyLen);
        }

        public static int ReleaseCryptoKey()
        {
            return GALVOTIX_ReleaseCryptoKey();
        }

        /// <summary>
        /// The caller supplies and sizes the cipherTxt buffer here, unlike the string wrappers
        /// above. cipherTxtLen is filled by the native call.
        /// </summary>
        public static int EncryptB64(string plainTxt, uint plainTxtLen, ref string cipherTxt, out uint cipherTxtLen, int doPadding, int b64line)
        {
            return GALVOTIX_EncryptB64(plainTxt, plainTxtLen, ref cipherTxt, out cipherTxtLen, doPadding, b64line);
        }

        public static int DecryptB64(string cipherTxt, uint cipherTxtLen, ref string plainTxt, out uint plainTxtLen, int doPadding)
        {
            return GALVOTIX_DecryptB64(cipherTxt, cipherTxtLen, ref plainTxt, out plainTxtLen, doPadding);
        }

        /// <summary>
        /// Walks byte by byte to the zero terminator to find the length, then decodes exactly that
        /// many bytes as UTF-8. For example, bytes 31 2E 30 00 give length 3 and the string "1.0".
        /// A null pointer and an empty string both return "".
        /// </summary>
        private static string PtrToStringUtf8(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
            {
                return "";
            }

            int len = 0;
            while (Marshal.ReadByte(ptr, len) != 0)
            {
                len++;
            }

            if (len == 0)
            {
                return "";
            }

            byte[] buffer = new byte[len];
            Marshal.Copy(ptr, buffer, 0, len);
            return System.Text.Encoding.UTF8.GetString(buffer);
        }
    }
}
