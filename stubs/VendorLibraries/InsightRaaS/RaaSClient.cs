// Stand-in for the rendering service's client (InsightRaaS.RaaSClient): sign-in, SPD export of the active
// document, upload and submission of render requests, and reconnecting to submitted jobs. The real service
// cannot be had: sign-in is as the local user name (no password), and the service is RenderService, a
// local folder (see RenderService.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;

namespace InsightRaaS
{
    public class RaaSClient
    {
        private readonly UIApplication uiApplication;

        public RaaSClient(UIApplication uiApplication)
        {
            this.uiApplication = uiApplication;
        }

        /// <summary>Signed in as the local user.</summary>
        public bool IsLoggedIn()
        {
            return !string.IsNullOrEmpty(GetUserId());
        }

        /// <summary>Signs in as the local user (no dialog is needed); true when signed in.</summary>
        public bool ShowLoginDialog()
        {
            return IsLoggedIn();
        }

        /// <summary>The signed-in user: the local user name.</summary>
        public string GetUserId()
        {
            return System.Environment.UserName;
        }

        /// <summary>A request with no scenes yet, from the user (the signed-in user when userId is empty).</summary>
        /// <param name="consumerServicesKey">The application that asks.</param>
        /// <param name="productVersion">Its version; major version 4 and above get version-2 (EXR) results.</param>
        /// <param name="isTest">Callers pass false; the stand-in has no use for it.</param>
        /// <param name="userId">The user, or empty for the signed-in user.</param>
        public RenderHeader MakeEmptyRenderHeader(string consumerServicesKey, string productVersion, bool isTest, string userId)
        {
            return new RenderHeader
            {
                ConsumerServicesKey = consumerServicesKey,
                ProductVersion = productVersion,
                UserInfo = new UserInfo { UserId = string.IsNullOrEmpty(userId) ? GetUserId() : userId },
                Scenes = new List<Scene>()
            };
        }

        /// <summary>
        /// Exports the active document for the named 3D views to SPD text (see Spd.cs); an error result when
        /// there is no active document or a view is missing.
        /// </summary>
        public Result ExportCurrentDocumentToSpd(ref string spd, ref RenderSetting settings, List<string> viewNames, string productVersion)
        {
            Document document = uiApplication?.ActiveUIDocument?.Document;
            if (document == null)
            {
                return new Result { Error = true, Message = "There is no active document to export." };
            }
            List<string> viewsInDocument = new FilteredElementCollector(document).OfClass(typeof(View3D)).ToElements().Select(v => v.Name).ToList();
            foreach (string viewName in viewNames)
            {
                if (!viewsInDocument.Contains(viewName))
                {
                    return new Result { Error = true, Message = "The 3D view \"" + viewName + "\" is not in the document." };
                }
            }
            SpdModel model = SpdModel.FromDocument(document, uiApplication.Application.Create.NewGeometryOptions(), viewNames, productVersion);
            spd = JsonConvert.SerializeObject(model, Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            return new Result
            {
                Error = false,
                Message = string.Format("Exported {0} levels, {1} floors and {2} rooms.", model.Levels.Count, model.Floors.Count, model.Rooms.Count)
            };
        }

        /// <summary>
        /// Uploads the SPD and submits the request: one job for each rendering of each scene, in that order,
        /// each added to the monitor with the id the service gave. The returned task has run to completion
        /// (or is faulted with the failure).
        /// </summary>
        /// <param name="waitForResults">Callers pass false; the stand-in has no use for it.</param>
        public Task UploadAndSubmitRenderAsync(string spd, RenderHeader header, bool waitForResults, JobMonitor.JobMonitor monitor)
        {
            try
            {
                string uploadId = RenderService.Upload(spd, header);
                for (int s = 0; s < header.Scenes.Count; s++)
                {
                    for (int r = 0; r < header.Scenes[s].Renderings.Count; r++)
                    {
                        RenderService.ServiceJob submitted = RenderService.Submit(uploadId, header, s, r);
                        RaasJob job = new RaasJob("", submitted.JobId, submitted.Type, header, monitor, submitted.SceneJson);
                        job.Apply(submitted, monitor, null);
                        monitor.Jobs.Add(job);
                    }
                }
                return Task.FromResult(true);
            }
            catch (Exception e)
            {
                TaskCompletionSource<bool> failed = new TaskCompletionSource<bool>();
                failed.SetException(e);
                return failed.Task;
            }
        }

        /// <summary>
        /// The job's status at the service, without moving it on. The job is added to the monitor when the
        /// monitor does not watch it yet (in the error state when the service has no such job).
        /// </summary>
        public RaasJob.RemoteStatus ReconnectToJob(string jobId, JobMonitor.JobMonitor monitor)
        {
            RenderService.ServiceJob found = RenderService.Find(jobId);
            if (monitor != null && !monitor.Jobs.Any(j => j.Id == jobId))
            {
                RaasJob job = new RaasJob("", jobId, found?.Type ?? RaasJob.JobType.PhotonMap, null, monitor, "");
                job.Apply(found, monitor, null);
                monitor.Jobs.Add(job);
            }
            return RaasJob.ToRemoteStatus(found);
        }
    }
}
