/*
 * Translates between a '|'-separated text protocol whose messages start with "HR" and ParserData
 * records, and also decodes a fixed-offset binary form of some of the same records. The Request
 * methods build outgoing query strings. ParseString and ParseByteArray turn each incoming message
 * into the ParserData subtype chosen by its package and data codes, filling the shared header
 * fields (package, time zone, receive time, timestamp) before the type-specific ones. The two
 * Convert methods hold the letter-to-DataType mapping, which depends on the package because one
 * letter means different things in different packages. Both parsers catch exceptions from their
 * whole body and return a VersionInfo carrying an error text instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using UnityEngine;


namespace TALVAVEX.Playback
{
    public static class HRParser
    {
        /// <summary>
        /// ParseString reads this on every call: when true, it copies the trimmed message into the
        /// plainText of most records it builds; when false, plainText stays empty. ParseByteArray
        /// never reads it, and being static it is shared by all callers.
        /// </summary>
        public static bool WRITE_PLAIN_TEXT = false;

        /// <summary>
        /// Inverse of ConvertCharToDataType for the letter in field 3 of a message. The package
        /// must be given because letters repeat across packages: RaceState and Segment both give
        /// 'S', Trainer and Distance give 'T', Race and FinalRanking give 'R'. Any pair not listed,
        /// including every System combination, falls through to 'H', the same letter Horse returns,
        /// so 'H' alone can't tell them apart.
        /// </summary>
        public static char ConvertDataTypeToChar(DataType dt, PackageType pt)
        {
            switch (pt)
            {
                case PackageType.PermanentData:
                    switch (dt)
                    {
                        case DataType.RaceState:
                            return 'S';
                        case DataType.LiveData:
                            return 'L';
                    }
                    break;
                case PackageType.MasterData:
                    switch (dt)
                    {
                        case DataType.Event:
                            return 'E';
                        case DataType.Venue:
                            return 'V';
                        case DataType.Race:
                            return 'R';
                        case DataType.Horse:
                            return 'H';
                        case DataType.Jockey:
                            return 'J';
                        case DataType.Trainer:
                            return 'T';
                        case DataType.Owner:
                            return 'O';
                        case DataType.Segment:
                            return 'S';
                        case DataType.RailSegment:
                            return 'D';
                    }
                    break;
                case PackageType.TriggeredData:
                    switch (dt)
                    {
                        case DataType.IntTime:
                            return 'I';
                        case DataType.Distance:
                            return 'T';
                        case DataType.Information:
                            return 'A';
                        case DataType.FinalData:
                            return 'F';
                        case DataType.FinalRanking:
                            return 'R';
                    }
                    break;
                case PackageType.HeartBeat:
                    return 'H';
            }
            // Reached by every unmatched inner switch through its break, and by packages with no
            // case here.
            return 'H';
        }

        /// <summary>
        /// Maps the first letter of the data field to a DataType within the given package, so 'T'
        /// is Trainer under MasterData but Distance under TriggeredData. Unmatched letters, and
        /// every letter under HeartBeat, give Unknown; ParseString turns that into RaceState for
        /// PermanentData and into a null result for the other packages.
        /// </summary>
        public static DataType ConvertCharToDataType(char c, PackageType pt)
        {
            switch (pt)
            {
                case PackageType.PermanentData:
                    switch (c)
                    {
                        case 'S':
                            return DataType.RaceState;
                        case 'L':
                            return DataType.LiveData;
                    }
                    break;
                case PackageType.MasterData:
                    switch (c)
                    {
                        case 'E':
                            return DataType.Event;
                        case 'V':
                            return DataType.Venue;
                        case 'R':
                            return DataType.Race;
                        case 'H':
                            return DataType.Horse;
                        case 'J':
                            return DataType.Jockey;
                        case 'T':
                            return DataType.Trainer;
                        case 'O':
                            return DataType.Owner;
                        case 'S':
                            return DataType.Segment;
                        case 'D':
                            return DataType.RailSegment;
                    }
                    break;
                case PackageType.TriggeredData:
                    switch (c)
                    {
                        case 'I':
                            return DataType.IntTime;
                        case 'T':
                            return DataType.Distance;
                        case 'A':
                            return DataType.Information;
                        case 'F':
                            return DataType.FinalData;
                        case 'R':
                            return DataType.FinalRanking;
                    }
                    break;
                case PackageType.System:
                    // The answer to RequestVersion, which ParseString reads in its Venue branch.
                    if (c == 'V')
                        return DataType.Venue;
                    break;
            }
            return DataType.Unknown;
        }

        /// <summary>
        /// Builds the version query in the System package; ParseString turns its reply into a
        /// VersionInfo. Unlike replies, requests carry no timestamp field, so the code with its
        /// trailing '?' sits directly in field 2.
        /// </summary>
        static public string RequestVersion()
        {

            string request = "HR|S|V?";
            return request;
        }

        /// <summary>
        /// Queries one event; the id is appended after a '|' exactly as given.
        /// </summary>
        static public string RequestEvent(string id)
        {
            string request = "HR|M|E?|" + id;
            return request;
        }

        /// <summary>
        /// Same query with no id field at all.
        /// </summary>
        static public string RequestEvent()
        {
            string request = "HR|M|E?";
            return request;
        }

        static public string RequestVenue(string id)
        {
            string request = "HR|M|V?|" + id;
            return request;
        }

        static public string RequestVenue()
        {
            string request = "HR|M|V?";
            return request;
        }

        static public string RequestRace(string id)
        {
            string request = "HR|M|R?|" + id;
            return request;
        }

        static public string RequestRace()
        {
            string request = "HR|M|R?";
            return request;
        }

        /// <summary>
        /// The double-letter 'RR' code asks for all races. ParseString treats replies coded RR0 or
        /// RR1 as heartbeats and parses other replies whose code starts with 'R' as single races.
        /// </summary>
        static public string RequestAllRace()
        {
            string request = "HR|M|RR?";
            return request;
        }

        static public string RequestHorse(string horseId)
        {
            string request = "HR|M|H?|" + horseId;
            return request;
        }

        /// <summary>
        /// Asks for every horse of a race. The pattern '&lt;letter&gt;R?|raceId' repeats below for
        /// jockeys, trainers and owners, and replies coded with that letter plus R and 0 or 1 come
        /// back from ParseString as a HeartBeat.
        /// </summary>
        static public string RequestAllHorses(string raceId)
        {
            string request = "HR|M|HR?|" + raceId;
            return request;
        }

        static public string RequestJockey(string jockeyId)
        {
            string request = "HR|M|J?|" + jockeyId;
            return request;
        }

        static public string RequestAllJockeys(string raceId)
        {
            string request = "HR|M|JR?|" + raceId;
            return request;
        }

        static public string RequestTrainer(string trainerId)
        {
            string request = "HR|M|T?|" + trainerId;
            return request;
        }

        static public string RequestAllTrainers(string raceId)
        {
            string request = "HR|M|TR?|" + raceId;
            return request;
        }

        static public string RequestOwner(string ownerId)
        {
            string request = "HR|M|O?|" + ownerId;
            return request;
        }

        static public string RequestAllOwners(string raceId)
        {
            string request = "HR|M|OR?|" + raceId;
            return request;
        }

        /// <summary>
        /// Segments are only requested per race; 'S' replies in the master package are parsed as
        /// Segment records.
        /// </summary>
        static public string RequestSegments(string raceId)
        {
            string request = "HR|M|SR?|" + raceId;
            return request;
        }

        /// <summary>
        /// Decodes a binary packet. Bytes 0-10 form a header: byte 1 picks the package (0 master, 1
        /// permanent, 2 triggered, anything else heartbeat), bytes 2-9 hold DateTime ticks, and
        /// byte 10 holds the data type; the body starts at byte 11. BitConverter reads multi-byte
        /// numbers in the machine's byte order. Only race state, live data and intermediate time
        /// bodies are decoded.
        /// </summary>
        static public ParserData ParseByteArray(byte[] data)
        {
            try
            {
                PackageType pt = PackageType.HeartBeat;
                // Take(11) copies at most 11 bytes, so with a packet shorter than 11 bytes the
                // read of header[10] throws and control goes to the outer catch.
                byte[] header = data.Take(11).ToArray();
                switch (header[1])
                {
                    case 0:
                        pt = PackageType.MasterData;
                        break;
                    case 1:
                        pt = PackageType.PermanentData;
                        break;
                    case 2:
                        pt = PackageType.TriggeredData;
                        break;
                    default:
                        pt = PackageType.HeartBeat;
                        break;
                }

                DataType dt;
                // Byte 10 is read together with the package. 0 means race state only in a
                // permanent package and intermediate time in every other package, master and
                // heartbeat included. 1 means live data whatever the package. Any other value
                // gives Unknown, which reaches the plain ParserData return.
                switch (header[10])
                {
                    case 0:
                        {
                            if (pt == PackageType.PermanentData)
                            {
                                dt = DataType.RaceState;
                            }
                            else
                            {
                                dt = DataType.IntTime;
                            }
                            break;
                        }
                    case 1:
                        dt = DataType.LiveData;
                        break;
                    default:
                        dt = DataType.Unknown;
                        break;
                }
                ParserData p = new ParserData();
                
                // Bytes 2-9 are taken as a tick count in 100 ns units, and the DateTime has
                // unspecified kind. If fewer than eight bytes are there, BitConverter throws into
                // the outer catch.
                DateTime timeStamp = new DateTime(BitConverter.ToInt64(data.Skip(2).Take(8).ToArray(), 0));

                p.package = pt;
                // The binary form carries no UTC offset, so the zone is fixed at 1 here, while
                // ParseString reads it from the message.
                p.timeZone = 1;
                p.received = DateTime.Now;
                p.stamp = timeStamp;
                p.data = dt;

                // Race State
                if (p.data == DataType.RaceState)
                {
                    // Body layout: race id at bytes 11-14, state byte at 15, then scheduled,
                    // running and start times at 16-19, 20-23 and 24-27, each in milliseconds.
                    RaceState r = new RaceState();
                    r.package = pt;
                    r.timeZone = 1;
                    r.received = DateTime.Now;
                    r.stamp = timeStamp;
                    r.data = dt;

                    uint rID = 0;
                    byte rState = 0;
                    int scTime = 0;
                    int rnTime = 0;
                    int startTime = 0;
                    

                    // Each field has its own try, so a short packet keeps the fields already read,
                    // logs which one failed and leaves the rest at 0 instead of losing the whole
                    // record.
                    try { rID = BitConverter.ToUInt32(data.Skip(11).Take(4).ToArray(), 0); }
                    catch (Exception) { Debug.Log("ERROR ID"); }

                    try { rState = data.Skip(11).ToArray()[4]; }
                    catch (Exception) { Debug.Log("ERROR STATE"); }

                    try { scTime = BitConverter.ToInt32(data.Skip(16).Take(4).ToArray(), 0); }
                    catch (Exception) { Debug.Log("ERROR SCHEDULE"); }

                    try { rnTime = BitConverter.ToInt32(data.Skip(20).Take(4).ToArray(), 0); }
                    catch (Exception) { Debug.Log("ERROR RUNNING"); }

                    try { startTime = BitConverter.ToInt32(data.Skip(24).Take(4).ToArray(), 0); }
                    catch (Exception) { Debug.Log("ERROR START"); }

                    

                    r.id = "" + rID;
                    string state;
                    // State byte to letter: 0 S, 1 A, 2 R, 3 F. Any other value also gives S, the
                    // same as 0.
                    switch (rState)
                    {
                        case 0:
                            state = "S";
                            break;
                        case 1:
                            state = "A";
                            break;
                        case 2:
                            state = "R";
                            break;
                        case 3:
                            state = "F";
                            break;
                        default:
                            state = "S";
                            break;
                    }
                    r.state = state;
                    // Milliseconds after today's local midnight: 45,000,000 ms gives 12:30:00 on
                    // the current date.
                    r.scTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0).AddMilliseconds(scTime);
                    // Running time as a duration: 95,400 ms gives 1 min 35.4 s.
                    r.rnTime = new TimeSpan(0, 0, 0, 0, rnTime);

                    // The start time is applied only for a packet of exactly 28 bytes, the 11-byte
                    // header plus the full 17-byte body. Any other length leaves startTime unset,
                    // even if the earlier try did read a value.
                    if (data.Length == 28)
                        r.startTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0).AddMilliseconds(startTime);
                    return r;
                }
                // Live Data
                else if (p.data == DataType.LiveData)
                {
                    // Body layout: id 11-14, x/y/z 15-26, speed over ground 27-30, course 31-32,
                    // race id 35-38, state 39, rank 40-43, rank index 44-47, two distances to
                    // finish 48-55, segment 56, lap 57. So at least 58 bytes are needed, and any
                    // missing byte throws into the outer catch.
                    LiveData l = new LiveData();
                    l.package = pt;
                    l.timeZone = 1;
                    l.received = DateTime.Now;
                    l.stamp = timeStamp;
                    l.data = dt;

                    uint id = BitConverter.ToUInt32(data.Skip(11).Take(4).ToArray(), 0);
                    int x = BitConverter.ToInt32(data.Skip(15).Take(4).ToArray(), 0);
                    int y = BitConverter.ToInt32(data.Skip(19).Take(4).ToArray(), 0);
                    int z = BitConverter.ToInt32(data.Skip(23).Take(4).ToArray(), 0);
                    int sog = BitConverter.ToInt32(data.Skip(27).Take(4).ToArray(), 0);
                    // Four bytes are taken, but ToInt16 reads only the first two, bytes 31-32.
                    short cog = BitConverter.ToInt16(data.Skip(31).Take(4).ToArray(), 0);
                    uint raceID = BitConverter.ToUInt32(data.Skip(35).Take(4).ToArray(), 0);
                    byte state = data.Skip(39).ToArray()[0];
                    int rank = BitConverter.ToInt32(data.Skip(40).Take(4).ToArray(), 0);
                    int rankIndex = BitConverter.ToInt32(data.Skip(44).Take(4).ToArray(), 0);
                    int dtf = BitConverter.ToInt32(data.Skip(48).Take(4).ToArray(), 0);
                    int dtf2 = BitConverter.ToInt32(data.Skip(52).Take(4).ToArray(), 0);
                    byte segment = data.Skip(56).ToArray()[0];
                    byte lap = data.Skip(57).ToArray()[0];
                    l.id = "" + id;
                    // Coordinates arrive in hundredths, and the wire's z becomes Unity's y, the
                    // vertical axis: x=1250, y=-300, z=40 gives (12.5, 0.4, -3).
                    l.position = new Vector3(x / 100f, z / 100f, y / 100f);
                    // Speed is also in hundredths; course is kept as the raw integer.
                    l.SoG = sog / 100f;
                    l.CoG = cog;
                    l.raceID = "" + raceID;
                    string stateS;
                    // 0 RUN, 1 DNF, 2 DNS, 3 FIN; any other value reads as RUN.
                    switch (state)
                    {
                        case 0:
                            stateS = "RUN";
                            break;
                        case 1:
                            stateS = "DNF";
                            break;
                        case 2:
                            stateS = "DNS";
                            break;
                        case 3:
                            stateS = "FIN";
                            break;
                        default:
                            stateS = "RUN";
                            break;
                    }
                    l.state = stateS;

                    l.rank = rank;
                    l.rankIndex = rankIndex;
                    try
                    {
                        // Both distances are in hundredths: 12345 becomes 123.45.
                        l.distanceToFinish = (float)dtf / 100;
                        l.distanceToFinish2 = (float)dtf2 / 100;

                    }

                    catch (Exception)
                    {

                    }
                    l.segment = segment;
                    l.lap = lap;

                    string mesage = string.Empty;
                    foreach (byte e in data)
                    {
                        mesage += e.ToString("X2");
                    }
                    return l;
                }
                else if (p.data == DataType.IntTime)
                {
                    // Body: race id 11-14, horse id 15-18, section number at 19, name length n at
                    // 20, then n bytes of UTF-8 name from 21. Every later field shifts by n:
                    // intermediate time at 21+n, section time 25+n, average speed 29+n, top speed
                    // 33+n, rank 37+n. With n = 6, the rank byte is at 43, so the packet needs at
                    // least 44 bytes.
                    IntermediateTime it = new IntermediateTime();
                    it.package = pt;
                    it.timeZone = 1;
                    it.received = DateTime.Now;
                    it.stamp = timeStamp;

                    uint raceID = BitConverter.ToUInt32(data.Skip(11).Take(4).ToArray(), 0);
                    uint id = BitConverter.ToUInt32(data.Skip(15).Take(4).ToArray(), 0);



                    byte section = data.Skip(19).ToArray()[0];
                    byte sectionNameLenght = data.Skip(20).ToArray()[0];

                    // Take(n) stops at the end of the array, so a truncated name is decoded short
                    // without an exception. The later fixed-width reads then fail and end in the
                    // outer catch.
                    string sectionName = Encoding.UTF8.GetString(data.Skip(21).Take(sectionNameLenght).ToArray());

                    uint intTime = BitConverter.ToUInt32(data.Skip(21 + sectionNameLenght).Take(4).ToArray(), 0);
                    uint secTime = BitConverter.ToUInt32(data.Skip(25 + sectionNameLenght).Take(4).ToArray(), 0);
                    // Rank is read ahead of the speeds in the code but comes from the last
                    // position of the body.
                    byte rank = data.Skip(37 + sectionNameLenght).ToArray()[0];

                    uint avgSpeed = BitConverter.ToUInt32(data.Skip(29 + sectionNameLenght).Take(4).ToArray(), 0);
                    uint topSpeed = BitConverter.ToUInt32(data.Skip(33 + sectionNameLenght).Take(4).ToArray(), 0);


                    it.data = dt;
                    it.raceID = "" + raceID;
                    it.id = "" + id;

                    it.segment = section;
                    it.segmentName = sectionName;

                    // Both times are milliseconds turned into durations: 83,450 gives 1 min 23.45
                    // s.
                    it.intermediateTime = new TimeSpan(0, 0, 0, 0, (int)intTime);
                    it.sectionTime = new TimeSpan(0, 0, 0, 0, (int)secTime);
                    it.rank = rank;
                    // Speeds arrive in hundredths, like the live-data speed.
                    it.avgSpeed = avgSpeed / 100f;
                    it.topSpeed = topSpeed / 100f;

                    return it;
                }
                else
                {
                    // Any data type not handled above, such as Unknown, ends here with only the
                    // shared header fields set.
                    return p;
                }
            }
            catch (Exception)
            {
                // Any exception, such as a read past the end of a short packet, is reported as a
                // VersionInfo whose version holds an error text, so callers get this object rather
                // than an exception or null.
                VersionInfo v = new VersionInfo();
                v.version = "THERE HAS BEEN AN UNEXPECTED ERROR";
                return v;
            }
        }

        /// <summary>
        /// Parses one text message of '|'-separated fields: 0 is 'HR', 1 the package letter, 2 a
        /// timestamp with offset, 3 the data code whose first letter picks the DataType, and 4
        /// onward the record fields at the positions each case below reads. Numbers go through
        /// Convert, so they are parsed with the current culture's format. A missing field or a bad
        /// number ends in the final catch, while an unmapped data code returns null.
        /// </summary>
        static public ParserData ParseString(String data)
        {
            try
            {
                // Anything before the first 'HR' is dropped. With no 'HR', IndexOf gives -1 and
                // Substring throws into the catch. A final character with code 3 is then removed
                // so it doesn't stick to the last field.
                data = data.Substring(data.IndexOf("HR"));
                if (data[data.Length - 1] == 3)
                {
                    data = data.Substring(0, data.Length - 1);
                }

                PackageType pt;

                DataType dt;

                string plainText = string.Empty;
                if (HRParser.WRITE_PLAIN_TEXT)
                {
                    plainText = data;
                }

                string[] commands = data.Split('|');
                // Only the first character of field 1 is used, and it is cast straight to
                // PackageType, so a named member is matched only if its underlying value equals
                // that character's code. The switch has only a default branch.
                char packageChar = commands[1][0];
                switch (packageChar)
                {
                    default:
                        pt = (PackageType)packageChar;
                        break;
                }

                string st = commands[2];
                // Only the part after 'T' is kept, split at the offset sign. '…T14:05:30+02:00'
                // gives 14:05:30 on today's date (DateTime.Parse fills a missing date with the
                // current one) and timeZone 2. '…T09:00:00-05:30' gives -5, since the offset's
                // minutes are dropped. A timestamp without an offset has no second part and ends
                // in the catch.
                string[] timeParts = st.Split('T')[1].Split(new[] { '+', '-' });
                DateTime timeStamp = DateTime.Parse(timeParts[0]);
                bool neg = !st.Contains("+");
                int timeZone = Convert.ToInt32(timeParts[1].Split(':')[0]);
                if (neg)
                    timeZone *= -1;

                ParserData p = new ParserData();
                p.package = pt;
                p.timeZone = timeZone;
                p.received = DateTime.Now;
                p.stamp = timeStamp;

                // Heartbeat packages skip field 3 and go to the else branch, so they need only
                // three fields.
                if (pt != PackageType.HeartBeat)
                {

                    dt = ConvertCharToDataType(commands[3][0], pt);

                    switch (pt)
                    {
                        case PackageType.MasterData:
                            if (dt == DataType.RaceState)
                                dt = DataType.Segment;
                            break;
                        // In a permanent package any letter other than 'S' and 'L' is unmapped and
                        // becomes RaceState here, so only 'L' yields live data.
                        case PackageType.PermanentData:
                            if (dt == DataType.Unknown)
                                dt = DataType.RaceState;
                            break;
                        case PackageType.TriggeredData:
                            break;
                    }


                    p.data = dt;

                    switch (dt)
                    {
                        // Here Unknown can only come from a master, triggered or system message
                        // whose letter has no mapping; it returns null rather than the error
                        // object.
                        case DataType.Unknown:
                            return null;
                        case DataType.Event:
                            // Fields: 4 id, 5 name, 6 date as year-month-day, 7 venue id, 8 race
                            // count n, then n race ids in fields 9 to 8+n, so n = 3 reads fields
                            // 9, 10 and 11. A missing id field throws into the outer catch.
                            EventInfo e = new EventInfo();
                            e.package = pt;
                            e.timeZone = timeZone;
                            e.received = DateTime.Now;
                            e.stamp = timeStamp;
                            e.data = dt;
                            e.id = commands[4];
                            e.name = commands[5];
                            e.plainText = plainText;
                            string[] dateParts = commands[6].Split('-');
                            // An unparsable date is ignored and date keeps its default value; the
                            // rest of the event is still filled.
                            try
                            {
                                e.date = new DateTime(Convert.ToInt32(dateParts[0]), Convert.ToInt32(dateParts[1]), Convert.ToInt32(dateParts[2]));

                            }
                            catch (Exception) { }
                            e.venueId = commands[7];
                            e.raceCount = Convert.ToInt32(commands[8]);
                            e.raceIDs = new List<string>();
                            string joinedIds = string.Empty;
                            for (int i = 0; i < e.raceCount; i++)
                            {
                                joinedIds += commands[9 + i] + "/";
                                e.raceIDs.Add(commands[9 + i]);
                            }

                            return e;
                        case DataType.Venue:

                            // The letter 'V' is shared with the version reply. In the System
                            // package, field 4 is the version text; otherwise fields 4 and 5 are
                            // the venue id and name.
                            if (pt == PackageType.System)
                            {
                                VersionInfo vi = new VersionInfo();
                                vi.package = pt;
                                vi.timeZone = timeZone;
                                vi.received = DateTime.Now;
                                vi.stamp = timeStamp;
                                vi.data = dt;
                                vi.version = commands[4];
                                vi.plainText = plainText;
                                return vi;

                            }
                            else
                            {
                                VenueInfo v = new VenueInfo();
                                v.package = pt;
                                v.timeZone = timeZone;
                                v.received = DateTime.Now;
                                v.stamp = timeStamp;
                                v.data = dt;
                                v.id = commands[4];
                                v.name = commands[5];
                                v.plainText = plainText;
                                return v;

                            }
                        case DataType.Race:
                            // Replies coded RR1 or RR0 answer RequestAllRace. They also start with
                            // 'R', so they are caught here and returned as a HeartBeat that keeps
                            // only the timestamp, zone and text.
                            if (commands[3] == "RR1" || commands[3] == "RR0")
                            {
                                HeartBeat hb = new HeartBeat();
                                hb.package = PackageType.HeartBeat;
                                hb.timeZone = timeZone;
                                hb.received = DateTime.Now;
                                hb.stamp = timeStamp;
                                hb.plainText = plainText;
                                return hb;
                            }

                            // Fields: 4 id, 5 number, 6 name, 7 scheduled time as hh:mm, 8 race
                            // length, 9 and 10 track length and width, 11 horse count n, then n
                            // horse ids from field 12. The time is set on today's date with
                            // seconds 0, so '14:30' gives 14:30:00 today.
                            RaceInfo ri = new RaceInfo();
                            ri.package = pt;
                            ri.timeZone = timeZone;
                            ri.received = DateTime.Now;
                            ri.stamp = timeStamp;
                            ri.data = dt;
                            ri.id = commands[4];
                            ri.number = Convert.ToInt32(commands[5]);
                            ri.name = commands[6];
                            ri.scTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Convert.ToInt32(commands[7].Split(':')[0]), Convert.ToInt32(commands[7].Split(':')[1]), 0);
                            ri.length = Convert.ToDouble(commands[8]);
                            ri.trackLength = Convert.ToDouble(commands[9]);
                            ri.trackWidth = Convert.ToDouble(commands[10]);
                            ri.horseCount = Convert.ToInt32(commands[11]);
                            ri.horseIDs = new List<string>();
                            ri.plainText = plainText;
                            joinedIds = string.Empty;
                            for (int i = 0; i < ri.horseCount; i++)
                            {
                                joinedIds += commands[12 + i] + "/";
                                ri.horseIDs.Add(commands[12 + i]);
                            }
                            return ri;
                        case DataType.Horse:
                            if (commands[3] == "HR1" || commands[3] == "HR0")
                            {
                                HeartBeat hb = new HeartBeat();
                                hb.package = PackageType.HeartBeat;
                                hb.timeZone = timeZone;
                                hb.received = DateTime.Now;
                                hb.stamp = timeStamp;
                                return hb;
                            }
                            // Fields: 4 id, 5 name, 6 state, 7 draw number, 8 race colour and 9
                            // text colour as 'r,g,b' in 0-255, 10 handicap, 11 race distance, 12
                            // lane, 13 horse colour, 14 age, 15 nation, 16 jockey id, 17 trainer
                            // id, 18 owner count n, then n owner ids from field 19.
                            HorseInfo h = new HorseInfo();
                            h.package = pt;
                            h.timeZone = timeZone;
                            h.received = DateTime.Now;
                            h.stamp = timeStamp;
                            h.data = dt;
                            h.id = commands[4];
                            h.name = commands[5];
                            h.state = commands[6];
                            h.drawNumber = Convert.ToInt32(commands[7]);

                            string[] c = commands[8].Split(',');
                            // Each channel is divided by 255, so '255,128,0' gives (1, 0.502, 0).
                            h.raceColor = new Color(Convert.ToInt32(c[0]) / 255f, Convert.ToInt32(c[1]) / 255f, Convert.ToInt32(c[2]) / 255f);
                            // A pure black race colour, '0,0,0', is replaced by a dark grey of
                            // 0.235 per channel.
                            if (h.raceColor == Color.black)
                                h.raceColor = new Color(0.235f, 0.235f, 0.235f);
                            c = commands[9].Split(',');
                            h.textColor = new Color(Convert.ToInt32(c[0]) / 255f, Convert.ToInt32(c[1]) / 255f, Convert.ToInt32(c[2]) / 255f);

                            h.handicap = commands[10];
                            h.raceDistance = Convert.ToDouble(commands[11]);
                            h.lane = Convert.ToInt32(commands[12]);

                            c = commands[13].Split(',');
                            // Unlike the two colours above, this one accepts a field without
                            // exactly three parts and falls back to black; the other two throw
                            // into the outer catch.
                            if (c.Length == 3)
                            {
                                h.color = new Color(Convert.ToInt32(c[0]) / 255f, Convert.ToInt32(c[1]) / 255f, Convert.ToInt32(c[2]) / 255f);
                            }
                            else
                            {
                                h.color = Color.black;
                            }

                            h.age = Convert.ToSingle(commands[14]);
                            h.nation = commands[15];


                            h.jockeyID = commands[16];
                            h.trainerID = commands[17];
                            h.ownerCount = Convert.ToInt32(commands[18]);
                            h.ownerIDs = new List<string>();
                            for (int i = 0; i < h.ownerCount; i++)
                            {
                                h.ownerIDs.Add(commands[19 + i]);
                            }

                            h.plainText = plainText;

                            return h;
                        case DataType.Jockey:
                            if (commands[3] == "JR1" || commands[3] == "JR0")
                            {
                                HeartBeat hb = new HeartBeat();
                                hb.package = PackageType.HeartBeat;
                                hb.timeZone = timeZone;
                                hb.received = DateTime.Now;
                                hb.stamp = timeStamp;
                                return hb;
                            }
                            // Fields 4 id and 5 name are required. Field 6 nation, 7 image id, 8
                            // silk id and 9-11 three 'r,g,b' colours are optional.
                            JockeyInfo j = new JockeyInfo();
                            j.package = pt;
                            j.timeZone = timeZone;
                            j.received = DateTime.Now;
                            j.stamp = timeStamp;
                            j.data = dt;
                            j.id = commands[4];
                            j.name = commands[5];
                            // A missing or malformed optional field stops the block at that point:
                            // earlier fields keep their values, later ones stay at their defaults,
                            // and the jockey is still returned.
                            try
                            {
                                j.nation = commands[6];
                                j.imageID = commands[7];
                                j.silkID = commands[8];

                                c = commands[9].Split(',');
                                j.color0 = new Color(Convert.ToInt32(c[0]) / 255f, Convert.ToInt32(c[1]) / 255f, Convert.ToInt32(c[2]) / 255f);
                                c = commands[10].Split(',');
                                j.color1 = new Color(Convert.ToInt32(c[0]) / 255f, Convert.ToInt32(c[1]) / 255f, Convert.ToInt32(c[2]) / 255f);
                                c = commands[11].Split(',');
                                j.color2 = new Color(Convert.ToInt32(c[0]) / 255f, Convert.ToInt32(c[1]) / 255f, Convert.ToInt32(c[2]) / 255f);

                            }
                            catch (Exception) { }

                            j.plainText = plainText;

                            return j;
                        case DataType.Trainer:
                            if (commands[3] == "TR1" || commands[3] == "TR0")
                            {
                                HeartBeat hb = new HeartBeat();
                                hb.package = PackageType.HeartBeat;
                                hb.timeZone = timeZone;
                                hb.received = DateTime.Now;
                                hb.stamp = timeStamp;
                                return hb;
                            }
                            // Fields 4 id, 5 name, 6 nation, 7 image id; the owner record below
                            // uses the same layout.
                            TrainerInfo t = new TrainerInfo();
                            t.package = pt;
                            t.timeZone = timeZone;
                            t.received = DateTime.Now;
                            t.stamp = timeStamp;
                            t.data = dt;
                            t.id = commands[4];
                            t.name = commands[5];
                            t.nation = commands[6];
                            t.imageID = commands[7];
                            t.plainText = plainText;

                            return t;
                        case DataType.Owner:
                            if (commands[3] == "OR1" || commands[3] == "OR0")
                            {
                                HeartBeat hb = new HeartBeat();
                                hb.package = PackageType.HeartBeat;
                                hb.timeZone = timeZone;
                                hb.received = DateTime.Now;
                                hb.stamp = timeStamp;
                                return hb;
                            }
                            OwnerInfo o = new OwnerInfo();
                            o.package = pt;
                            o.timeZone = timeZone;
                            o.received = DateTime.Now;
                            o.stamp = timeStamp;
                            o.data = dt;
                            o.id = commands[4];
                            o.name = commands[5];
                            o.nation = commands[6];
                            o.imageID = commands[7];
                            o.plainText = plainText;

                            return o;
                        case DataType.RaceState:
                            // Text form of the binary race state: 4 id, 5 state kept as text, 6
                            // scheduled and 8 start time as hh:mm on today's date, 7 running time
                            // in TimeSpan format.
                            RaceState r = new RaceState();
                            r.package = pt;
                            r.timeZone = timeZone;
                            r.received = DateTime.Now;
                            r.stamp = timeStamp;
                            r.data = dt;
                            r.id = commands[4];
                            r.state = commands[5];
                            r.scTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Convert.ToInt32(commands[6].Split(':')[0]), Convert.ToInt32(commands[6].Split(':')[1]), 0);
                            r.rnTime = TimeSpan.Parse(commands[7]);
                            r.startTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Convert.ToInt32(commands[8].Split(':')[0]), Convert.ToInt32(commands[8].Split(':')[1]), 0);
                            r.plainText = plainText;

                            return r;
                        case DataType.LiveData:
                            // Fields 5-7 are x, y, z in final units, without the division by 100
                            // used in the binary form, and the wire's z becomes Unity's y. Then
                            // come 8 speed, 9 course, 10 race id, 11 state text, 12 rank, 13 rank
                            // index, 14-15 distances, 16 segment, 17 lap.
                            LiveData l = new LiveData();
                            l.package = pt;
                            l.timeZone = timeZone;
                            l.received = DateTime.Now;
                            l.stamp = timeStamp;
                            l.data = dt;
                            l.id = commands[4];
                            l.position = new Vector3(Convert.ToSingle(commands[5]), Convert.ToSingle(commands[7]), Convert.ToSingle(commands[6]));
                            l.SoG = Convert.ToDouble(commands[8]);
                            l.CoG = Convert.ToSingle(commands[9]);
                            l.raceID = commands[10];
                            l.state = commands[11];
                            l.rank = Convert.ToInt32(commands[12]);
                            l.rankIndex = Convert.ToInt32(commands[13]);

                            // A distance containing 'NaN' is stored as -1 instead of being parsed.
                            if (!commands[14].Contains("NaN"))
                            {
                                l.distanceToFinish = Convert.ToDouble(commands[14]);
                            }
                            else
                            {
                                l.distanceToFinish = -1d;
                            }
                            if (!commands[15].Contains("NaN"))
                            {
                                l.distanceToFinish2 = Convert.ToDouble(commands[15]);
                            }
                            else
                            {
                                l.distanceToFinish2 = -1d;
                            }
                            l.segment = Convert.ToInt32(commands[16]);
                            l.lap = Convert.ToInt32(commands[17]);
                            l.plainText = plainText;

                            return l;
                        case DataType.IntTime:
                            IntermediateTime it = new IntermediateTime();
                            it.package = pt;
                            it.timeZone = timeZone;
                            it.received = DateTime.Now;
                            it.stamp = timeStamp;
                            it.data = dt;
                            it.raceID = commands[4];
                            it.id = commands[5];
                            it.segment = Convert.ToInt32(commands[6]);
                            it.segmentName = commands[7];
                            // The '00:' prefix makes a minutes:seconds field parse with zero
                            // hours: '01:23.45' becomes '00:01:23.45', which is 83.45 s.
                            it.intermediateTime = TimeSpan.Parse("00:" + commands[8]);
                            it.sectionTime = TimeSpan.Parse("00:" + commands[9]);
                            it.rank = Convert.ToInt32(commands[10]);
                            it.avgSpeed = Convert.ToDouble(commands[11]);
                            it.topSpeed = Convert.ToDouble(commands[12]);
                            it.plainText = plainText;
                            return it;
                        case DataType.Segment:
                            // Fields: 4 race id, 5 segment number, 6 name; fields 7 and 8 are not
                            // read, and distance and length are set to zero. Fields 9-11 and 12-14
                            // are the two end points as x, y, z, stored with y and z swapped like
                            // live positions.
                            Segment s = new Segment();
                            s.package = pt;
                            s.timeZone = timeZone;
                            s.received = DateTime.Now;
                            s.stamp = timeStamp;
                            s.data = dt;
                            s.raceID = commands[4];
                            s.segment = Convert.ToInt32(commands[5]);
                            s.segmentName = commands[6];
                            s.distance = 0;
                            s.length = 0;
                            float x = Convert.ToSingle(commands[9]);
                            float y = Convert.ToSingle(commands[10]);
                            float z = Convert.ToSingle(commands[11]);
                            s.Point0 = new Vector3(x, z, y);
                            x = Convert.ToSingle(commands[12]);
                            y = Convert.ToSingle(commands[13]);
                            z = Convert.ToSingle(commands[14]);
                            s.Point1 = new Vector3(x, z, y);
                            s.plainText = plainText;


                            return s;

                        case DataType.Distance:

                            // Fields 4 race id, 5 horse id, 6 distance.
                            DistanceInfo dif = new DistanceInfo();
                            dif.package = pt;
                            dif.timeZone = timeZone;
                            dif.received = DateTime.Now;
                            dif.stamp = timeStamp;
                            dif.data = dt;
                            dif.raceID = commands[4];
                            dif.horseID = commands[5];
                            dif.distance = Convert.ToSingle(commands[6]);
                            dif.plainText = plainText;

                            return dif;

                        case DataType.Information:

                            // Fields 4 race id, 5 weather, 6 track condition, 7 rail position, all
                            // kept as text.
                            TrackCondition tc = new TrackCondition();
                            tc.package = pt;
                            tc.timeZone = timeZone;
                            tc.received = DateTime.Now;
                            tc.stamp = timeStamp;
                            tc.data = dt;
                            tc.raceID = commands[4];
                            tc.weather = commands[5];
                            tc.trackCondition = commands[6];
                            tc.railPosition = commands[7];
                            tc.plainText = plainText;

                            return tc;

                        case DataType.FinalData:

                            // Field 5 is the count n, followed by n pairs of horse id and finish
                            // time starting at field 6, so pair i sits at fields 6+2i and 7+2i.
                            FinalTime fi = new FinalTime();
                            fi.package = pt;
                            fi.timeZone = timeZone;
                            fi.received = DateTime.Now;
                            fi.stamp = timeStamp;
                            fi.data = dt;
                            fi.raceID = commands[4];
                            fi.count = Convert.ToInt16(commands[5]);
                            fi.finishTimes = new FinalTime.FinishTime[fi.count];
                            for (int i = 0; i < fi.count; i++)
                            {
                                try
                                {
                                    FinalTime.FinishTime f = new FinalTime.FinishTime();
                                    f.horseID = commands[6 + 2 * i];
                                    // The time is 'm:ss.cc': minutes, seconds, and a fraction
                                    // multiplied by 10 into milliseconds, so '1:35.42' gives 1 min
                                    // 35 s 420 ms.
                                    f.finishTime = new TimeSpan(0, 0, Convert.ToInt16(commands[6 + 2 * i + 1].Split(':')[0]), Convert.ToInt16((commands[6 + 2 * i + 1].Split(':')[1]).Split('.')[0]), Convert.ToInt16((commands[6 + 2 * i + 1].Split(':')[1]).Split('.')[1]) * 10);
                                    fi.finishTimes[i] = f;
                                }
                                catch (Exception ex)
                                {
                                    // A pair whose time fails to parse is kept with its horse id
                                    // and 59 min 59 s, and the error is logged. If the horse id
                                    // field itself is missing, this line throws too and the whole
                                    // message ends in the outer catch.
                                    fi.finishTimes[i] = new FinalTime.FinishTime() { horseID = commands[6 + 2 * i], finishTime = new TimeSpan(0, 0, 59, 59, 0) };
                                    Debug.LogError(ex);

                                }
                            }
                            fi.plainText = plainText;

                            return fi;

                        case DataType.FinalRanking:
                            // Same pair layout as FinalData, with a rank number in place of the
                            // time.
                            FinalRanking ff = new FinalRanking();
                            ff.package = pt;
                            ff.timeZone = timeZone;
                            ff.received = DateTime.Now;
                            ff.stamp = timeStamp;
                            ff.data = dt;
                            ff.raceID = commands[4];
                            ff.count = Convert.ToInt16(commands[5]);
                            ff.finishRanks = new FinalRanking.FinishRank[ff.count];
                            for (int i = 0; i < ff.count; i++)
                            {
                                try
                                {
                                    FinalRanking.FinishRank f = new FinalRanking.FinishRank();
                                    f.horseID = commands[6 + 2 * i];
                                    f.rank = Convert.ToInt16(commands[6 + 2 * i + 1]);
                                    ff.finishRanks[i] = f;
                                }
                                catch (Exception ex)
                                {

                                    // A failed pair is only logged; its slot keeps the array's
                                    // default value, and no fallback entry is written.
                                    Debug.LogError(ex);

                                }
                            }
                            ff.plainText = plainText;

                            return ff;

                        case DataType.RailSegment:
                            // Field 4 is the index; fields 5, 6 and 7 go to x, y and z in that
                            // order, with no swap.
                            RailNode rs = new RailNode();
                            rs.package = pt;
                            rs.timeZone = timeZone;
                            rs.stamp = timeStamp;
                            rs.received = DateTime.Now;
                            rs.data = dt;
                            rs.index = Convert.ToInt32(commands[4]);
                            rs.x = Convert.ToSingle(commands[5]);
                            rs.z = Convert.ToSingle(commands[7]);
                            rs.y = Convert.ToSingle(commands[6]);

                            return rs;


                        // Any DataType without a case above returns null.
                        default:
                            return null;
                    }

                }
                else
                {
                    // Heartbeat packages carry only the shared header fields.
                    HeartBeat hb = new HeartBeat();
                    hb.package = pt;
                    hb.timeZone = timeZone;
                    hb.received = DateTime.Now;
                    hb.stamp = timeStamp;
                    hb.plainText = plainText;
                    return hb;
                }
            }
            catch (System.Exception)
            {

                // The same error object as ParseByteArray: any failure, from a missing 'HR' to an
                // absent field or a bad number, ends here.
                VersionInfo v = new VersionInfo();
                v.version = "THERE HAS BEEN AN UNEXPECTED ERROR";
                return v;
            }


        }
    }
}
