/*
 * Game effects are mirrored across the network from the hosting machine: when a camera shake,
 * particle effect or sound is triggered on a networked host, it is written as a packet that starts
 * with its packet type and sent from the host gamer to the session, and then the base engine plays
 * it locally. In a local session only the base call runs. When no session was given, the effect is
 * not played at all.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using SPFLib;

namespace Pajamorama
{
    class CSPFServer : CSPFDonkey
    {

        NetworkSession m_NetworkSession;
        /// <summary>
        /// This writer comes from the constructor and is shared with the gameplay screen, so each
        /// packet is written and sent in one go.
        /// </summary>
        PacketWriter m_PacketWriter;

        public CSPFServer(NetworkSession networkSession, PacketWriter packetWriter, Game rGame)
            : base(rGame)
        {
            m_NetworkSession = networkSession;
            m_PacketWriter = packetWriter;
        }

        public override void AddCameraShake(float fShakeAmount)
        {
            if (m_NetworkSession != null)
            {
                if (m_NetworkSession.IsHost && m_NetworkSession.SessionType != NetworkSessionType.Local)
                {
                    // The type comes first because clients read an int and switch on it before
                    // reading the shake amount.
                    m_PacketWriter.Write((int)EPacketTypes.CameraShake);
                    m_PacketWriter.Write(fShakeAmount);
                    LocalNetworkGamer gamer = (LocalNetworkGamer)m_NetworkSession.Host;
                    gamer.SendData(m_PacketWriter, SendDataOptions.None);
                }
                // The host runs the effect itself as well; clients see it only through the packet.
                base.AddCameraShake(fShakeAmount);
            }
        }

        public override void PlayParticleEffect(EDefaultParticleEffects eEffect, Vector2 Velocity, Vector2 Position, Color myColor)
        {
            if (m_NetworkSession != null)
            {
                if (m_NetworkSession.IsHost && m_NetworkSession.SessionType != NetworkSessionType.Local)
                {
                    // Written as effect id, velocity, position and color, the same order the
                    // client reads them back in.
                    m_PacketWriter.Write((int)EPacketTypes.ParticleEffect);
                    m_PacketWriter.Write((int)eEffect);
                    m_PacketWriter.Write(Velocity);
                    m_PacketWriter.Write(Position);
                    m_PacketWriter.Write(myColor);
                    LocalNetworkGamer gamer = (LocalNetworkGamer)m_NetworkSession.Host;
                    gamer.SendData(m_PacketWriter, SendDataOptions.None);
                }
                base.PlayParticleEffect(eEffect, Velocity, Position, myColor);
            }

        }

        public override void PlaySound(String strCueName)
        {
            if (m_NetworkSession != null)
            {
                if (m_NetworkSession.IsHost && m_NetworkSession.SessionType != NetworkSessionType.Local)
                {
                    m_PacketWriter.Write((int)EPacketTypes.PlaySound);
                    m_PacketWriter.Write(strCueName);
                    LocalNetworkGamer gamer = (LocalNetworkGamer)m_NetworkSession.Host;
                    gamer.SendData(m_PacketWriter, SendDataOptions.None);
                }
                base.PlaySound(strCueName);
            }
        }

    }
}
