/*
 * Checks CGameDescription, the per-slot setup state used before a match. Populated signs in one
 * profile, creates a local network session for four players and fills a description from it. Each
 * test therefore starts with the gamer in slot 0 and CPU players in the other three slots. The
 * tests walk one gamer's tag through picking a character, taking over and configuring an AI slot,
 * readying the remaining slots and leaving. They also check what trial mode locks and what
 * SetRandomStuff picks.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using SPFLib;
using Xunit;

namespace Tests.SPFLibTests
{
    public class DescriptionTests
    {
        internal static (CGameDescription d, NetworkGamer gamer) Populated()
        {
            // ShowSignIn signs in player one, so SignedInGamers has a gamer to put into the
            // session.
            Guide.ShowSignIn(1, false);
            var session = NetworkSession.Create(NetworkSessionType.Local, new[] { Gamer.SignedInGamers[PlayerIndex.One] }, 4, 0, new NetworkSessionProperties());
            var d = new CGameDescription();
            d.PopulateGame(session);
            return (d, session.Host);
        }

        [Fact]
        public void PopulateGivesGamerFirstSlotAndCpuTheRest()
        {
            var (d, g) = Populated();
            Assert.Equal(4, d.Players.Count);
            Assert.Equal(EObjectType.kHumanPlayer, d.Players[0].Type);
            Assert.Equal(g.Gamertag, d.Players[0].GamerTag);
            // FindPlayer looks a tag up and returns the slot that tag currently controls, which
            // here is its own slot.
            Assert.Same(d.Players[0], d.FindPlayer(g.Gamertag));
            Assert.Equal(new[] { Color.Red, Color.Blue, Color.Green, Color.Yellow }, d.Players.Select(p => p.MyColor));
            Assert.All(d.Players.Skip(1), p => Assert.True(p.Type == EObjectType.kCPUPlayer && !p.AIActivated && p.GamerTag == ""));
        }

        [Fact]
        public void SelectionFlowForOwnSlotAndAiSlot()
        {
            var (d, g) = Populated();
            string tag = g.Gamertag;
            CPlayerDescription me = d.Players[0], cpu = d.Players[1];

            // Deselect with nothing chosen returns true, which the message marks as the caller
            // leaving.
            Assert.True(me.NothingReady());
            Assert.True(d.Deselect(tag), "nothing selected: caller leaves");
            // Choices wrap around: decrementing from the first character lands on index 4, and two
            // increments then go 4, 0, 1, which is Merlot.
            d.DecrementChoice(tag);
            Assert.Equal(4, me.CharacterIndex);
            d.IncrementChoice(tag);
            d.IncrementChoice(tag);
            Assert.Equal("Merlot", me.CharacterName);
            Assert.Equal("Resources\\Merlot\\Merlot Data.xml", me.CharacterFile);
            Assert.Equal("Merlot_name", me.CharacterNameSound());

            // Select returns false when it makes a choice and true when the choice had already
            // been made.
            Assert.False(d.Select(tag));
            Assert.True(me.CharacterSelected && me.IsReady());
            Assert.True(d.Select(tag), "already selected: caller may start");

            // Once the gamer's own slot is ready, IncrementChoice moves control to the next slot,
            // and Deselect there hands control back.
            d.IncrementChoice(tag);
            Assert.Same(cpu, d.FindPlayer(tag));
            Assert.False(d.Deselect(tag));
            Assert.Same(me, d.FindPlayer(tag));
            d.IncrementChoice(tag);

            // Selecting an inactive CPU slot activates its AI, and Deselect turns it off again.
            Assert.False(d.Select(tag));
            Assert.True(cpu.AIActivated);
            Assert.False(d.Deselect(tag));
            Assert.False(cpu.AIActivated);
            d.Select(tag);
            int before = cpu.CharacterIndex;
            // After activation, increments cycle the AI's character through five values, computed
            // as (before + 1) % 5.
            d.IncrementChoice(tag);
            Assert.Equal((before + 1) % 5, cpu.CharacterIndex);
            d.Select(tag);
            // Once the AI's character is picked, the slot is still not ready until a difficulty is
            // chosen. Two steps reach 7, and the value stops at 9.
            Assert.True(cpu.CharacterSelected && !cpu.IsReady());
            d.IncrementChoice(tag);
            d.IncrementChoice(tag);
            Assert.Equal(7, cpu.AIDifficulty);
            for (int i = 0; i < 10; i++) d.IncrementChoice(tag);
            Assert.Equal(9, cpu.AIDifficulty);
            // Confirming the difficulty readies the AI slot and returns control to the gamer's own
            // slot.
            Assert.False(d.Select(tag));
            Assert.True(cpu.IsReady());
            Assert.Same(me, d.FindPlayer(tag));

            d.IncrementChoice(tag);
            Assert.Same(cpu, d.FindPlayer(tag));
            d.IncrementChoice(tag);
            Assert.Same(d.Players[2], d.FindPlayer(tag));
            d.Select(tag);
            // MakeReady completes slot 2, which had been selected, but leaves the untouched slot 3
            // not ready.
            d.MakeReady();
            Assert.True(d.Players[2].IsReady() && me.IsReady());
            Assert.False(d.Players[3].IsReady());
            Assert.Same(me, d.FindPlayer(tag));

            // Back on the gamer's own slot, Deselect clears everything that had been chosen there.
            Assert.False(d.Deselect(tag));
            Assert.True(me.NothingReady());

            // When the gamer leaves, the slot reverts to a CPU player and the tag no longer finds
            // a slot.
            d.GamerLeft(null, new GamerLeftEventArgs(g));
            Assert.Equal(EObjectType.kCPUPlayer, me.Type);
            Assert.Null(d.FindPlayer(tag));
        }

        [Fact]
        public void TrialLocksTwoCharactersAndRandomNeverPicksThem()
        {
            // The trial flag is static, so finally clears it even if an assertion fails, keeping
            // other tests out of trial mode.
            Guide.SimulateTrialMode = true;
            try { TrialChecks(); } finally { Guide.SimulateTrialMode = false; }
        }

        static void TrialChecks()
        {
            var (d, g) = Populated();
            CPlayerDescription me = d.Players[0];
            // For the gamer, index 1 is unlocked and index 2, Sashimi, is locked; slot 3 is not
            // locked.
            d.IncrementChoice(g.Gamertag);
            Assert.False(me.LockedCharacter);
            d.IncrementChoice(g.Gamertag);
            Assert.Equal("Sashimi", me.CharacterName);
            Assert.True(me.LockedCharacter);
            Assert.False(d.Players[3].LockedCharacter);

            // The check repeats 200 times because the picks are random. With character index 4 and
            // board 5, "Random", chosen, SetRandomStuff must pick only characters 0 or 1 and
            // boards 0 to 4.
            for (int n = 0; n < 200; n++)
            {
                while (me.CharacterIndex != 4) d.IncrementChoice(g.Gamertag);
                while (d.BoardIndex != 5) d.ChangeGameData(true);
                Assert.Equal("Random", d.BoardName);
                d.SetRandomStuff();
                Assert.InRange(me.CharacterIndex, 0, 1);
                Assert.InRange(d.BoardIndex, 0, 4);
                Assert.StartsWith("Resources\\Boards\\", d.BoardFile);
            }
            // After the loop, the board is stepped in both directions, so ChangeGameData also runs
            // with false.
            d.ChangeGameData(false);
            d.ChangeGameData(true);
        }
    }
}
