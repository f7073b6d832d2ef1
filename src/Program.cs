/*
 * Reads the game logs under the install folder named by the first argument through LogParser, then
 * prints each deck's record, UTC timestamp, packets and card pool, followed by every packet seen.
 */
using System;
using System.Globalization;

namespace MTGABuddyTracker
{
    // === POINT D'ENTREE ===
    class Program
    {
        // args[0] est le dossier d'installation du jeu, celui qui contient MTGA_Data.
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage : MTGABuddyTracker <dossier d'installation du jeu>");
                return;
            }

            LogInfo logInfo = new LogParser(args[0]).ProcessLogFiles();
            // A null result means no logs folder was found, so Main stops before touching the
            // decks.
            if (logInfo == null)
            {
                Console.WriteLine("Aucun dossier de logs trouvé sous " + args[0]);
                return;
            }

            foreach (var deck in logInfo.decks.Values)
            {
                // Invariant culture keeps the timestamp in Gregorian digits whatever the current
                // culture, which the ar-SA test relies on.
                Console.WriteLine($"Deck {deck.DeckId} : {deck.Wins} victoire(s), {deck.Losses} défaite(s), le {deck.LogDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)} UTC, paquets : {string.Join(", ", deck.Packets)}");
                Console.WriteLine("    Cartes : " + string.Join(", ", deck.CardPool));
            }

            Console.WriteLine("Paquets vus : " + string.Join(", ", logInfo.packets));
        }
    }
}
