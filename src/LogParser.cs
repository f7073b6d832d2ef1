/*
 * Reads the game's log files and extracts deck records from course data. ProcessLogFiles locates
 * the log folder, reads each dated log file oldest first, and finds timestamped logger lines after
 * a fixed UTC cutoff. When the next line names an EventGetCoursesV2, EventJoin or EventClaimPrize
 * response, the JSON on the line after that goes to the matching parser. Each parser passes course
 * objects to ParseJsonForCourse. That method writes into one shared LogInfo, which is never reset,
 * so repeated calls on the same instance keep adding to earlier results.
 */
using MTGABuddyTracker.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace MTGABuddyTracker
{
    class LogParser
    {
        private string installFolder;
        /// <summary>
        /// Shared accumulator filled by ParseJsonForCourse and returned by ProcessLogFiles.
        /// </summary>
        LogInfo logInfo = new LogInfo();

        public LogParser(string installFolder)
        {
            this.installFolder = installFolder;
        }

        // === PARSEUR D'EVENEMENT ===
        public LogInfo ProcessLogFiles()
        {
            try
            {
                // Log lines at or before this instant are ignored, even in files named after it.
                DateTime since = new DateTime(2025, 06, 10, 16, 00, 00, DateTimeKind.Utc);
                // Stays DateTime.MinValue if no file name parses, and that value is then saved to
                // settings.
                DateTime lastLogDate = new DateTime();
                var logsFolder = Path.Combine(installFolder, "MTGA_Data", "Logs", "Logs");
                if (!Directory.Exists(logsFolder))
                {
                    // Fallback folder, used only when the first one is absent; if neither exists
                    // the method returns null rather than an empty LogInfo.
                    logsFolder = Path.Combine(installFolder, "MTGA_Data", "Logs", "Issue Report");

                    if (!Directory.Exists(logsFolder))
                    {
                        return null;
                    }
                }

                // A name such as "UTC_Log - 06-12-2025 14.03.22" becomes a date once the prefix is
                // stripped. Names that don't match the pattern get MinValue and are dropped.
                // Sorting oldest first means later files overwrite earlier decks with the same id.
                foreach (var file in Directory.GetFiles(logsFolder, "*.log")
                    .Select(file => new
                    {
                        FileName = file,
                        LogDate = DateTime.TryParseExact(Path.GetFileNameWithoutExtension(file).Replace("UTC_Log - ", ""), "MM-dd-yyyy HH.mm.ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate) ? parsedDate : DateTime.MinValue
                    })
                    .Where(file => file.LogDate != DateTime.MinValue)
                    .OrderBy(file => file.LogDate)
                    .ToList())
                {
                    // After the loop this holds the newest file's date with the time of day
                    // removed.
                    lastLogDate = file.LogDate.Date;

                    // pour chaque fichier
                    // Le lire Ligne par ligne
                    // Ouvert en partage d'écriture : le jeu peut encore écrire dans son log courant.
                    var lines = new List<string>();
                    using (var reader = new StreamReader(new FileStream(file.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            lines.Add(line);
                        }
                    }
                    for (int i = 0; i < lines.Count; i++)
                    {
                        // Only these marker lines carry a timestamp; the response name and payload
                        // follow on the next two lines.
                        if (lines[i].Contains("[UnityCrossThreadLogger]"))
                        {
                            // pour chaque ligne le convertir en UTC 
                            DateTime currentDateTime = ExtractDateTime(lines[i]).ToUniversalTime();
                            if (currentDateTime > since)
                            {
                                // The check on i + 2 keeps the payload read inside the list when a
                                // marker is among the last two lines.
                                if ((i + 2) < lines.Count && lines[i + 1].StartsWith("<== EventGetCoursesV2"))
                                {
                                    ParseEventGetCoursesV2(lines[i + 2], currentDateTime);
                                }
                                else if ((i + 2) < lines.Count && lines[i + 1].StartsWith("<== EventJoin"))
                                {
                                    ParseEventJoin(lines[i + 2], currentDateTime);
                                }
                                else if ((i + 2) < lines.Count && lines[i + 1].StartsWith("<== EventClaimPrize"))
                                {
                                    ParseEventClaimPrize(lines[i + 2], currentDateTime);
                                }
                            }
                        }
                    }

                }
                // Saved only if every file was read without an exception escaping to the catch
                // below.
                Settings.Default.LastLogDate = lastLogDate;
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                // Gérer les exceptions, comme l'absence du fichier
                Console.WriteLine("Erreur lors du traitement du fichier de logs : " + ex.Message);
            }

            // After a caught exception this still returns whatever was gathered before it.
            return logInfo;
        }




        private void ParseEventJoin(string jsonString, DateTime logDateTime)
        {
            try
            {
                // A malformed payload is logged by the catch and affects only this one response.
                JObject jsonObject = JObject.Parse(jsonString);
                JToken course = jsonObject["Course"];
                if (course != null)
                {
                    ParseJsonForCourse(course, logDateTime);
                }
            }
            catch (Exception ex)
            {

                Console.WriteLine("Erreur lors du traitement du JSON : " + ex.Message);
            }

        }


        private void ParseEventClaimPrize(string jsonString, DateTime logDateTime)
        {
            try
            {
                // Parser le JSON
                JObject jsonObject = JObject.Parse(jsonString);

                JToken course = jsonObject["Course"];
                if (course != null)
                {
                    ParseJsonForCourse(course, logDateTime);
                }
            }
            catch (Exception ex)
            {

                Console.WriteLine("Erreur lors du traitement du JSON : " + ex.Message);
            }

        }

        // === PARSEUR POUR EventGetCoursesV2 ===
        private void ParseEventGetCoursesV2(string jsonString, DateTime logDateTime)
        {
            try
            {
                // Parser le JSON
                JObject jsonObject = JObject.Parse(jsonString);

                // Accéder au tableau de "Courses"
                JArray courses = (JArray)jsonObject["Courses"];
                // Payloads without a Courses array are ignored; a Courses value that is not an
                // array fails the cast and is logged.
                if (courses != null)
                {
                    // Parcourir chaque cours dans le tableau
                    foreach (var course in courses)
                    {
                        ParseJsonForCourse(course, logDateTime);
                    }
                }
            }
            catch (Exception ex)
            {

                Console.WriteLine("Erreur lors du traitement du JSON : " + ex.Message);
            }

        }

        // === FONCTION POUR EXTRAIRE LA DATE ET L'HEURE ===
        private DateTime ExtractDateTime(string line)
        {
            // Expects day-first dates, as in "[UnityCrossThreadLogger]25/12/2024 18:05:09"; other
            // layouts return MinValue.
            var regex = new Regex(@"\[UnityCrossThreadLogger\](\d{2}/\d{2}/\d{4}\s\d{2}:\d{2}:\d{2})");
            var match = regex.Match(line);

            if (match.Success)
            {
                return DateTime.ParseExact(match.Groups[1].Value, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Only courses whose event name starts with "Jump_In_" or contains "MWM_JumpIn_" are read.
        /// A missing CourseDeckSummary, CardPool or JumpStart throws here, and the calling parser's
        /// catch logs it and skips the rest of that payload.
        /// </summary>
        private void ParseJsonForCourse(JToken course, DateTime logDateTime)
        {
            string internalEventName = course["InternalEventName"]?.ToString();

            if (!string.IsNullOrEmpty(internalEventName))
            {
                if (internalEventName.StartsWith("Jump_In_") || internalEventName.Contains("MWM_JumpIn_"))
                {
                    if (course["CourseDeckSummary"]["DeckId"] != null)
                    {
                        Deck deck = new Deck();
                        deck.DeckId = (string)course["CourseDeckSummary"]["DeckId"];
                        deck.CardPool = course["CardPool"].Select(t => (int)t).ToList();
                        // Absent counts default to 0 instead of failing the cast.
                        deck.Wins = (course["CurrentWins"] != null) ? (int)course["CurrentWins"] : 0;
                        deck.Losses = (course["CurrentLosses"] != null) ? (int)course["CurrentLosses"] : 0;
                        deck.LogDateTime = logDateTime;
                        foreach (var packetChosen in course["JumpStart"]["PacketsChosen"])
                        {
                            var packet = packetChosen["packetName"].ToString();
                            deck.Packets.Add(packet);
                        }
                        
                        // Indexer assignment replaces any earlier entry. Files and lines are read
                        // in time order, so the most recent snapshot of each deck wins.
                        logInfo.decks[deck.DeckId] = deck;
                    }

                    // Offered packets are added even when the course has no deck id yet.
                    foreach (var currentChoice in course["JumpStart"]["CurrentChoices"])
                    {
                        var packet = currentChoice["packetName"].ToString();
                        // List.Contains keeps names distinct in first-seen order, at the cost of a
                        // linear scan per name.
                        if (!logInfo.packets.Contains(packet))
                        {
                            logInfo.packets.Add(packet);
                        }
                    }

                    // Chosen packets are merged too, so the list covers packets both offered and
                    // picked.
                    foreach (var packetChosen in course["JumpStart"]["PacketsChosen"])
                    {
                        var packet = packetChosen["packetName"].ToString();
                        if (!logInfo.packets.Contains(packet))
                        {
                            logInfo.packets.Add(packet);
                        }
                    }
                }
            }
        }

    }
}
