/*
 * Holds the result of an upload precheck: an overall AllSuccess flag, and for each file a success
 * flag, predicted version and naming scheme, plus the outcome of each naming scheme tried. A
 * failed scheme can report its error type, group name and an optional position and length.
 */
using System.Collections.Generic;

namespace Cyritor.Shared
{
    public class DocumentUploadPrecheckResultDto
    {
        public bool AllSuccess { get; set; }
        public List<Result> PrecheckResults { get; set; }

        /// <summary>
        /// PredictedVersion and PredictedNamingScheme here sit beside the per-scheme results that
        /// carry their own versions.
        /// </summary>
        public class Result
        {
            public bool Success { get; set; }
            public string FileName { get; set; }
            public int PredictedVersion { get; set; }
            public string PredictedNamingScheme { get; set; }
            public List<NamingSchemeResult> NamingSchemeResults { get; set; }
        }

        public class NamingSchemeResult
        {
            public bool Success { get; set; }
            public string CleanFileName { get; set; }
            public int PredictedVersion { get; set; }
            public string NamingSchemeName { get; set; }
            public string ErrorType { get; set; }
            public string FailedGroupName { get; set; }
            /// <summary>
            /// These are nullable, so a result without a position or length reads as null rather
            /// than 0.
            /// </summary>
            public int? ErrorPosition { get; set; }
            public int? ErrorLength { get; set; }
        }
    }
}
