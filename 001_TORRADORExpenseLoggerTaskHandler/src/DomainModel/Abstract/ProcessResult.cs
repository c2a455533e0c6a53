using System;

namespace TORRADOR.ExpenseLogger.DomainModel.Abstract
{
    /// <summary>
    /// What a task run returns: a code, a one-line summary and the details behind it.
    /// </summary>
    public class ProcessResult
    {
        public enum ECode
        {
            Success = 0, Fail, ProcessDisabled, EmailerFailure
        }

        #region Properties
        public ECode  Code    { get; private set; }
        public string Summary { get; private set; }
        public string Details { get; private set; }
        #endregion

        public ProcessResult(ECode code, string summary, string details)
        {
            Code    = code;
            Summary = summary;
            Details = details;
        }

        /// <summary>
        /// The exception's message becomes the summary and its stack trace the details.
        /// </summary>
        public ProcessResult(ECode code, Exception ex) : this(code, ex.Message, ex.StackTrace)
        {
        }
    }
}
