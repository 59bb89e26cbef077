/*
 * Converts one controller into character commands in two halves. Update samples the pad and
 * records fresh presses as small commands in a bounded queue. Fill then takes held directions and
 * block straight from the controller and merges every queued press into one command, emptying the
 * queue. Presses reach a frame's command only if Update ran before that frame's Fill.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SPFLib;

/// <summary>
/// Turns a human's controller into queued actions (presses) and held actions for the character.
/// </summary>
public class CInputQueue
{
    /// <summary>
    /// Beyond four queued presses the oldest is dropped, so a burst between fills keeps the latest
    /// four.
    /// </summary>
    private const int MaxQueued = 4;
    private CSPFController m_Controller;
    private Queue<CCharacterCommand> m_Queue = new Queue<CCharacterCommand>();

    /// <summary>Makes a queue reading the given pad.</summary>
    public CInputQueue(PlayerIndex index)
    {
        m_Controller = new CSPFController(index);
    }

    /// <summary>The controller; for remote players its state comes from the network.</summary>
    public CSPFController Controller => m_Controller;

    /// <summary>Samples the controller from the input state, then queues its presses.</summary>
    public void Update(CInputState input, CCharacter character)
    {
        m_Controller.Update(input);
        Update(character);
    }

    /// <summary>Queues the presses of the controller's current state.</summary>
    public void Update(CCharacter character)
    {
        // A dead character's presses are thrown away, so nothing queued while dead fires after it
        // returns.
        if (!character.IsAlive)
        {
            m_Queue.Clear();
            return;
        }
        CSPFController c = m_Controller;
        bool left = c.IsHeld(EControllerAction.Left);
        bool right = c.IsHeld(EControllerAction.Right);
        bool up = c.IsHeld(EControllerAction.Up);
        bool down = c.IsHeld(EControllerAction.Down);
        bool block = c.IsHeld(EControllerAction.Block);
        bool anyDir = left || right || up || down;
        bool dirPressed = c.CheckButtonPress(EControllerAction.Left) || c.CheckButtonPress(EControllerAction.Right) ||
            c.CheckButtonPress(EControllerAction.Up) || c.CheckButtonPress(EControllerAction.Down);

        CCharacterCommand e = new CCharacterCommand();
        bool any = false;
        // A dodge is a fresh block press while a direction is held, or a fresh direction press
        // while block is held. Left gives -1, right gives 1, and up or down alone gives 2.
        if ((c.CheckButtonPress(EControllerAction.Block) && anyDir) || (block && dirPressed))
        {
            e.Dodge = left ? -1 : right ? 1 : 2;
            any = true;
        }
        else if (!block)
        {
            // Jump and drop are read only while block is up, and a fresh down press counts as a
            // drop.
            e.Jump = c.CheckButtonPress(EControllerAction.Jump);
            e.Drop = c.CheckButtonPress(EControllerAction.Down);
            any = e.Jump || e.Drop;
        }
        // Only one attack per update, with priority quick, then strong, then special.
        EAttackKind attack = c.CheckButtonPress(EControllerAction.QuickAttack) ? EAttackKind.Quick :
            c.CheckButtonPress(EControllerAction.StrongAttack) ? EAttackKind.Strong :
            c.CheckButtonPress(EControllerAction.SpecialAttack) ? EAttackKind.Special : EAttackKind.None;
        if (attack != EAttackKind.None)
        {
            e.Attack = attack;
            // Up wins over down, and both win over sideways; AttackSide is set (-1 for left, else
            // 1) only for side attacks.
            e.AttackDir = up ? EAttackDir.Up : down ? EAttackDir.Down : (left || right) ? EAttackDir.Side : EAttackDir.Neutral;
            e.AttackSide = e.AttackDir == EAttackDir.Side ? (left ? -1 : 1) : 0;
            any = true;
        }
        if (any)
        {
            if (m_Queue.Count >= MaxQueued)
                m_Queue.Dequeue();
            m_Queue.Enqueue(e);
        }
    }

    /// <summary>Puts the held actions and every queued press into the command.</summary>
    internal void Fill(CCharacterCommand command)
    {
        CSPFController c = m_Controller;
        // Holding left and right together cancels to 0.
        command.MoveX = (c.IsHeld(EControllerAction.Right) ? 1 : 0) - (c.IsHeld(EControllerAction.Left) ? 1 : 0);
        command.Block = c.IsHeld(EControllerAction.Block);
        // Presses merge: jump and drop are ORed, the last queued dodge wins, and the first attack
        // wins with its direction and side.
        while (m_Queue.Count > 0)
        {
            CCharacterCommand e = m_Queue.Dequeue();
            command.Jump |= e.Jump;
            command.Drop |= e.Drop;
            if (e.Dodge != 0)
                command.Dodge = e.Dodge;
            if (e.Attack != EAttackKind.None && command.Attack == EAttackKind.None)
            {
                command.Attack = e.Attack;
                command.AttackDir = e.AttackDir;
                command.AttackSide = e.AttackSide;
            }
        }
    }
}
