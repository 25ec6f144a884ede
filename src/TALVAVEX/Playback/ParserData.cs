/*
 * Defines the message records parsed from the race data feed. Two enums tag each record with its
 * package letter and its content kind, and ParserData carries the fields every record shares. One
 * subclass per content kind holds that kind's parsed fields as public members. HRRace keeps
 * RaceInfo, RaceState, RailNode and Segment records and builds or edits IntermediateTime entries
 * in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;


namespace TALVAVEX.Playback {
    /// <summary>
    /// Package letter of a feed message; HRParser casts the letter straight to this enum.
    /// </summary>
    public enum PackageType {
        MasterData = 'M',
        PermanentData = 'P',
        TriggeredData = 'T',
        HeartBeat = 'H',
        System = 'S'
    }

    /// <summary>
    /// Unknown is the first member and so the default value of a new record's data field.
    /// </summary>
    public enum DataType {
        Unknown,
        Event, Venue, Race, Horse, Jockey, Trainer, Owner, Segment, RailSegment,
        RaceState, LiveData,
        IntTime, Distance, Information, FinalData, FinalRanking
    }

    public class ParserData {

        public PackageType package;
        public DataType data;

        public int timeZone;

        /// <summary>
        /// Empty by default; ToString returns this text once it holds anything else.
        /// </summary>
        public string plainText = string.Empty;

        public DateTime received;
        public DateTime stamp;

        public ParserData() { }

        /// <summary>
        /// Without plain text the result joins the package name, data kind, received and stamp with
        /// vertical bars, such as HeartBeat|Unknown|received|stamp, with dates formatted by the
        /// current culture.
        /// </summary>
        public override string ToString() {
            if (plainText == string.Empty) {
                return string.Empty + package.ToString() + "|" + data.ToString() + "|" + received + "|" + stamp;
            }
            return plainText;
        }
    }

    /// <summary>
    /// Adds no fields; the type alone marks the message.
    /// </summary>
    public class HeartBeat : ParserData
    {
        public HeartBeat() { }
    }

    public class VersionInfo : ParserData {

        public string version;

        public VersionInfo() {
        }
    }

    public class EventInfo : ParserData {

        public string id;
        public string name;
        public DateTime date;
        public string venueId;
        public int raceCount;
        public List<string> raceIDs;

        public EventInfo() {
        }
    }

    public class VenueInfo : ParserData {

        public string id;
        public string name;

        public VenueInfo() {
        }
    }

    public class RaceInfo : ParserData {

        public string id;

        public int number;
        public string name;

        public DateTime scTime;
        public double length;
        public double trackLength;
        public double trackWidth;

        public int horseCount;

        /// <summary>
        /// HRRace.AddHorse accepts only horses whose id appears in this list.
        /// </summary>
        public List<string> horseIDs;

        public RaceInfo() {
        }
    }

    public class DistanceInfo : ParserData {

        public string raceID;
        public string horseID;
        public float distance;

        public DistanceInfo() {
        }
    }   

    public class HorseInfo : ParserData {

        public string id;
        public string name;
        /// <summary>
        /// HRRace matches substrings of this status, such as NR, DNS and anything containing D, to
        /// decide which horses appear in its sorted lists.
        /// </summary>
        public string state;
        /// <summary>
        /// The fallback order in most of HRRace's sorts, ascending.
        /// </summary>
        public int drawNumber;

        public Color raceColor;
        public Color textColor;
        public string handicap;
        public double raceDistance;
        public int lane;
        public Color color;

        public float age;
        public string nation;

        public string jockeyID;
        public string trainerID;
        public int ownerCount;
        public List<string> ownerIDs;

        public HorseInfo() {
        }
    }

    public class JockeyInfo : ParserData {

        public string id;
        public string name;
        public string nation;
        public string imageID;
        public string silkID;

        public Color color0, color1, color2;

        public JockeyInfo() {
        }
    }

    public class TrainerInfo : ParserData {

        public string id;
        public string name;
        public string nation;
        public string imageID;

        public TrainerInfo() {
        }
    }

    public class OwnerInfo : ParserData {

        public string id;
        public string name;
        public string nation;
        public string imageID;

        public OwnerInfo() {
        }
    }

    /// <summary>
    /// HRRace.GetState picks records of this type by their stamp measured from the playback begin
    /// time.
    /// </summary>
    public class RaceState : ParserData {

        public string id;
        public string state;
        public DateTime scTime;
        public TimeSpan rnTime;
        public DateTime startTime;

        public RaceState() {
        }
    }

    public class LiveData : ParserData {

        public Vector3 position;
        public double SoG; // Speed over Ground
        public float CoG; // Course over Ground (heading)
        public string raceID;
        public string id;
        public string state;
        public int rank;
        public int rankIndex;
        public double distanceToFinish;
        public double distanceToFinish2;
        public int segment;
        public int lap;


        public LiveData() { }

    }

    public class IntermediateTime : ParserData {

        public string raceID;
        public string id;
        public int segment;
        public string segmentName;
        /// <summary>
        /// HRRace sorts ascending on this value, so the earliest time comes first.
        /// </summary>
        public TimeSpan intermediateTime;
        public TimeSpan sectionTime;
        /// <summary>
        /// When two horses share a finalTime, HRRace places first the one with the lower rank in
        /// its last intermediate time.
        /// </summary>
        public int rank;
        public double avgSpeed;
        public double topSpeed;

        /// <summary>
        /// Parsed entries default to valid; HRRace creates invalid placeholders for missing
        /// segments and rewrites their stamp from the next valid entry.
        /// </summary>
        public bool isValid = true;

        public IntermediateTime() { }

    }

    public class Segment : ParserData {
        public float length;
        public string raceID;
        public int segment;
        public string segmentName;
        public float distance;
        public Vector3 Point0;
        public Vector3 Point1;
        public Segment() { }
    }

    public class TrackCondition : ParserData
    {
        public string raceID;
        public string weather;
        public string trackCondition;
        public string railPosition;
        public TrackCondition() { }
    }

    public class FinalTime : ParserData
    {

        public struct FinishTime
        {
            public string horseID;
            public TimeSpan finishTime;
        }

        public string raceID;
        public int count;
        public FinishTime[] finishTimes;
        public FinalTime() { }
    }

    public class RailNode : ParserData
    {

        public int index;
        public float x;
        public float y;
        public float z;
        public RailNode() { }
        /// <summary>
        /// Built as (x, z, y): the stored z fills the vector's y component, Unity's vertical axis,
        /// and the stored y fills z.
        /// </summary>
        public Vector3 position
        {
            get
            {
                return new Vector3(x, z, y);
            }
        }
    }

    public class FinalRanking : ParserData
    {

        public struct FinishRank
        {
            public string horseID;
            public int rank;
        }

        public string raceID;
        public int count;
        public FinishRank[] finishRanks;
        public FinalRanking() { }
    }



}
