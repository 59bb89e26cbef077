/*
 * Checks that game state survives the network: each test builds state, writes it through
 * SPF.RoundTrip into a second object, then re-writes that object with SPF.Bytes and compares the
 * bytes with the original. Covered are the lobby description, a player queue with its score
 * packet, game-over and whole-engine packets, moving platforms, a countdown timer and controller
 * button edges. Stepping goes through SPF.Step, whose static clock keeps advancing across tests.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SPFLib;
using Xunit;

namespace Tests.SPFLibTests
{
    public class NetworkTests
    {
        [Fact]
        public void DescriptionRoundTripsAndReportsChange()
        {
            // The select, increment and select calls on g's gamertag, with ChangeGameData(true),
            // leave d different from an empty description, and leave player 1 with AI activated as
            // asserted below.
            var (d, g) = DescriptionTests.Populated();
            d.Select(g.Gamertag);
            d.IncrementChoice(g.Gamertag);
            d.Select(g.Gamertag);
            d.ChangeGameData(true);
            var copy = new CGameDescription();
            bool changed = false;
            // ReadFromNetwork returns whether anything changed; the lambda captures that result.
            byte[] bytes = SPF.RoundTrip(d.WriteToNetwork, r => changed = copy.ReadFromNetwork(r));
            Assert.True(changed);
            // Equal re-written bytes show the copy holds every serialised field, not only the ones
            // asserted.
            Assert.Equal(bytes, SPF.Bytes(copy.WriteToNetwork));
            Assert.Equal(d.BoardName, copy.BoardName);
            Assert.True(copy.Players[1].AIActivated);
            // Reading the same bytes again into the updated copy must report no change, so the
            // flag marks a difference rather than just a read.
            SPF.RoundTrip(d.WriteToNetwork, r => changed = copy.ReadFromNetwork(r));
            Assert.False(changed);
        }

        [Fact]
        public void PlayerQueueScoreAndEngineRoundTrip()
        {
            var a = SPF.Match();
            var b = SPF.Match();
            CPlayerQueue qa = a.Players[1], qb = b.Players[1];
            qa.Character.Damage = 37;
            qa.Character.Position = new Vector2(700, 300);
            // Ten frames move the character's state on from the values just set, before it is
            // written.
            SPF.Step(a, 10);

            // The queue packet starts with QueueID, which the reader consumes here, so
            // qb.ReadFromNetwork is handed a reader already past the id.
            byte[] bytes = SPF.RoundTrip(qa.WriteToNetwork, r => { Assert.Equal(qa.QueueID, r.ReadInt32()); qb.ReadFromNetwork(r); });
            Assert.Equal(bytes, SPF.Bytes(qb.WriteToNetwork));
            Assert.Equal(qa.Character.Position, qb.Character.Position);

            qa.Character.Stocks = 1;
            // The score packet is exactly 8 bytes; it carries the Stocks change made after the
            // queue packet, while Damage stays 37.
            bytes = SPF.RoundTrip(qa.WriteScoreToNetwork, qb.ReadScoreFromNetwork);
            Assert.Equal(8, bytes.Length);
            Assert.Equal(1, qb.Character.Stocks);
            Assert.Equal(37, qb.Character.Damage);

            // With player 0 at y 5000 on its last stock, one step makes Update return true, and
            // the game-over packet then names P2 as winner.
            a.Players[0].Character.Position = new Vector2(0, 5000);
            a.Players[0].Character.Stocks = 1;
            Assert.True(SPF.Step(a));
            bytes = SPF.RoundTrip(a.WriteGameOver, b.ReadGameOver);
            Assert.Equal(bytes, SPF.Bytes(b.WriteGameOver));
            Assert.Equal("P2", b.WinnerName);
            bytes = SPF.RoundTrip(a.WriteToNetwork, b.ReadFromNetwork);
            Assert.Equal(bytes, SPF.Bytes(b.WriteToNetwork));

            // Two engines holding only the board, with no players and no Start, share one content
            // manager.
            var board = SPF.Content();
            var da = new CSPFDonkey(null);
            da.LoadBoard(board, "Resources\\Boards\\Ducky Board");
            var db = new CSPFDonkey(null);
            db.LoadBoard(board, "Resources\\Boards\\Ducky Board");
            SPF.Step(da, 90);
            SPF.RoundTrip(da.LevelObjects.WriteToNetwork, db.LevelObjects.ReadFromNetwork);
            for (int i = 0; i < da.LevelObjects.Platforms.Count; i++)
                Assert.Equal(da.LevelObjects.Platforms[i].Position, db.LevelObjects.Platforms[i].Position);
            // Ninety frames have moved platform 1 off its Start X, so the loop above compares
            // moved positions.
            Assert.NotEqual(da.LevelObjects.Platforms[1].Start.X, (int)da.LevelObjects.Platforms[1].Position.X);
        }

        [Fact]
        public void TimerExpiresNegativeAndRoundTrips()
        {
            var t = new CEggTimer();
            Assert.True(t.RemainingTime() <= 0);
            t.Start(1f);
            // A 1.5 s frame on a 1 s timer leaves -0.5; remaining time is not clamped at zero.
            t.Update(new GameTime(default, System.TimeSpan.FromSeconds(1.5)));
            Assert.Equal(-0.5f, t.RemainingTime(), 3);
            t.Start(2.5f);
            var copy = new CEggTimer();
            SPF.RoundTrip(t.WriteToNetwork, copy.ReadFromNetwork);
            Assert.Equal(2.5f, copy.RemainingTime());
        }

        [Fact]
        public void ControllerEdgesSurviveTheNetwork()
        {
            // Two updates put Enter in both the last and the current keyboard state, so it counts
            // as held and not as a fresh press.
            var input = new CScriptedInput { Keys = new[] { Keys.Enter } };
            input.Update();
            input.Update();
            var local = new CSPFController(PlayerIndex.One);
            var remote = new CSPFController(PlayerIndex.One);
            local.Update(input);
            Assert.False(local.CheckButtonPress(EControllerAction.SelectCharacter), "held since before: no press");
            SPF.RoundTrip(local.WriteToNetwork, remote.ReadFromNetwork);
            Assert.False(remote.CheckButtonPress(EControllerAction.SelectCharacter));

            // Sending a released state first lets the remote see a release before the next press.
            input.Keys = new Keys[0];
            input.Update();
            local.Update(input);
            SPF.RoundTrip(local.WriteToNetwork, remote.ReadFromNetwork);
            // Enter drives SelectCharacter and Accept; Left drives MenuLeft and Left.
            input.Keys = new[] { Keys.Enter, Keys.Left };
            input.Update();
            local.Update(input);
            Assert.True(local.CheckButtonPress(EControllerAction.SelectCharacter));
            Assert.True(local.CheckButtonPress(EControllerAction.Accept) && local.IsHeld(EControllerAction.MenuLeft));
            Assert.False(local.IsHeld(EControllerAction.DeselectCharacter));

            SPF.RoundTrip(local.WriteToNetwork, remote.ReadFromNetwork);
            Assert.True(remote.CheckButtonPress(EControllerAction.SelectCharacter));
            Assert.True(remote.IsHeld(EControllerAction.Left));
            // Resending the same local state turns the press into a hold on the remote: the remote
            // works out edges from the packets it has received.
            SPF.RoundTrip(local.WriteToNetwork, remote.ReadFromNetwork);
            Assert.False(remote.CheckButtonPress(EControllerAction.SelectCharacter));
            Assert.True(remote.IsHeld(EControllerAction.SelectCharacter));

            // Only keyboard slot 0 is scripted, so a player-two controller sees nothing held.
            var second = new CSPFController(PlayerIndex.Two);
            second.Update(input);
            Assert.False(second.IsHeld(EControllerAction.SelectCharacter));
        }
    }
}
