/*
 * Collects parse results: decks keyed by deck id, plus distinct packet names.
 */
using System.Collections.Generic;

namespace MTGABuddyTracker
{
    class LogInfo
    {
        public Dictionary<string, Deck> decks = new Dictionary<string, Deck>();
        public List<string> packets = new List<string>();
    }
}
