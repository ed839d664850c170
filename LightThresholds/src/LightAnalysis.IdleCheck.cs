/*
 * Polls cloud analysis runs from an idle-time hook, throttled by a time interval, and reports
 * whether another poll is needed. For each open Revit document it walks the pending and in-memory
 * runs and refreshes their job states. It writes newly received job ids to the document in a
 * transaction and passes finished runs to DoJobsComplete. Once every run has uploaded, it shows
 * one summary dialog that offers to save. The SaveProject overloads save the document, reset the
 * shared static autoSave flag and set or clear NeedSave on the runs according to the outcome.
 * SetResultStatuses and getJobIds are small helpers over a run's job monitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ClimateData;
using ThresholdResults;
using static JobMonitor.JobBase;
using TaskDialog = Autodesk.Revit.UI.TaskDialog;
using static LightThresholds.LightAnalysis;

namespace LightThresholds
{
	public partial class LightAnalysis
	{
		/// <summary>
		/// Returns true when the caller should poll again: the interval has not elapsed, a job is
		/// still pending or not started, the user is not logged in, or a document check threw.
		/// forceUpdate refreshes every job's status from the service, and noDelay bypasses the
		/// throttle.
		/// </summary>
		public static bool OnIdleCheckForResults(Autodesk.Revit.UI.UIApplication uiApp, bool forceUpdate = false, bool noDelay = false)
		{
			bool needNewCheck = false;
			// Throttle example: with status_incr of 30 and lastCheck at 10:00:00, a call at
			// 10:00:20 skips all work and returns true, while a call at 10:00:30 proceeds.
			if (noDelay ||
			    lastCheck.AddSeconds(status_incr) <= DateTime.Now)
			{
				RDALogger.LogMessage(RDALogger.ProcLog,
					System.Reflection.MethodInfo.GetCurrentMethod().Name, 0);
				try
				{
					// The client is created on the first poll and kept in the static field for
					// later calls.
					if (raas == null)
					{
						raas = new InsightRaaS.RaaSClient(uiApp);
					}

					// Saved results let the check run without a login. Otherwise nothing is polled
					// and lastCheck stays unchanged, so the next call retries at once.
					if (UseSavedResultsForStudy || raas.IsLoggedIn())
					{
						var docIterator = uiApp.Application.Documents.ForwardIterator();
						docIterator.Reset();
						while (docIterator.MoveNext())
						{
							var doc = docIterator.Current as Document;
							// Collects runs whose state changed in this pass. SaveProject receives
							// this list so that their NeedSave flags follow the save outcome.
							var runJobsPendingInfos = new List<AnalysisRunInfoLive>();
							try
							{
								// The document hash code is the key the runs are looked up by. The
								// same key is passed to SetCheckComplete at the end of the pass.
								var runJobsMemoryPendingInfos =
									analysisManager.GetAnalysisRunInfos(doc!.GetHashCode(), false, true, false, false, false, false);
								
								RDALogger.LogMessage(RDALogger.ProcLog,
									System.Reflection.MethodInfo.GetCurrentMethod().Name
									+ " - pending and inmemory: " + runJobsMemoryPendingInfos.Count, 0);

								foreach (var runJobsPending in runJobsMemoryPendingInfos)
								{
									// Uses the display name of the analysis type when the user
									// gave the run no name.
									var name = string.IsNullOrEmpty(runJobsPending.UserRunName)
										? AnalysisUtil.AnalysisTypeDisplayNameMap[runJobsPending.AnalysisType]
										: runJobsPending.UserRunName;
									RDALogger.LogMessage(RDALogger.ProcLog,
										"Checking Pending run [" + name + "]", 0);

									// Runs with no monitor or an empty job list are only logged,
									// and nothing is updated for them.
									if (runJobsPending.RDAJobMonitor != null &&
									    runJobsPending.RDAJobMonitor.Jobs.Any())
									{
										// updateInfo stays true only if no job is Unknown, Pending
										// or NotStarted, which marks the run as finished.
										// allJobsRunIdsUpdated turns false on any job without an
										// id. allJobsRunsIdsSaved turns true if any job id was
										// newly saved.
										bool updateInfo = true;
										bool allJobsRunIdsUpdated = true;
										bool allJobsRunsIdsSaved = false;
										int numJobs = runJobsPending.RDAJobMonitor.Jobs.Count;
										int runVersion = runJobsPending.Version;

										RDALogger.LogMessage(RDALogger.ProcLog,
											"- " + numJobs + " jobs in JobMonitor", 1);
										RDALogger.LogMessage(RDALogger.ProcLog,
											"- " + runJobsPending.FloorJobsInfos.Count() + " FloorJobs in Run", 1);
										if (runJobsPending.InMemory)
										{
											RDALogger.LogMessage(RDALogger.ProcLog,
												"- Run is in memory", 1);
										}

										RDALogger.LogMessage(RDALogger.ProcLog,
											"- Run Version is v" + runVersion, 1);

										int numjobsUpdateStatus = 0;
										int numjobsReconnected = 0;
										int numjobsUnknown = 0;
										int numjobsPending = 0;
										int numjobsNoId = 0;
										int numjobsIdSaved = 0;
										int numjobsIdSavedFailed = 0;
										int numjobsFailedNitrogen = 0;
										var jobExceptionMessages = new System.Text.StringBuilder();
										for (int i = 0; i < numJobs; i++)
										{
											var job = runJobsPending.RDAJobMonitor.Jobs[i] as InsightRaaS.RaasJob;
											// Reconnected runs refresh every job not yet
											// downloaded on each pass, while other runs refresh
											// only when forceUpdate is set. A refresh suppresses
											// the upload-complete message and marks the run for
											// saving.
											if (forceUpdate ||
												(runJobsPending.ReconnectedRun && job.CurrentCompletionState != CompletionState.Downloaded))
											{
												numjobsUpdateStatus++;
												job.UpdateStatus(messageTarget:
													AnalysisRunInfoLive.MessageTarget);
												runJobsPending.ShowUploadCompleteMsg = false;
												runJobsPending.NeedSave = true;
											}

											// A message on the job is treated as an error. The job
											// is forced to Failed before the state checks below,
											// so it counts as neither Unknown nor Pending.
											if (!string.IsNullOrEmpty(job.Message))
											{
												jobExceptionMessages.AppendLine(job.Message);
												job.CurrentCompletionState = CompletionState.Failed;
											}

											if (job.CurrentCompletionState == CompletionState.Unknown)
											{
												runJobsPending.ShowUploadCompleteMsg = false;
												runJobsPending.NeedSave = true;
												updateInfo = false;
												numjobsUnknown++;
											}

											// Example: three jobs, one Pending and two Complete,
											// leave updateInfo false, set the run to InProgress
											// and make the method return true.
											if (job.CurrentCompletionState == CompletionState.Pending ||
											    job.CurrentCompletionState == CompletionState.NotStarted)
											{
												runJobsPending.RunStatus = AnalysisRunStatus.InProgress;
												needNewCheck = true;
												updateInfo = false;
												numjobsPending++;
											}

											// A completed job carries the version the run adopts,
											// so later writes of floor job info use the job's
											// version.
											if (job.CurrentCompletionState == CompletionState.Complete &&
											    runJobsPending.Version != job.Version)
											{
												RDALogger.LogMessage(RDALogger.ProcLog,
													"- *Updating Run Version from complete Job to v" + runVersion, 1);
												runJobsPending.Version = job.Version;
											}

											// Job ids are tracked only for runs that are not
											// reconnected. Reconnected runs are just counted.
											if (!runJobsPending.ReconnectedRun)
											{
												if (job.Id == string.Empty)
												{
													allJobsRunIdsUpdated = false;
													runJobsPending.NeedSave = true;
													numjobsNoId++;
												}
												else
												{
													// SaveJobId's result decides whether a new id must
													// be written to the document. A false result leaves
													// the flag as it was.
													if (runJobsPending.SaveJobId(i))
													{
														allJobsRunsIdsSaved = true;
														numjobsIdSaved++;
													}
												}
											}
											else
											{
												numjobsReconnected++;
											}
										}

										if (numjobsUpdateStatus > 0)
										{
											RDALogger.LogMessage(RDALogger.ProcLog,
												"- numjobsUpdateStatus: " + numjobsUpdateStatus, 2);
										}

										if (numjobsReconnected > 0)
										{
											RDALogger.LogMessage(RDALogger.ProcLog,
												"- numjobsReconnected: " + numjobsReconnected, 2);
										}

										if (numjobsUnknown > 0)
										{
											RDALogger.LogMessage(RDALogger.ProcLog,
												"* numjobsUnknown: " + numjobsUnknown, 2);
										}

										if (numjobsPending > 0)
										{
											RDALogger.LogMessage(RDALogger.ProcLog,
												"- numjobsPending: " + numjobsPending, 2);
										}

										if (numjobsNoId > 0)
										{
											RDALogger.LogMessage(RDALogger.ProcLog,
												"- numjobsNoId  " + numjobsNoId, 2);
										}

										if (numjobsIdSaved > 0)
										{
											RDALogger.LogMessage(RDALogger.ProcLog,
												"- numjobsIdSaved: " + numjobsIdSaved, 2);
										}

										if (numjobsIdSavedFailed > 0)
										{
											RDALogger.LogMessage(RDALogger.ProcLog,
												"* numjobsIdSavedFailed: " + numjobsIdSavedFailed, 2);
										}

										if (numjobsFailedNitrogen > 0)
										{
											RDALogger.LogMessage(RDALogger.ProcLog,
												"* numjobsFailedNitrogen: " + numjobsFailedNitrogen, 2);
										}
										
										if (jobExceptionMessages.Length > 0)
										{
											RDALogger.LogMessage(RDALogger.ProcLog,
												"**jobExceptionMessages:", 2);
											
											RDALogger.LogMessage(RDALogger.ProcLog,
												string.Format(LightThresholdsResources.LogMultiline, jobExceptionMessages.ToString()), 0, true);
										}

										// New ids are written only while some job is still
										// unfinished; a finished run goes through DoJobsComplete
										// instead. The floor job infos, timestamp and version are
										// written inside a transaction. A failure is logged and
										// the run is not queued for saving.
										if (allJobsRunsIdsSaved && !runJobsPending.ReconnectedRun && !updateInfo)
										{
											RDALogger.LogMessage(RDALogger.ProcLog, "Saving new JobIds", 1);
											try
											{
												using (Transaction t = new Transaction(doc,
														LightThresholdsResources.SaveJobId))
												{
													t.Start();
													LARDataAccess.SetFloorJobInfo(doc, runJobsPending.FloorJobsInfos,
														runJobsPending.GetAnalysisTimeStamp(), runJobsPending.Version);
													t.Commit();
												}

												runJobsPendingInfos.Add(runJobsPending);
											}
											catch
											{
												RDALogger.LogMessage(RDALogger.ProcLog,
													"** Failed to Save new JobIds", 1, true);
											}
										}

										// AllJobsUploaded gates the summary dialog below. It is
										// set when every job seen in this pass had an id.
										if (allJobsRunIdsUpdated)
										{
											RDALogger.LogMessage(RDALogger.ProcLog,
												"- All Jobs Uploaded", 1);
											runJobsPending.AllJobsUploaded = true;
										}

										// A run whose jobs have all finished and that is not
										// CompleteFailed is finalised by DoJobsComplete and queued
										// for the save.
										if (updateInfo && runJobsPending.RunStatus != AnalysisRunStatus.CompleteFailed)
										{
											RDALogger.LogMessage(RDALogger.ProcLog,
												"- All Jobs Complete and Not CompleteFailed", 1);
											DoJobsComplete(doc, runJobsPending);
											runJobsPendingInfos.Add(runJobsPending);
										}
									}
									else
									{
										string JobMonitorMsg =
											runJobsPending.RDAJobMonitor == null ? "* JobMonitor is Null" : "- JobMonitor is not Null";

										RDALogger.LogMessage(RDALogger.ProcLog,
											JobMonitorMsg, 1);
										RDALogger.LogMessage(RDALogger.ProcLog, 
											"- " + (runJobsPending.RDAJobMonitor?.Jobs.Count() ?? 0) +
											" RDAJobMonitor monitored jobs: ", 1);
										RDALogger.LogMessage(RDALogger.ProcLog, 
											"- " + runJobsPending.FloorJobsInfos.Count() + " Floor Jobs", 1);
										if (runJobsPending.InMemory)
										{
											RDALogger.LogMessage(RDALogger.ProcLog,
												"- Run is in memory", 1);
										}
									}
								}
								
								// doAllComplete ends true only when the list is non-empty and
								// every run has AllJobsUploaded. The loop stops at the first run
								// that has not uploaded, though runs before it may already have
								// been added to the save list. anyUnshownJobs records whether any
								// run still has its upload-complete message pending.
								bool doAllComplete = false;
								bool anyUnshownJobs = false;
								foreach (var info in runJobsMemoryPendingInfos)
								{
									doAllComplete = true;
									if (!info.AllJobsUploaded)
									{
										doAllComplete = false;
										break;
									}

									if (info.ShowUploadCompleteMsg && info.RDAJobMonitor.Jobs.Any())
									{
										anyUnshownJobs = true;
										runJobsPendingInfos.Add(info);
									}
								}

								// Example: two runs, both uploaded, with ShowUploadCompleteMsg set
								// on only one, give a single dialog that lists that run with its
								// analysis type and start time.
								if (doAllComplete && anyUnshownJobs)
								{
									RDALogger.LogMessage(RDALogger.ProcLog,
										"All Runs uploaded, showing Complete Message", 1);
									
									UI.TaskDialogEx tdAll = new UI.TaskDialogEx(
										LightThresholdsResources.Title, IsUIMode);
									tdAll.TitleAutoPrefix = false;
									tdAll.MainInstruction = LightThresholdsResources.RunningInCloudAll;
									foreach (var info in runJobsMemoryPendingInfos)
									{
										if (info.ShowUploadCompleteMsg && info.RDAJobMonitor.Jobs.Any())
										{
											tdAll.MainContent += string.Format(
												LightThresholdsResources.RunningInCloudAllRuns,
												AnalysisUtil.AnalysisTypeDisplayNameMap[info.AnalysisType],
												info.AnalysisStartTime.ToShortTimeString()) + "\n\r";
											// Clearing the flag keeps the run out of later summary
											// dialogs, and NeedSave records that this change must
											// still be saved.
											info.ShowUploadCompleteMsg = false;
											info.NeedSave = true;
											runJobsPendingInfos.Add(info);
										}
									}

									tdAll.MainContent += "\n\r" + LightThresholdsResources.SaveMessage;
									tdAll.FooterText = LightThresholdsResources.RunningInCloudAllMsg;
									tdAll.CommonButtons = Autodesk.Revit.UI.TaskDialogCommonButtons.Ok
									                      | Autodesk.Revit.UI.TaskDialogCommonButtons.Close;
									
									RDALogger.LogMessage(RDALogger.ProcLog,
										"", 0);
									RDALogger.LogMessage(RDALogger.ProcLog,
										tdAll.MainContent, 0);
									// Ok saves the document at once together with the collected
									// runs. Any other result only shows a reminder to save, and
									// NeedSave stays set.
									Autodesk.Revit.UI.TaskDialogResult tdAllResult = tdAll.Show();
									if (tdAllResult == Autodesk.Revit.UI.TaskDialogResult.Ok)
									{
										RDALogger.LogMessage(RDALogger.ProcLog,
											"- Autosave selected", 1);
										autoSave = true;

										SaveProject(doc, runJobsPendingInfos);
									}
									else
									{
										RDALogger.LogMessage(RDALogger.ProcLog,
											"- *Autosave false", 1);
										autoSave = false;
										UI.TaskDialogEx tdStore = new UI.TaskDialogEx(
											LightThresholdsResources.Title, IsUIMode);
										tdStore.TitleAutoPrefix = false;
										tdStore.MainInstruction =
											LightThresholdsResources.CompleteAndStoreDialog;
										tdStore.MainContent =
											LightThresholdsResources.CompleteAndStoreDialogMsg;
										tdStore.CommonButtons = Autodesk.Revit.UI.TaskDialogCommonButtons.Ok;
										tdStore.Show();
									}
									
									RDALogger.SaveLogFile(RDALogger.ProcLog);
								}

								// Marks this document's check as done even when no dialog was
								// shown. An exception before this point skips the call.
								AnalysisMgr.SetCheckComplete(doc!.GetHashCode());
							}
							catch (Exception ex)
							{
								// A failure in one document is logged and requests another poll,
								// and the loop moves on to the next document.
								needNewCheck = true;
								RDALogger.LogMessage(RDALogger.ProcLog,
									"**Exception in " + System.Reflection.MethodInfo.GetCurrentMethod().Name, 0);
								RDALogger.LogMessage(RDALogger.ProcLog,
									string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message),
									0, true);
								RDALogger.SaveLogFile(RDALogger.ProcLog);
							}
						}

						// Updated only after every document has been visited, so the throttle
						// counts from the end of a full pass.
						lastCheck = DateTime.Now;
					}
					else
					{
						needNewCheck = true;
						RDALogger.LogMessage(RDALogger.ProcLog,
							"**User not logged in.", 0, true);
					}
				}
				catch (Exception ex)
				{
					// An outer failure is logged but does not set needNewCheck, so the method
					// returns false unless an earlier step had already set it.
					RDALogger.LogMessage(RDALogger.ProcLog,
						"**Exception in " + System.Reflection.MethodInfo.GetCurrentMethod().Name, 0);
					RDALogger.LogMessage(RDALogger.MainLog,
						string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message),
						0, true);
					RDALogger.SaveLogFile(RDALogger.ProcLog);
				}
			}
			else
			{
				needNewCheck = true;
			}

			return needNewCheck;
		}


		/// <summary>
		/// Saves the document for a single run. On success it clears autoSave and the run's
		/// NeedSave and returns true. On failure it shows a dialog, sets NeedSave so the run stays
		/// marked unsaved, and returns false.
		/// </summary>
		public static bool SaveProject(Document doc, AnalysisRunInfoLive runJobsInfo = null)
		{
			RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodInfo.GetCurrentMethod().Name);
			try
			{
				doc.Save();
				autoSave = false;
				if (runJobsInfo != null)
				{
					runJobsInfo.NeedSave = false;
				}
			}
			catch (Exception ex)
			{
				UI.TaskDialogEx td = new UI.TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
				td.TitleAutoPrefix = false;
				td.MainInstruction = LightThresholdsResources.SaveFailed;
				td.MainContent = LightThresholdsResources.SaveFailedMsg;
				td.CommonButtons = Autodesk.Revit.UI.TaskDialogCommonButtons.Ok;
				Autodesk.Revit.UI.TaskDialogResult tResult = td.Show();
				RDALogger.LogMessage(RDALogger.MainLog, "**Automatic Save As failed or cancelled");
				RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + System.Reflection.MethodInfo.GetCurrentMethod().Name);
				RDALogger.LogMessage(RDALogger.MainLog,
				                                        string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message), 0, true);
				if (runJobsInfo != null)
				{
					runJobsInfo.NeedSave = true;
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// The list form called by the idle check gives the same outcome as the single-run overload
		/// for every run in the list. With a null list it only saves the document and resets
		/// autoSave.
		/// </summary>
		public static bool SaveProject(Document doc, List<AnalysisRunInfoLive> runInfos = null)
		{
			RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodInfo.GetCurrentMethod().Name, 1);
			// Appends the run count to the log line only when a list was given.
			var runCountText = runInfos != null ? ": for " + runInfos.Count + " Runs" : "";
			RDALogger.LogMessage(RDALogger.ProcLog, System.Reflection.MethodInfo.GetCurrentMethod().Name + runCountText, 1);
			try
			{
				doc.Save();
				autoSave = false;
				if (runInfos != null)
				{
					foreach (var info in runInfos)
					{
						info.NeedSave = false;
					}
				}
			}
			catch (Exception ex)
			{
				UI.TaskDialogEx td = new UI.TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
				td.TitleAutoPrefix = false;
				td.MainInstruction = LightThresholdsResources.SaveFailed;
				td.MainContent = LightThresholdsResources.SaveFailedMsg;
				td.CommonButtons = Autodesk.Revit.UI.TaskDialogCommonButtons.Ok;
				Autodesk.Revit.UI.TaskDialogResult tResult = td.Show();
				RDALogger.LogMessage(RDALogger.MainLog, "**Automatic Save As failed or cancelled");
				RDALogger.LogMessage(RDALogger.MainLog,
				                                        string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message), 0, true);
				if (runInfos != null)
				{
					foreach (var info in runInfos)
					{
						info.NeedSave = true;
					}
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// Turns each Reconnected job into Complete and leaves jobs in every other state unchanged.
		/// </summary>
		private static void SetResultStatuses(AnalysisRunInfoLive runJobsInfo)
		{
			int numJobs = runJobsInfo.RDAJobMonitor.Jobs.Count;
			for (int i = 0; i < numJobs; i++)
			{
				var job = runJobsInfo.RDAJobMonitor.Jobs[i] as InsightRaaS.RaasJob;
				if (job.CurrentCompletionState == CompletionState.Reconnected)
				{
					job.CurrentCompletionState = CompletionState.Complete;
				}
			}
		}

		/// <summary>
		/// Returns the id string of every job in monitor order, including empty ids.
		/// </summary>
		private static string[] getJobIds(AnalysisRunInfoLive runJobsInfo)
		{
			var jobsToUpload = new List<string>();
			int numJobs = runJobsInfo.RDAJobMonitor.Jobs.Count;
			for (int i = 0; i < numJobs; i++)
			{
				var job = runJobsInfo.RDAJobMonitor.Jobs[i] as InsightRaaS.RaasJob;
				jobsToUpload.Add(job.Id.ToString());
			}

			return jobsToUpload.ToArray();
		}

	}
}
