/*
 * Holds one floor's analysis job record: the floor element id, a job id, a path string with a
 * processed flag, a version, scene JSON and a status. Every item is exposed as a read-write
 * property. The two-argument constructor leaves version at -1, the strings empty, the processed
 * flag false and status at its type default.
 */
using System;
using Autodesk.Revit.DB;

namespace ThresholdResults
{
  public class FloorJobInfo
  {
    private ElementId floorId = ElementId.InvalidElementId;
    private string jobId = string.Empty;
    private string jobPathInfo = string.Empty;
    private bool pathProcessed = false;
    // new data
    private string sceneJson = string.Empty;
    private int version = -1;
    private string framesJson = string.Empty;
    private JobStatus status;

    /// <summary>
    /// Sets every field except status and framesJson, which keep their initial values until
    /// assigned.
    /// </summary>
    public FloorJobInfo(
      string id,
      ElementId floor,
      int ver,
      string json,
      string pathinfo,
      bool processed)
    {
      this.jobId = id;
      this.floorId = floor;
      this.version = ver;
      this.pathProcessed = processed;
      this.sceneJson = json;
      this.jobPathInfo = pathinfo;
    }

    public FloorJobInfo(
      string id,
      ElementId floor)
    {
      this.jobId = id;
      this.floorId = floor;
    }

    /// <summary>
    /// Job Id from RaaS
    /// </summary>
    public string JobId { get => this.jobId; set => this.jobId = value; }


    public ElementId FloorId { get => this.floorId; set => this.floorId = value; }

    public string JobPathInfo { get => this.jobPathInfo; set => this.jobPathInfo = value; }


    public bool PathProcessed { get => this.pathProcessed; set => this.pathProcessed = value; }
    // new accessors
    public int Version { get => this.version; set => this.version = value; }

    public string SceneJson { get => this.sceneJson; set => this.sceneJson = value; }

    public JobStatus Status { get => this.status; set => this.status = value; }
  }
}
