using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Alvovio.Logging.Utility;
using MyLogging = Alvovio.CCS.Common.Logging.MyLogging;
using System.Linq;

namespace Alvovio.CCS.Common.Security
{
    /// <summary>
    /// Helper class for consistent hashing algorithm implementation
    /// </summary>
    public class HashHelper
    {
        public enum HashType
        {
            SHA2_256 = 0, 
            SHA2_384,
            SHA2_512
        }

        #region properties / 1 - static

        // attention: this is a process level static shared object
        private static int _FIPS_compliant = 0;

        /// <summary>
        /// 32 bytes become 64 hex characters in front of the hash output.
        /// </summary>
        private static readonly int SALT_BYTE_SIZE = 32;

        private static Boolean FIPS_compliant
        {
            get
            {
                return _FIPS_compliant != 0;
            }
            set
            {
                Interlocked.Exchange(ref _FIPS_compliant, value ? 1 : 0);
            }
        }
        #endregion

        #region private functions
        private static HashAlgorithm GetManagedHashAlgorithm(HashType hashType)
        {
            HashAlgorithm hashAlgorithm = null;

            switch (hashType)
            {
                case HashType.SHA2_256:
                    hashAlgorithm = SHA256.Create();
                    break;

                case HashType.SHA2_384:
                    hashAlgorithm = SHA384.Create();
                    break;

                case HashType.SHA2_512:
                    hashAlgorithm = SHA512.Create();
                    break;

                default:
                    string errorDesc =
                        string.Format("HashHelper.GetManagedHashAlgorithm - invalid has type [{0}]", hashType);
                    MyLogging.Log.Error("{0}", errorDesc);
                    throw new ArgumentException(errorDesc);
            }

            return hashAlgorithm;
        }

        private static HashAlgorithm GetFIPSHashAlgorithm(HashType hashType)
        {
            HashAlgorithm hashAlgorithm = null;

            switch (hashType)
            {
                case HashType.SHA2_256:
                    hashAlgorithm = new SHA256CryptoServiceProvider();
                    break;

                case HashType.SHA2_384:
                    hashAlgorithm = new SHA384CryptoServiceProvider();
                    break;

                case HashType.SHA2_512:
                    hashAlgorithm = new SHA512CryptoServiceProvider();
                    break;

                default:
                    string errorDesc =
                        string.Format("HashHelper.GetFIPSHashAlgorithm - invalid has type [{0}]", hashType);
                    MyLogging.Log.Error("{0}", errorDesc);
                    throw new ArgumentException(errorDesc);
            }

            return hashAlgorithm;
        }

        private static HashAlgorithm GetHashAlgorithm(HashType hashType)
        {
            HashAlgorithm hashAlgorithm = null;

            // the following is a legacy code, which probably made more sense in the past, 
            // when the default for RSACryptoServiceProvider was DefaultKeySize= 512, 
            // which caused us to go into a FIPS enabled machine to create managed key 
            // which we could later not use for import if we created it whithout appropriate configuraion
            // (for more details, please see details in CCSRegistrationKey.cs)
            // we decided that the best thing to do is to match the strengh
            // of the algorithm with the strength of the server certificate
            // and to allow the FIPS compliant algorithm (that does not force us to specify key length)
            // 
            if (! FIPS_compliant)
            {
                try
                {
                    hashAlgorithm = GetManagedHashAlgorithm(hashType);
                }
                catch (Exception ex)
                {
                    MyLogging.Log.Warning(
                        "HashHelper.GetHashAlgorithm - cannot create managed algorithm [{0}], error [{1}], creating FIPS compliant algorithm...",
                        hashType,
                        CoreUtilities.SkipTargetInvocationException(ex).Message
                       );

                    // we can no longer use managed instance of the algorithm
                    FIPS_compliant = true;

                    // A failure here propagates. The flag has already been set, so later calls go
                    // straight to the FIPS providers.
                    hashAlgorithm = GetFIPSHashAlgorithm(hashType);
                }
            }
            else
            {
                hashAlgorithm = GetFIPSHashAlgorithm(hashType);
            }

            return hashAlgorithm;
        }
        #endregion // private functions

        #region hashing functions
        public static string CreateHash(string inputString, HashType hashType)
        {
            // Encoding.Unicode is UTF-16LE. Hashing the same text with UTF-8 gives a different
            // result.
            return CreateHash(inputString, hashType, Encoding.Unicode, false);
        }

        public static string CreateHash(string inputString, HashType hashType, Encoding encoding, bool useSalt)
        {
            // Disposes the algorithm it created. The overloads that take a HashAlgorithm leave
            // disposal to the caller.
            using (HashAlgorithm hashAlgorithm = GetHashAlgorithm(hashType))
            {
                return CreateHash(inputString, hashAlgorithm, encoding, useSalt);
            }
        }

        public static string CreateHash(byte[] inputBytes, HashType hashType, bool useSalt)
        {
            using (HashAlgorithm hashAlgorithm = GetHashAlgorithm(hashType))
            {
                return CreateHash(inputBytes, hashAlgorithm, useSalt);
            }
        }

        public static string CreateHash(string inputString, HashType hashType, Encoding encoding, string saltHexString)
        {
            using (HashAlgorithm hashAlgorithm = GetHashAlgorithm(hashType))
            {
                return CreateHash(inputString, hashAlgorithm, encoding, saltHexString);
            }
        }

        public static string CreateHash(byte[] inputBytes, HashType hashType, string saltHexString)
        {
            using (HashAlgorithm hashAlgorithm = GetHashAlgorithm(hashType))
            {
                return CreateHash(inputBytes, hashAlgorithm, saltHexString);
            }
        }

        /// <summary>
        /// Create Hash function
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string CreateHash(string input, HashAlgorithm hashAlgorithm)
        {
            return CreateHash(input, hashAlgorithm, Encoding.Unicode, false);
        }

        /// <summary>
        /// Create Hash function
        /// </summary>
        /// <param name="input"></param>
        /// <param name="useSalt">indicates whether a computed salt added to the computed hash value or not </param>
        /// <returns></returns>
        public static string CreateHash(string input, HashAlgorithm hashAlgorithm, Encoding encoding, bool useSalt)
        {
            // With no salt this stays empty, and the salted overload then hashes the input alone.
            StringBuilder saltHexStringBuilder = new StringBuilder();

            if (useSalt)
            {
                byte[] saltBytes = new byte[SALT_BYTE_SIZE];
                using (RNGCryptoServiceProvider sourceOfEntropy = new RNGCryptoServiceProvider())
                {
                    sourceOfEntropy.GetBytes(saltBytes);
                }

                //hexadecimal representaion to shorten the string. 
                //should be consistent between computing salt in both encryption and subsequent operations (auth currently)
                for (int i = 0; i < saltBytes.Length; i++)
                {
                    saltHexStringBuilder.Append(saltBytes[i].ToString("X2"));
                }
            }

            // The new salt goes back only as the front of the result. Callers have to keep it to
            // check a later hash.
            return CreateHash(input, hashAlgorithm, encoding, saltHexStringBuilder.ToString());
        }

        /// <summary>
        /// Create Hash function
        /// </summary>
        /// <param name="input"></param>
        /// <param name="useSalt">indicates whether a computed salt added to the computed hash value or not </param>
        /// <returns></returns>
        public static string CreateHash(byte[] inputBytes, HashAlgorithm hashAlgorithm, bool useSalt)
        {
            StringBuilder saltHexStringBuilder = new StringBuilder();

            if (useSalt)
            {
                byte[] saltBytes = new byte[SALT_BYTE_SIZE];
                using (RNGCryptoServiceProvider sourceOfEntropy = new RNGCryptoServiceProvider())
                {
                    sourceOfEntropy.GetBytes(saltBytes);
                }

                //hexadecimal representaion to shorten the string. 
                //should be consistent between computing salt in both encryption and subsequent operations (auth currently)
                for (int i = 0; i < saltBytes.Length; i++)
                {
                    saltHexStringBuilder.Append(saltBytes[i].ToString("X2"));
                }
            }

            return CreateHash(inputBytes, hashAlgorithm, saltHexStringBuilder.ToString());
        }

        /// <summary>
        /// Create Hash function
        /// </summary>
        /// <param name="input"></param>
        /// <param name="saltHexString">string of hexadecimal characters, produced by encryption method or from database query</param>
        /// <returns></returns>
        public static string CreateHash(string input, HashAlgorithm hashAlgorithm, Encoding encoding, string saltHexString)
        {
            StringBuilder hashStringBuilder = new StringBuilder();

            byte[] saltedInputBytes = null;

            //in this case we don't have to change bytes into hexadecimal string -  since it comes from the byte[] computed frome the input
            //we should only append the computed hash value to the passed string if it exists
            if (!string.IsNullOrWhiteSpace(saltHexString))
            {
                // The salt is re-encoded as uppercase hex, so lowercase input still gives an
                // uppercase prefix. The result looks like hex(salt) followed by hex(hash), for
                // example 64 plus 64 characters for a 32-byte salt with SHA-256.
                byte[] saltBytes = StringToByteArray(saltHexString);

                for (int i = 0; i < saltBytes.Length; i++)
                {
                    hashStringBuilder.Append(saltBytes[i].ToString("X2"));
                }

                byte[] plainInputBytes = encoding.GetBytes(input);
                // The hash covers salt bytes followed by input bytes. The order matters for
                // matching stored hashes.
                saltedInputBytes = saltBytes.Concat(plainInputBytes).ToArray();
            }
            else
            {
                saltedInputBytes = encoding.GetBytes(input);
            }

            byte[] saltedHashedInputBytes = hashAlgorithm.ComputeHash(saltedInputBytes);

            //hexadecimal representaion to shorten the string.
            //these bytes created from the buffer we computed above - we only need to produce the string from it
            for (int i = 0; i < saltedHashedInputBytes.Length; i++)
            {
                hashStringBuilder.Append(saltedHashedInputBytes[i].ToString("X2"));
            }

            return hashStringBuilder.ToString();
        }

        /// <summary>
        /// Create Hash function
        /// </summary>
        /// <param name="input"></param>
        /// <param name="saltHexString">string of hexadecimal characters, produced by encryption method or from database query</param>
        /// <returns></returns>
        public static string CreateHash(byte[] inputBytes,
                                        HashAlgorithm hashAlgorithm,
                                        string saltHexString)
        {
            StringBuilder hashStringBuilder = new StringBuilder();

            byte[] saltedInputBytes = null;

            //in this case we don't have to change bytes into hexadecimal string -  since it comes from the byte[] computed frome the input
            //we should only append the computed hash value to the passed string if it exists
            if (!string.IsNullOrWhiteSpace(saltHexString))
            {
                byte[] saltBytes = StringToByteArray(saltHexString);

                for (int i = 0; i < saltBytes.Length; i++)
                {
                    hashStringBuilder.Append(saltBytes[i].ToString("X2"));
                }

                // Hashes salt followed by input, the same as the string overload.
                saltedInputBytes = saltBytes.Concat(inputBytes).ToArray();
            }
            else
            {
                // A salt that is empty or only whitespace means no prefix and an unsalted hash.
                saltedInputBytes = inputBytes;
            }

            byte[] saltedHashedInputBytes = hashAlgorithm.ComputeHash(saltedInputBytes);

            //hexadecimal representaion to shorten the string.
            //these bytes created from the buffer we computed above - we only need to produce the string from it
            for (int i = 0; i < saltedHashedInputBytes.Length; i++)
            {
                hashStringBuilder.Append(saltedHashedInputBytes[i].ToString("X2"));
            }

            return hashStringBuilder.ToString();
        }

        // the following method seems a bit redundant, since we can always accept the saltHexString as a string of bytes with the desired format, 
        // but it is added to be consistent with byte[] IV converting in the encryption operations 
        private static byte[] StringToByteArray(string hexString)
        {
            // This expects an even number of hex digits. An odd length makes Substring throw on
            // the final single character, and non-hex characters make Convert.ToByte throw.
            return Enumerable.Range(0, hexString.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hexString.Substring(x, 2), 16))
                             .ToArray();
        }
        #endregion
    }

    /// <summary>
    /// stub for UnsafeNativeMethods
    /// </summary>
    public sealed class SafeHandleToken : SafeHandleZeroOrMinusOneIsInvalid
    {
        // Methods
        [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success), System.Security.SuppressUnmanagedCodeSecurity, System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr Handle);
        /// <summary>
        /// Handles start as owned.
        /// </summary>
        private SafeHandleToken() : base(true)
        {
        }

        internal SafeHandleToken(IntPtr handle, bool takeOwnership) : base(takeOwnership)
        {
            this.SetHandle(handle);
        }

        // Properties
        public static SafeHandleToken InvalidHandle
        {
            get
            {
                // A zero handle is counted as invalid, so ReleaseHandle is never called for it.
                return new SafeHandleToken(IntPtr.Zero, true);
            }
        }

        // Methods
        protected override bool ReleaseHandle()
        {
            return CloseHandle(this.handle);
        }
    }
}
