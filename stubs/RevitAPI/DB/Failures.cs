// Stand-in for Autodesk Revit's API: the failure-handling types (shape only: the stand-in's transactions post
// no failures, and the add-in never registers its preprocessor).
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Failure types in which an accessor keeps a list of messages and reports the worst severity
    /// among them.
    /// </summary>
    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureDefinitionId
    {
        public FailureDefinitionId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
    }

    public class FailureMessageAccessor
    {
        readonly FailureDefinitionId id;
        readonly FailureSeverity severity;
        internal FailureMessageAccessor(FailureDefinitionId id, FailureSeverity severity) { this.id = id; this.severity = severity; }
        public FailureDefinitionId GetFailureDefinitionId() => id;
        public FailureSeverity GetSeverity() => severity;
    }

    public class FailuresAccessor
    {
        readonly List<FailureMessageAccessor> messages = new List<FailureMessageAccessor>();
        internal FailuresAccessor() { }
        public IList<FailureMessageAccessor> GetFailureMessages() => messages.ToArray();
        public FailureSeverity GetSeverity()
        {
            FailureSeverity worst = FailureSeverity.None;
            foreach (FailureMessageAccessor m in messages) if (m.GetSeverity() > worst) worst = m.GetSeverity();
            return worst;
        }
        /// <summary>
        /// This stub removes a message of any severity; Revit's DeleteWarning accepts only
        /// warnings.
        /// </summary>
        public void DeleteWarning(FailureMessageAccessor failure) => messages.Remove(failure);
    }
}
