/*
 * Abstract base for server-described screen parts. Each element carries a name, a position and a
 * child list, so elements nest into a tree that subclasses extend with their own data.
 */
using System;
using System.Collections.Generic;

namespace ELVAZO.NetworkClient.Model
{
    [Serializable]
    public abstract class ScreenElement
    {
        List<ScreenElement> elements;
        bool containable;
        string name;
        Position position;

        public List<ScreenElement> Elements { get { return elements; } private set { elements = value; } }

        public bool Containable { get { return containable; } protected set { containable = value; } }

        public virtual string Name { get { return name; } set { name = value; } }

        public Position Position { get { return position; } set { position = value; } }

        /// <summary>
        /// Creates the child list up front. Its setter is private, so Elements can be filled but
        /// not replaced or set to null from outside this class.
        /// </summary>
        protected ScreenElement() {
            this.Elements = new List<ScreenElement>();
        }

        public override string ToString() {
            // When Name is null or empty this returns "<unbenannt>", so a list never shows a blank
            // entry.
            return string.IsNullOrEmpty(this.Name) ? "<unbenannt>" : this.Name;
        }
    }
}
