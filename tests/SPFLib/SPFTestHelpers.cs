/*
 * Test helpers: keyboard input the tests script, a ready-started two-player engine, fixed 1/60 s
 * stepping on a shared clock, and PacketWriter/PacketReader round trips that check every written
 * byte is read back.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using SPFLib;

namespace Tests.SPFLibTests
{
    /// <summary>Input state whose keyboard the test sets.</summary>
    public class CScriptedInput : CInputState
    {
        /// <summary>
        /// New keys take effect only at the next Update.
        /// </summary>
        public Keys[] Keys = new Keys[0];

        public override void Update()
        {
            // Moving current into last before setting current lets controllers tell a new press
            // from a hold; only slot 0 is ever set.
            m_LastKeyboardStates[0] = m_CurrentKeyboardStates[0];
            m_CurrentKeyboardStates[0] = new KeyboardState(Keys);
        }
    }

    public static class SPF
    {
        public const string Castle = "Resources\\DemoBoard\\Castle Board";
        /// <summary>
        /// For example, File("Apple") gives "Resources\Apple\Apple Data.xml".
        /// </summary>
        public static string File(string name) => "Resources\\" + name + "\\" + name + " Data.xml";

        public static ContentManager Content() => new ContentManager(new GameServiceContainer(), "Content");

        /// <summary>An engine with two players on the castle board, started.</summary>
        public static CSPFDonkey Match(bool aiSecond = false, int level = 9)
        {
            var content = Content();
            var e = new CSPFDonkey(null);
            e.LoadHumanPlayer(content, Color.Red, File("Apple"), PlayerIndex.One, "P1");
            // The human second player is named P2, which the game-over test expects as winner.
            if (aiSecond)
                e.LoadAiPlayer(content, Color.Blue, File("Merlot"), level, "AI");
            else
                e.LoadHumanPlayer(content, Color.Blue, File("Apple"), PlayerIndex.Two, "P2");
            e.LoadBoard(content, Castle);
            e.Start();
            return e;
        }

        /// <summary>
        /// Static and never reset, so total game time keeps growing across engines and tests.
        /// </summary>
        static TimeSpan g_Total;

        /// <summary>Runs frames of 1/60 s; returns the last result of Update.</summary>
        public static bool Step(CSPFDonkey e, int frames = 1, Action before = null)
        {
            // Holds only the last frame's result; a true from an earlier frame is overwritten.
            bool won = false;
            var dt = TimeSpan.FromSeconds(1.0 / 60);
            for (int i = 0; i < frames; i++)
            {
                // Runs before each frame, so a test can set input per frame.
                before?.Invoke();
                g_Total += dt;
                won = e.Update(new GameTime(g_Total, dt));
            }
            return won;
        }

        /// <summary>Writes with one call and reads the bytes back with another; checks all were read.</summary>
        public static byte[] RoundTrip(Action<PacketWriter> write, Action<PacketReader> read)
        {
            var w = new PacketWriter();
            write(w);
            // Flush before reading the base stream, which is cast to MemoryStream to take its
            // bytes.
            w.Flush();
            byte[] bytes = ((MemoryStream)w.BaseStream).ToArray();
            var r = new PacketReader();
            r.BaseStream.Write(bytes, 0, bytes.Length);
            // Rewind after filling, or the read would start at the end of the stream.
            r.BaseStream.Position = 0;
            read(r);
            // Fails when the reader reads fewer or more bytes than the writer wrote.
            Xunit.Assert.Equal(bytes.Length, r.BaseStream.Position);
            return bytes;
        }

        /// <summary>
        /// Writes only, so a copy's serialisation can be compared with the original bytes.
        /// </summary>
        public static byte[] Bytes(Action<PacketWriter> write)
        {
            var w = new PacketWriter();
            write(w);
            w.Flush();
            return ((MemoryStream)w.BaseStream).ToArray();
        }
    }
}
