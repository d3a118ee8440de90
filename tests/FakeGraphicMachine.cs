/*
 * Implements IGraphicMachine by writing each action a logic machine takes as a short line of text
 * in Calls, such as "move 5 2" or "show go", so a test can compare the whole sequence at once.
 * Queries get fixed answers, or Position.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using GraphicIO;
using MachineDefinition;

namespace MachineBuilder.Tests
{
    /// <summary>
    /// Stand-in for the program's WPF GraphicMachine: records the calls a logic machine makes; a
    /// signal's visible parts are labelled by the path of their VectorImageShape; it never stands
    /// on the ground, so a script's "falling" holds.
    /// </summary>
    class FakeGraphicMachine : IGraphicMachine
    {
        /// <summary>
        /// Entries are appended in call order, and nothing here removes them; the tests clear the
        /// list themselves after placing a machine.
        /// </summary>
        public List<string> Calls = new List<string>();
        public Point Position;

        /// <summary>
        /// Both overloads report an overlap whatever they are given, so every shape check a script
        /// makes succeeds.
        /// </summary>
        public bool intersects(object[] firstVisible, object[] secondVisible) { return true; }
        public bool intersects(object[] firstVisible, Point point) { return true; }
        /// <summary>
        /// Hands back the array it was given, and a new Point array holds default points, so every
        /// part sits at (0, 0) relative to its group.
        /// </summary>
        public object[] convertToVisible(VisibleObject[] oneVisibleGroup, out Point[] relativePositionOfParts)
        {
            relativePositionOfParts = new Point[oneVisibleGroup.Length];
            return oneVisibleGroup;
        }
        public void addVisible(object[] visibleGroup) { Calls.Add("show " + Label(visibleGroup)); }
        public void removeVisible(object[] visibleGroup) { Calls.Add("hide " + Label(visibleGroup)); }
        public void updateVisible(VisibleGroupInWorldInfo visiblesInfo) { }
        public Point getPosition() { return Position; }
        public Point getCenterShapePosition() { return Position; }
        public double getRotation() { return 0; }
        public bool standsOnGround() { return false; }
        public bool verticallyFlipped() { return false; }
        public bool horizontallyFlipped() { return false; }
        public void setPicture(int setTo) { Calls.Add("picture " + setTo); }
        public void destroySelf() { Calls.Add("destroy"); }
        public void addMachine(Guid id, int positionX, int positionY, int direction, int force)
        {
            // string.Join writes the Guid in its default text form, and the tests build the
            // expected "create" entry the same way.
            Calls.Add(string.Join(" ", "create", id, positionX, positionY, direction, force));
        }
        public void move(int direction, int force) { Calls.Add("move " + direction + " " + force); }
        public void push(int direction, int force) { Calls.Add("push " + direction + " " + force); }
        public void reportError(string error) { Calls.Add("error " + error); }

        static string Label(object[] visibleGroup)
        {
            // Names a group by its first part only; a part that is not a VisibleObject whose
            // Visible is a VectorImageShape makes the cast throw.
            return ((VectorImageShape)((VisibleObject)visibleGroup[0]).Visible).Path;
        }
    }
}
