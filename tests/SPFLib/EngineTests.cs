/*
 * Exercises the CSPFDonkey match engine through SPF.Match and SPF.Step. The tests cover damage and
 * knockback, blocking and dodging, platforms, the blast zone and stocks, the AI, and keyboard
 * input. Facing places two fighters 60 units apart at the same height and sets the target's
 * damage. It then lets five frames pass before loading a strong side attack toward the target into
 * the attacker's command. In these tests SPF.Step returns true when the match is over.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SPFLib;
using Xunit;

namespace Tests.SPFLibTests
{
    public class EngineTests
    {
        /// <summary>
        /// The attacker stands at x 500 and the target at x 560, both at y 560, the ground height
        /// that LandsOnPlatformAndDropsThrough reaches. AttackSide 1 aims at the target on the
        /// right.
        /// </summary>
        static (CSPFDonkey e, CCharacter a, CCharacter t) Facing(int targetDamage)
        {
            var e = SPF.Match();
            CCharacter a = e.Players[0].Character, t = e.Players[1].Character;
            a.Position = new Vector2(500, 560);
            t.Position = new Vector2(560, 560);
            t.Damage = targetDamage;
            // Five frames pass before the attack command is set.
            SPF.Step(e, 5);
            a.Command.Attack = EAttackKind.Strong;
            a.Command.AttackDir = EAttackDir.Side;
            a.Command.AttackSide = 1;
            return (e, a, t);
        }

        [Fact]
        public void HitsAddDamageAndKnockbackGrowsWithPercent()
        {
            float[] speed = new float[2];
            // The same hit lands from a starting damage of 0 and of 100, so the two knockbacks can
            // be compared.
            int[] start = { 0, 100 };
            for (int i = 0; i < 2; i++)
            {
                var (e, a, t) = Facing(start[i]);
                // Steps up to 40 frames and stops as soon as the target is in hitstun, so Velocity
                // is read at the launch.
                for (int f = 0; f < 40 && t.State != ECharacterState.Hitstun; f++)
                    SPF.Step(e);
                Assert.Equal(ECharacterState.Hitstun, t.State);
                // The move's own damage is added to the starting value; for example, 100 +
                // a.Move.Damage.
                Assert.Equal(start[i] + a.Move.Damage, t.Damage);
                Assert.True(t.Velocity.X > 0 && t.Velocity.Y < 0, "sent away from the attacker and up");
                speed[i] = t.Velocity.Length();
            }
            // Starting from 100 damage, the launch speed must be more than double the speed from
            // 0.
            Assert.True(speed[1] > speed[0] * 2, $"{speed[0]} -> {speed[1]}");
        }

        [Fact]
        public void BlockingAndDodgingAvoidDamage()
        {
            var (e, a, t) = Facing(0);
            // With Block held through the attack, the target takes no damage and stays in Block.
            SPF.Step(e, 40, () => t.Command.Block = true);
            Assert.Equal(0, t.Damage);
            Assert.Equal(ECharacterState.Block, t.State);

            (e, a, t) = Facing(0);
            // Dodge is set after 12 frames, once the attack is under way, rather than from the
            // start.
            SPF.Step(e, 12);
            t.Command.Dodge = 2;
            SPF.Step(e, 30);
            Assert.Equal(0, t.Damage);
            Assert.NotEqual(ECharacterState.Hitstun, t.State);
        }

        [Fact]
        public void LandsOnPlatformAndDropsThrough()
        {
            var e = SPF.Match();
            CCharacter c = e.Players[0].Character;
            // The other fighter is moved to x 900, out of the test fighter's way.
            e.Players[1].Character.Position = new Vector2(900, 560);
            // The fighter starts above a platform and lands on it at Y 410, on ground that is not
            // Solid.
            c.Position = new Vector2(420, 300);
            SPF.Step(e, 60);
            Assert.True(c.OnGround);
            Assert.Equal(410f, c.Position.Y);
            Assert.False(c.Ground.Solid);

            // Drop falls through the non-solid platform to the solid ground at Y 560.
            c.Command.Drop = true;
            SPF.Step(e, 60);
            Assert.True(c.OnGround && c.Ground.Solid);
            Assert.Equal(560f, c.Position.Y);
        }

        [Fact]
        public void BlastZoneCostsStockRespawnsAndLastOneWins()
        {
            var e = SPF.Match();
            CCharacter t = e.Players[1].Character;
            t.Damage = 80;
            // x 3000 is past the blast zone. One step kills the target without ending the match
            // and takes one of its three stocks.
            t.Position = new Vector2(3000, 300);
            Assert.False(SPF.Step(e));
            Assert.Equal(ECharacterState.Dead, t.State);
            Assert.Equal(2, t.Stocks);

            // After 100 frames the target is alive again, with its damage reset and x between 240
            // and 1040.
            SPF.Step(e, 100);
            Assert.True(t.IsAlive);
            Assert.Equal(0, t.Damage);
            Assert.InRange(t.Position.X, 240, 1040);

            // With one stock left, falling out at y 3000 puts the target Out and ends the match,
            // with P1 as the winner.
            t.Stocks = 1;
            t.Position = new Vector2(600, 3000);
            Assert.True(SPF.Step(e));
            Assert.Equal(ECharacterState.Out, t.State);
            Assert.Equal("P1", e.WinnerName);

            // A lone fighter's match goes on while it has stocks and ends when it is out.
            e = SPF.Match();
            // After the second player is removed, Start is called again so the match runs with a
            // single fighter.
            e.Players.RemoveAt(1);
            e.Start();
            t = e.Players[0].Character;
            t.Stocks = 1;
            Assert.False(SPF.Step(e, 30));
            t.Position = new Vector2(600, 3000);
            Assert.True(SPF.Step(e));
        }

        [Fact]
        public void AiClosesInAndHitsAndIsFreedWhenStuck()
        {
            var e = SPF.Match(aiSecond: true);
            CCharacter human = e.Players[0].Character, ai = e.Players[1].Character;
            float startGap = Math.Abs(ai.Position.X - human.Position.X), minGap = startGap;
            bool hit = false;
            // Runs up to 60 * 20 = 1200 frames and stops early once the human takes damage or
            // loses a stock.
            for (int f = 0; f < 60 * 20 && !hit; f++)
            {
                // Each frame, the callback updates every player's input against the other players
                // and applies CheckHardCodedStates, which is what moves the AI.
                SPF.Step(e, 1, () => { foreach (var p in e.Players) { p.UpdateInput(e.Players); p.CheckHardCodedStates(); } });
                minGap = Math.Min(minGap, Math.Abs(ai.Position.X - human.Position.X));
                hit = human.Damage > 0 || human.Stocks < 3;
            }
            // The AI must cut the starting gap to less than a third of its size.
            Assert.True(minGap < startGap / 3, "closed in");
            Assert.True(hit, "hit the human");

            // An AI forced into Block with StateTime 4 is put back to Idle by
            // CheckHardCodedStates.
            ai.SetState(ECharacterState.Block);
            ai.StateTime = 4;
            e.Players[1].CheckHardCodedStates();
            Assert.Equal(ECharacterState.Idle, ai.State);

            human.Damage = 42;
            // Replacing the human with AI changes the fighter's Type but keeps its damage of 42.
            e.Players[0].ReplacePlayerWithAI();
            Assert.Equal(EObjectType.AI, human.Type);
            Assert.Equal(42, human.Damage);
        }

        [Fact]
        public void KeyboardDrivesHumanThroughInputQueue()
        {
            var e = SPF.Match();
            var input = new CScriptedInput();
            CCharacter c = e.Players[0].Character;
            e.Players[1].Character.Position = new Vector2(900, 560);
            SPF.Step(e, 30);
            // Each Frame passes the keys through the engine's input queue and lets every player
            // read that input before stepping one frame.
            void Frame(params Keys[] keys)
            {
                input.Keys = keys;
                input.Update();
                e.UpdateInput(input);
                foreach (var p in e.Players) p.UpdateInput(e.Players);
                SPF.Step(e);
            }
            Frame();
            // J starts a quick attack. Holding J for 40 more frames ends in Idle, so a held key
            // does not keep attacking.
            Frame(Keys.J);
            Assert.Equal(ECharacterState.Attack, c.State);
            Assert.Equal(EAttackKind.Quick, c.Move.Kind);
            for (int i = 0; i < 40; i++) Frame(Keys.J);
            Assert.Equal(ECharacterState.Idle, c.State);

            // Left, followed by Left with K, gives a side attack and turns the fighter to face
            // left.
            Frame(Keys.Left);
            Frame(Keys.Left, Keys.K);
            Assert.Equal(EAttackDir.Side, c.Move.Dir);
            Assert.False(c.FacingRight);
        }
    }
}
