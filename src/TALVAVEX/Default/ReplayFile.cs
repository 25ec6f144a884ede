/*
 * Describes one replay file and its metadata. The constructor marks it downloaded when the file
 * already exists in the replay folder. LoadMetaData reads the companion ".m" file line by line
 * through HRParser, builds the runner list with intermediate times, jockeys, distances, final
 * times and ranks, fills gaps in the intermediates, orders the runners and sets metaDataLoaded.
 * Download runs the manager's download on its own thread, and Delete removes the file and its
 * metadata and clears the downloaded flag on matching entries in the manager's archives.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using TALVAVEX.Playback;
using System.Threading;
using TALVAVEX.Utility;

namespace TALVAVEX.Default{
	public class ReplayFile
	{
		public ReplayFile(string fileName){
			this.fileName = fileName;
			
			downloaded = System.IO.File.Exists(ReplayDataManager.INSTANCE.persistentPath + "/Replays/" + fileName);
		}
		
		protected string _raceName;
		public string raceName{
			get{ return _raceName; }
			// Setting null throws here because of value.Length; shortRaceName keeps at most the
			// first 35 characters.
			set{ _raceName = value;
				if(value.Length > 35){
					shortRaceName = value.Substring(0, 35);
				}else{
					shortRaceName = value;
				}
			}
		}
		public string shortRaceName{get;protected set;}
		
		public bool remoteFileMissing;
		public bool metaDataLoaded;
		
		public DateTime date;
		
		public int fileLength;
			
		public string fileName;
		
		public float raceNumber = -1;
		
		public RaceInfo raceinfo;
		public TrackCondition racecondition;
		
		public List<HRHorse> metaHorses = new List<HRHorse>();
		public List<HRHorse> brokenMetaHorses = new List<HRHorse>();
		public string raceLength;
		public string venueName;
		
		public string eventName;
		/// <summary>
		/// Will be set to true, if download thread is not over. But replay is already available. Ergo, no need to redownload it.
		/// </summary>
		public bool downloaded;
		
		public bool delete;
		
		public IntermediateTime first600;
		public IntermediateTime firstFinish;
		
		public void LoadMetaData(){
			string path = ReplayDataManager.INSTANCE.persistentPath + "/Replays/" + fileName + ".m";
			if(System.IO.File.Exists(path)){
				bool processedOffical = false;
				bool processedRank = false;
				
				string data = System.IO.File.ReadAllText(ReplayDataManager.INSTANCE.persistentPath + "/Replays/" + fileName + ".m");
				bool dnt = false;
				
				System.IO.StringReader sR = new System.IO.StringReader(data);
				
				while(sR.Peek() != -1){
					string loaded = sR.ReadLine();
					
					// Only lines containing one of these markers reach the parser; all others are
					// skipped.
					if(loaded.Contains ("|I|") || loaded.Contains ("|H") || loaded.Contains ("|J!") || loaded.Contains("0|T") || loaded.Contains ("|F|") || loaded.Contains("|A|")){
						ParserData pD = HRParser.ParseString(loaded);
						
						if(pD is HorseInfo){
							HorseInfo hI = ((HorseInfo)pD);
							HRHorse horse = new HRHorse(hI);
							
							// Runners in state DNS or NR are left out entirely, DNF runners go to
							// brokenMetaHorses and are appended at the end, and all others are
							// ordered below.
							if(horse.state != HRHorse.HorseState.DNS && horse.state != HRHorse.HorseState.NR){
								if(horse.state == HRHorse.HorseState.DNT) dnt = true;
								if(horse.state != HRHorse.HorseState.DNF){
									this.metaHorses.Add(horse);
								}else{
									this.brokenMetaHorses.Add(horse);
								}
							}
						}
						// Intermediates, jockeys, distances, final times and ranks are matched
						// only against metaHorses, so DNF runners, and lines read before their
						// runner's own line, get none of them.
						if(pD is IntermediateTime){
							foreach(HRHorse horse in this.metaHorses){
								IntermediateTime iT = (IntermediateTime) pD;
								if(horse.info.id == iT.id)
									horse.interTimes.Add((IntermediateTime) pD);
							}
						}
						if(pD is JockeyInfo){
							foreach(HRHorse horse in this.metaHorses){
								JockeyInfo jI = (JockeyInfo)pD;
								if(horse.info.jockeyID == jI.id)
									horse.jockey = (JockeyInfo) pD;
							}
						}
						if(pD is DistanceInfo){
							foreach(HRHorse horse in this.metaHorses){
								DistanceInfo dI = (DistanceInfo)pD;
								if(horse.info.id == dI.horseID && dI.distance < 10000) //Erroneous data
								horse.distanceTraveled = dI.distance;
							}
						}
						if(pD is TrackCondition){
							racecondition = pD as TrackCondition;
						}
						if(pD is FinalTime){
							processedOffical = true;
							FinalTime fT = (FinalTime)pD;
							// An exception while applying final times is logged, and the remaining
							// entries of that line are skipped.
							try{
								foreach(FinalTime.FinishTime fI in fT.finishTimes){
									foreach(HRHorse horse in this.metaHorses){
										if(horse.id == fI.horseID)
											horse.finalTime = fI.finishTime;
									}
								}
							}catch(Exception e){
								Debug.LogError(e);
							}
						}
						if(pD is FinalRanking){
							processedRank = true;
							FinalRanking fT = (FinalRanking)pD;
							try{
								foreach(FinalRanking.FinishRank fI in fT.finishRanks){
									foreach(HRHorse horse in this.metaHorses){
										if(horse.id == fI.horseID)
											horse.finalRank = fI.rank;
									}
								}
							}catch(Exception e){
								Debug.LogError(e);
							}
						}
					}
				}
				
				HRHorse referenceHorse = null;
				int length = -1;
				
				//Get Horse with most intermediates.
				for(int m = 0;m<metaHorses.Count;m++){
					int count = metaHorses[m].interTimes.Count;
					// The strict comparison keeps the first of equally long runners; with no
					// runners length stays -1, referenceHorse stays null and the loop over length
					// below does nothing.
					if(count > length){
						referenceHorse = metaHorses[m];
						length = count;
					}
				}
				
				//Make sure, no horse has more intermediates than this one horse.
				foreach(HRHorse horse in metaHorses){
					if(horse.interTimes.Count > 0){
						if(firstFinish == null){
							firstFinish = horse.interTimes[horse.interTimes.Count -1];
						}
						if(horse.interTimes[horse.interTimes.Count -1].intermediateTime < firstFinish.intermediateTime){
							firstFinish = horse.interTimes[horse.interTimes.Count -1];
						}
					}
					
					if(horse.interTimes.Count == length && length > 3){
						if(first600 == null){
							first600 = horse.interTimes[horse.interTimes.Count -4];
						}
						if(horse.interTimes[horse.interTimes.Count -4].intermediateTime < first600.intermediateTime){
							first600 = horse.interTimes[horse.interTimes.Count -4];
						}
					}
				}
				
				// For each of the reference runner's segments, a shorter runner lacking an
				// intermediate with that segment name gets an invalid placeholder at the same
				// position; for example with reference segments A, B, C, a runner with A, C gets B
				// inserted at index 1.
				for(int m = 0;m<length;m++){
					string segment = referenceHorse.interTimes[m].segmentName;
					int segmentID = referenceHorse.interTimes[m].segment;
					foreach(HRHorse horse in metaHorses){
						if(horse.interTimes.Count < length){
							bool found = false;
							foreach(IntermediateTime iT in horse.interTimes){
								if(iT.segmentName == segment){
									found = true;
									break;
								}
							}
							if(!found){
								Debug.Log("Meta fixing " + horse.info.name + " on " + segment);
								IntermediateTime missing = new IntermediateTime();
								missing.isValid = false;
								missing.segmentName = segment;
								missing.segment = segmentID;
								
								horse.interTimes.Insert(m, missing);
							}
						}
					}
				}
				
				// Final ranks take precedence over final times; both branches keep only runners
				// with at least as many intermediates as the reference runner, so runners still
				// short after the gap filling are dropped.
				if(processedRank){
					List<HRHorse> processableHorses = new List<HRHorse>();
					List<HRHorse> brokenHorses = new List<HRHorse>();
					foreach(HRHorse h in metaHorses){
						if(h.interTimes.Count >= length){
							if(h.interTimes.Count < length){
								brokenHorses.Add(h);
							} else {
								processableHorses.Add(h);
							}
						}
					}
					if(length != -1){
						List<HRHorse> processed = processableHorses.OrderBy(o=>o.finalRank).ToList();
						metaHorses = processed;
					}
				}else if(processedOffical){
					List<HRHorse> processableHorses = new List<HRHorse>();
					List<HRHorse> brokenHorses = new List<HRHorse>();
					foreach(HRHorse h in metaHorses){
						if(h.interTimes.Count >= length){
							if(h.interTimes.Count < length){
								brokenHorses.Add(h);
							} else {
								processableHorses.Add(h);
							}
						}
					}
					if(length != -1){
						List<HRHorse> processed = processableHorses.OrderBy(o=>o.finalTime).ToList();
						
						//Check if twins are present, in which case the one with faster intermediates should be in front.
						for(int m = 0;m<processed.Count - 1;m++){
							if(processed[m].finalTime == processed[m+1].finalTime){
								//TWINS! EQUAL final times!
								if(processed[m].interTimes[processed[m].interTimes.Count-1].rank > processed[m+1].interTimes[processed[m+1].interTimes.Count-1].rank){
									var temp = processed[m];
									processed.RemoveAt(m);
									processed.Insert(m+1, temp);
								}
							}
						}
						
						metaHorses = processed;
					}
				}else{Debug.Log("No official Data");
					//This section below, is debatable. For one, sometimes horses will trail to the end, which might take them wrong.
					//Then, sometimes horses will finish equally. But, the R command can only take one horse at such a level.
					//At the end of the race, neither recovery information, nor the last second, nor anything other could possibly be
					//an indicator for the horse with the R. If there even is one.
					
					// Runners without intermediates go last.
					this.metaHorses = this.metaHorses.OrderBy(o=>o.interTimes.Count > 0 ? o.interTimes[o.interTimes.Count-1].rank : int.MaxValue).ToList();
				}
				
				// DNF runners follow the ordered runners in the order they were read.
				for(int m = 0;m<this.brokenMetaHorses.Count;m++){
					this.metaHorses.Add(this.brokenMetaHorses[m]);
				}
				
				this.metaDataLoaded = true;
			}
		}
		
		public void Download(ReplayDataManager manager){
			// The download runs off the main thread; the thread is recorded in
			// manager.downloadThreads.
			Thread newDownloadThread = new Thread(new ThreadStart(()=>{manager.DownloadFile(this);}));
			newDownloadThread.Start();
			
			manager.downloadThreads.Add(newDownloadThread);
		}
		
		public void Delete(){
			System.IO.File.Delete(Application.persistentDataPath + "/Replays/" + fileName);
			if(System.IO.File.Exists(Application.persistentDataPath + "/Replays/" + fileName + ".m"))
				System.IO.File.Delete(Application.persistentDataPath + "/Replays/" + fileName + ".m");
			
			// Every ReplayFile with this file name in the manager's archives, possibly several
			// objects, is marked not downloaded.
			foreach(ReplayEventArchive eventArchive in ReplayDataManager.INSTANCE.archives){
				foreach(ReplayEvent replayEvent in eventArchive.events){
					foreach(ReplayFile replay in replayEvent.replays){
						if(replay.fileName == fileName){
							replay.downloaded = false;
						}
					}
				}
			}
		}
	}
	
}
