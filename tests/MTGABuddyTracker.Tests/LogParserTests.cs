/*
 * Builds throwaway install folders under the temp directory, fills them with log files named by
 * date, and checks what LogParser and Program.Main produce from them. The string helpers compose
 * the log text in layers. Packets turns names into JSON objects, Course wraps them in a Jump In
 * course, and Join or Entry wraps a course in a response header.
 */
using MTGABuddyTracker.Properties;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace MTGABuddyTracker.Tests
{
    // Les tests partagent Settings.Default : ils restent dans une seule classe, qui les lance un par un.
    public class LogParserTests
    {
        /// <summary>
        /// The stamp is day first. Using it keeps an entry, while the first test expects an entry
        /// stamped 01/01/2025 to be dropped.
        /// </summary>
        const string After = "15/07/2025 12:00:00";

        // Crée un dossier d'installation avec un fichier par paire (nom, contenu) dans MTGA_Data/Logs/<logsFolder>.
        static string Install(string logsFolder, params string[] nameAndContent)
        {
            var root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var folder = Path.Combine(root, "MTGA_Data", "Logs", logsFolder);
            Directory.CreateDirectory(folder);
            // nameAndContent must alternate name and content; an odd count makes the last read of
            // i + 1 go past the end.
            for (int i = 0; i < nameAndContent.Length; i += 2)
            {
                File.WriteAllText(Path.Combine(folder, nameAndContent[i]), nameAndContent[i + 1]);
            }
            return root;
        }

        /// <summary>
        /// The date in the name is month first: "03-02-2026" is expected back as 2 March 2026.
        /// </summary>
        static string Log(string date) => "UTC_Log - " + date + ".log";

        /// <summary>
        /// Each entry is three lines: the logger tag with its stamp, the "&lt;==" response name,
        /// then the JSON body.
        /// </summary>
        static string Entry(string stamp, string response, string json) =>
            "[UnityCrossThreadLogger]" + stamp + "\n<== " + response + "(x)\n" + json + "\n";

        /// <summary>
        /// Names are split on spaces, so an empty string gives an empty JSON array.
        /// </summary>
        static string Packets(string names) =>
            string.Join(",", names.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(n => "{\"packetName\":\"" + n + "\"}"));

        // Un cours ; deckId null donne un CourseDeckSummary sans DeckId, counts s'insère tel quel.
        static string Course(string eventName, string deckId, string counts, string chosen, string offered) =>
            "{\"InternalEventName\":\"" + eventName + "\",\"CourseDeckSummary\":{" + (deckId == null ? "" : "\"DeckId\":\"" + deckId + "\"") + "},"
            + "\"CardPool\":[7,8]," + counts + "\"JumpStart\":{\"PacketsChosen\":[" + Packets(chosen) + "],\"CurrentChoices\":[" + Packets(offered) + "]}}";

        /// <summary>
        /// The response name defaults to EventJoin; the first test passes EventClaimPrize to show
        /// that response is read too.
        /// </summary>
        static string Join(string stamp, string course, string response = "EventJoin") => Entry(stamp, response, "{\"Course\":" + course + "}");

        /// <summary>
        /// The January 2026 file replaces deck A's December snapshot, so wins go from 1 to 2 and
        /// losses become 3. MWM_JumpIn names count alongside Jump_In, and QuickDraft does not. Deck
        /// D is dropped for its early stamp, and E is dropped because its file name holds no date.
        /// </summary>
        [Fact]
        public void Decks_AreFilteredAndLaterFilesReplaceEarlierSnapshots()
        {
            // Le fichier de janvier 2026 vient avant celui de décembre 2025 par le nom, après par la date.
            var root = Install("Logs",
                Log("01-02-2026 10.00.00"), Join(After, Course("Jump_In_2025", "A", "\"CurrentWins\":2,\"CurrentLosses\":3,", "P1 P2", ""), "EventClaimPrize"),
                Log("12-01-2025 10.00.00"), Entry(After, "EventGetCoursesV2", "{\"Courses\":["
                    + Course("Jump_In_2025", "A", "\"CurrentWins\":1,", "P1", "P2") + ","
                    + Course("MWM_JumpIn_Alchemy", "B", "", "P3", "") + ","
                    + Course("QuickDraft_X", "C", "", "P4", "") + "]}")
                    + Join("01/01/2025 12:00:00", Course("Jump_In_2025", "D", "", "P5", "")),
                "UTC_Log - pas une date.log", Join(After, Course("Jump_In_2025", "E", "", "P6", "")));

            var decks = new LogParser(root).ProcessLogFiles().decks;

            Assert.Equal(new[] { "A", "B" }, decks.Keys.OrderBy(k => k));
            Assert.Equal((2, 3), (decks["A"].Wins, decks["A"].Losses));
            Assert.Equal(new[] { "P1", "P2" }, decks["A"].Packets);
            Assert.Equal(new[] { 7, 8 }, decks["B"].CardPool);
            Assert.Equal((0, 0), (decks["B"].Wins, decks["B"].Losses));
            // Comparing after ToLocalTime shows the stamp is read as local noon and stored as UTC.
            Assert.Equal(new DateTime(2025, 7, 15, 12, 0, 0), decks["B"].LogDateTime.ToLocalTime());
        }

        [Fact]
        public void Packets_AreListedOnceInFirstSeenOrder()
        {
            // The first course has no DeckId yet still yields P2 and P1. In the second course P4
            // comes before P3, so offered packets are listed before chosen ones.
            var root = Install("Logs", Log("07-15-2025 10.00.00"),
                Join(After, Course("Jump_In_2025", null, "", "", "P2 P1"))
                + Join(After, Course("Jump_In_2025", "A", "", "P1 P3", "P2 P4")));

            Assert.Equal(new[] { "P2", "P1", "P4", "P3" }, new LogParser(root).ProcessLogFiles().packets);
        }

        [Fact]
        public void LastLogDate_IsTheNewestFileDateSavedInTheUserSettings()
        {
            // Three empty files out of order; the newest is expected as a date without its
            // 23:59:59 time.
            var root = Install("Logs", Log("07-15-2025 10.00.00"), "", Log("03-02-2026 23.59.59"), "", Log("11-30-2025 08.00.00"), "");

            new LogParser(root).ProcessLogFiles();
            // Clearing the in-memory value and then reloading makes the assertion read the
            // persisted setting.
            Settings.Default.LastLogDate = DateTime.MinValue;
            Settings.Default.Reload();

            Assert.Equal(new DateTime(2026, 3, 2), Settings.Default.LastLogDate);
        }

        [Fact]
        public void Folders_IssueReportIsReadWhenLogsIsAbsentAndNeitherGivesNull()
        {
            var root = Install("Issue Report", Log("07-15-2025 10.00.00"), Join(After, Course("Jump_In_2025", "A", "", "P1", "")));

            Assert.Equal(new[] { "A" }, new LogParser(root).ProcessLogFiles().decks.Keys);
            // With neither a Logs nor an Issue Report folder, the result is null rather than
            // empty.
            Assert.Null(new LogParser(Install("Autre")).ProcessLogFiles());
        }

        [Fact]
        public void ResponseThatIsNotJson_DropsThatEntryOnly()
        {
            // The non-JSON body is skipped, and the following entry in the same file is still
            // read.
            var root = Install("Logs", Log("07-15-2025 10.00.00"),
                Entry(After, "EventJoin", "pas du JSON") + Join(After, Course("Jump_In_2025", "A", "", "P1", "")));

            Assert.Equal(new[] { "A" }, new LogParser(root).ProcessLogFiles().decks.Keys);
        }

        [Fact]
        public void Program_PrintsEachDeckRecordAndPackets()
        {
            var root = Install("Logs", Log("07-15-2025 10.00.00"),
                Join(After, Course("Jump_In_2025", "A", "\"CurrentWins\":2,\"CurrentLosses\":1,", "P1 P2", ""))
                + Join(After, Course("MWM_JumpIn_X", "B", "", "P3", "")));
            // The expected text is local noon converted to UTC and formatted the way Program does
            // it.
            var time = new DateTime(2025, 7, 15, 12, 0, 0).ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            var output = new StringWriter();
            // Console output and culture are saved so the finally block restores them even if Main
            // throws.
            var console = Console.Out;
            var culture = CultureInfo.CurrentCulture;
            Console.SetOut(output);
            // Une culture au calendrier non grégorien ne change ni la lecture ni l'affichage des dates.
            CultureInfo.CurrentCulture = new CultureInfo("ar-SA");
            try
            {
                Program.Main(new[] { root });
            }
            finally
            {
                Console.SetOut(console);
                CultureInfo.CurrentCulture = culture;
            }

            var printed = output.ToString();
            Assert.Contains("Deck A : 2 victoire(s), 1 défaite(s), le " + time + " UTC", printed);
            Assert.Contains("paquets : P1, P2", printed);
            Assert.Contains("Deck B : 0 victoire(s), 0 défaite(s)", printed);
            // Packets follow deck order: A's P1 and P2, then B's P3.
            Assert.Contains("Paquets vus : P1, P2, P3", printed);
        }
    }
}
