using System.Linq;
using SearchModExample;
using Xunit;

// The mod's patches and Instance are process-wide, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SearchMod.Tests
{
    /// <summary>Player's steps that several tests begin with.</summary>
    internal static class Play
    {
        /// <summary>A new game; the mod's window, which outlives a game, is closed first.</summary>
        public static Host NewGame()
        {
            var game = new Host();
            if (game.WindowOpen) game.Step("keys LeftControl F");
            return game;
        }

        /// <summary>Shows the big map, opens the window and clicks the input box, emptying the query.</summary>
        public static void OpenSearch(Host game)
        {
            game.Step("map open");
            game.Step("keys LeftControl F");
            game.Step("click InputBox");
            game.Step("type " + string.Concat(Enumerable.Repeat("\\b", 40)));
        }
    }
}
