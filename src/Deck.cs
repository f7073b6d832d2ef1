/*
 * Holds one deck read from the log: its id, card ids, chosen packet names, win and loss counts,
 * and the log time.
 */
using System;
using System.Collections.Generic;

namespace MTGABuddyTracker
{
    // === CLASSES POUR STOCKER LES INFOS ===
    class Deck
    {
        public string DeckId { get; set; }
        public List<int> CardPool = new List<int>();
        public List<string> Packets = new List<string>();
        public int Wins { get; set; }
        public int Losses { get; set; }
        public DateTime LogDateTime { get; set; }
    }
}
