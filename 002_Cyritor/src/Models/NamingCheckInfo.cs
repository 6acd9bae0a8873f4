/*
 * Turns an upload precheck result into display data for one file name: a success flag, a localized
 * message, and the name split into three parts so a failing span can be shown apart from the text
 * around it. The constructor picks one check result, and HandleCheckResult turns it into a
 * naming-scheme result. SetCheckResult then fills the name parts and the message from that result.
 * Message templates come from the shared language resource lookup, and their placeholders are
 * replaced with values from the result.
 */
using System.Linq;
using Cyritor.Shared;

namespace Cyritor.Models
{
    public class NamingCheckInfo
    {
        private string m_fileName;
        public bool AllSuccess { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string CheckResult { get; set; }

        public NamingCheckInfo(DocumentUploadPrecheckResultDto precheckResult, string fileName)
        {
            AllSuccess = precheckResult.AllSuccess;
            m_fileName = fileName;
            // When AllSuccess is true, this takes the first succeeding result; when it is false,
            // it takes the first failing one.
            HandleCheckResult(precheckResult.PrecheckResults.FirstOrDefault(r => r.Success == AllSuccess));
        }

        private void HandleCheckResult(DocumentUploadPrecheckResultDto.Result result)
        {
            if (result.Success)
            {
                // A success is rebuilt as a naming-scheme result from the file-level predicted
                // values, so both branches hand SetCheckResult the same type.
                var namingResult = new DocumentUploadPrecheckResultDto.NamingSchemeResult
                {
                    CleanFileName = result.FileName,
                    PredictedVersion = result.PredictedVersion,
                    NamingSchemeName = result.PredictedNamingScheme,
                    Success = true
                };
                SetCheckResult(namingResult);
            }
            else
            {
                // Only the first failing naming scheme is reported; if none failed, the null
                // result leads to the no-scheme message.
                var failedResult = result.NamingSchemeResults.FirstOrDefault(nsr => !nsr.Success);
                SetCheckResult(failedResult);
            }
        }

        private void SetCheckResult(DocumentUploadPrecheckResultDto.NamingSchemeResult result)
        {
            if (result == null)
            {
                // Without a scheme result, the whole name stays in FirstName with nothing marked.
                SetOnlyFirstName(m_fileName);
                CheckResult = ViewModels.CyritorViewModel.LanguageResource["NoNamingScheme"] as string;
            }
            else
            {
                SetCheckNameResult(result);
                CheckResult = result.Success ? GetSuccessText(result) : GetFailedText(result);
            }
        }

        private void SetCheckNameResult(DocumentUploadPrecheckResultDto.NamingSchemeResult result)
        {
            if (result.Success)
            {
                SetOnlyFirstName(m_fileName);
            }
            else if (result.ErrorPosition.HasValue)
            {
                // The positions index into m_fileName, so position plus length must not exceed its
                // length or Substring throws. For example, with "AB-12X.pdf", position 3 and
                // length 2, the parts are "AB-", "12" and "X.pdf".
                FirstName = m_fileName.Substring(0, result.ErrorPosition.Value);
                MiddleName = m_fileName.Substring(result.ErrorPosition.Value, result.ErrorLength.Value);
                LastName = m_fileName.Substring(result.ErrorPosition.Value + result.ErrorLength.Value, 
                                                m_fileName.Length - result.ErrorPosition.Value - result.ErrorLength.Value);
            }
            else
            {
                SetOnlyFirstName(m_fileName);
            }
        }

        private string GetSuccessText(DocumentUploadPrecheckResultDto.NamingSchemeResult result)
        {
            var text = ViewModels.CyritorViewModel.LanguageResource["NameValidSuccess"] as string;
            // The version and clean name replace their placeholders in the localized success
            // template.
            text = text.Replace("{{versionNumber}}", result.PredictedVersion.ToString());
            text = text.Replace("{{fileName}}", result.CleanFileName);
            // When a scheme name is present, its localized label is put in front, giving "label:
            // text".
            return result.NamingSchemeName == null ? text : string.Format("{0}: {1}", ViewModels.CyritorViewModel.LanguageResource[result.NamingSchemeName], text);
        }

        private string GetFailedText(DocumentUploadPrecheckResultDto.NamingSchemeResult result)
        {
            // This error type uses a template with group and scheme placeholders. Other errors
            // show the localized scheme name and the error text joined by a colon.
            if (result.ErrorType == "NamingSchemaValidationFailed")
            {
                var text = ViewModels.CyritorViewModel.LanguageResource[result.ErrorType] as string;
                return text.Replace("{{group}}", result.FailedGroupName).Replace("{{namingSchema}}", result.NamingSchemeName);
            }
            else
            {
                return string.Format("{0}: {1}", ViewModels.CyritorViewModel.LanguageResource[result.NamingSchemeName], ViewModels.CyritorViewModel.LanguageResource[result.ErrorType]);
            }
        }

        /// <summary>
        /// The other parts are cleared so that no text from an earlier split remains.
        /// </summary>
        private void SetOnlyFirstName(string firstName)
        {
            FirstName = firstName;
            MiddleName = string.Empty;
            LastName = string.Empty;
        }
    }
}
