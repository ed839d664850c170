/*
 * Data contract for one analysis run record. It holds user and account ids, names, a start time,
 * cost and credit counts, and a list of job id and version pairs. Only members marked DataMember
 * take part in DataContract serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ThresholdResults
{
  /// <summary>
  /// The members of this class define the values that will be saved to the RaaS log.
  /// </summary>
  [DataContract]
  public class RecordedAnalysisInfo
  {
    [DataMember]
    public string Version { get; set; }
    [DataMember]
    public string UserId { get; set; }
    [DataMember]
    public string AccountId { get; set; }
    [DataMember]
    public string AnalysisName { get; set; }
    [DataMember]
    public string AnalysisNameInJobDlg { get; set; }
    [DataMember]
    public DateTime AnalysisStartTime { get; set; }
    [DataMember]
    public int AnalysisCost { get; set; }
    [DataMember]
    public int AvailableCredits { get; set; }
    [DataMember]
    public int TotalAvailableCredits { get; set; }
    /// <summary>
    /// The list stays null unless a caller assigns it, and is then serialized as null.
    /// </summary>
    [DataMember]
    public List<JobInfo> JobInfos { get; set; }

    [DataContract]
    public class JobInfo
    {
      [DataMember]
      public string Id { get; set; }
      [DataMember]
      public int Version { get; set; }
    }
  }
}
