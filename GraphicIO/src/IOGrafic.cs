/*
 * Describes one object as a plain set of properties with no logic: identity, password, name,
 * description, visibility and static flags, weight, a `Design` array for its look and a `Shape`
 * for its body.
 */
using System;

namespace GraphicIO
{
    public class IOGrafic
    {
        Guid id;
        public Guid Id
        {
            get { return id; }
            set { id = value; }
        }
        string password;
        public string Password
        {
            get { return password; }
            set { password = value; }
        }
        string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        string description;
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        /// <summary>
        /// Defaults to true, so a new object starts visible unless this is cleared.
        /// </summary>
        bool isVisibleAtStart = true;
        public bool IsVisibleAtStart
        {
            get { return isVisibleAtStart; }
            set { isVisibleAtStart = value; }
        }
        bool isStatic;
        public bool IsStatic
        {
            get { return isStatic; }
            set { isStatic = value; }
        }
        /// <summary>
        /// Defaults to 10 until set.
        /// </summary>
        int weight = 10;
        public int Weight
        {
            get { return weight; }
            set { weight = value; }
        }
        /// <summary>
        /// Each entry is a `Design` with its own pictures and layer; the array stays null until
        /// assigned.
        /// </summary>
        Design[] visual;
        public Design[] Visual
        {
            get { return visual; }
            set { visual = value; }
        }
        Shape body;
        public Shape Body
        {
            get { return body; }
            set { body = value; }
        }
    }
}
