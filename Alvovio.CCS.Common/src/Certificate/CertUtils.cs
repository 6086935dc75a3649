using MyLogging = Alvovio.CCS.Common.Logging.MyLogging;

namespace Alvovio.CCS.Common.Certificate
{
    public class CertUtils
    {
        /// <summary>
        /// Regular expression pattern that valid certificate subjects should conform to
        /// </summary>
        private const string _RegExForValidCertificateSubjectCharacters = @"^[a-zA-Z0-9 '\-()+,./:=?]+$";   

        /// <summary>
        /// Regular expression pattern to be used to replace invalid characters in certificate subject fields 
        /// </summary>
        private const string _RegExToReplaceInvalidCertificateSubjectCharacters = @"[^a-zA-Z0-9 '\-()+,./:=?]";   

        /// <summary>
        /// Replaces invalid characters for certificate subject fields with dash ('-')
        /// </summary>
        /// <param name="subject">Certificate subject </param>
        /// <returns>Valid certificate subject</returns>
        public static string ReplaceInvalidCharactersForCertificateSubject(string subject)
        {
            // Letters, digits, space and ' - ( ) + , . / : = ? pass. An empty string fails and
            // comes back empty unchanged. A null subject throws.
            if (System.Text.RegularExpressions.Regex.IsMatch(subject, _RegExForValidCertificateSubjectCharacters) == true)
            {
                return subject;
            }
            // Every invalid character becomes "-" one for one, so the length stays the same. For
            // example, "a_b" becomes "a-b".
            string subjectAfterReplacingInvalidChars =
                System.Text.RegularExpressions.Regex.Replace(subject, _RegExToReplaceInvalidCertificateSubjectCharacters, "-");

            MyLogging.Log.Warning("Replacing invalid characters in subject [{0}] with [{1}]", subject, subjectAfterReplacingInvalidChars);

            return subjectAfterReplacingInvalidChars;
        }

        /// <summary>
        /// Determines whether the given certificate subjet conforms to the compatibility rules for certificate subjects
        /// </summary>
        /// <param name="subject">The certificate subject</param>
        /// <returns>true, if subject is valid; false, otherwise</returns>
        public static bool IsValidCertificateSubject(string subject)
        {
            // Uses the same pattern as the replacement, so anything returned by
            // ReplaceInvalidCharactersForCertificateSubject that isn't empty passes here.
            return System.Text.RegularExpressions.Regex.IsMatch(subject, _RegExForValidCertificateSubjectCharacters);
        }
    }
}
