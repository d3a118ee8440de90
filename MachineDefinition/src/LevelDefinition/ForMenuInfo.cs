using System;
using System.Collections.Generic;
using System.Linq;

namespace LevelDefinition
{
        /// <summary>
        /// Menu entry for one machine ID with its allowed count and tasks.
        /// </summary>
        public struct ForMenuInfo
        {
            /// <summary>
            /// The task list is a reference, so every copy of this struct shares it, whereas count
            /// is copied separately.
            /// </summary>
            private List<Condition> tasks;
            public ForMenuInfo(Guid id, float count)
            {
                this.id = id;
                this.count = count;
                // An entry made with default(ForMenuInfo) has no list, and addTask or Task throws
                // on it.
                tasks = new List<Condition>();
            }

            /// <summary>
            /// Inkrementuje počet strojů, které jsou obsaženy v tabulce
            /// </summary>
            public void incCount() { count++; }

            private Guid id;
            /// <summary>
            /// Identifikátor stroje, který má být použit pro načtení jeho logické části ze souboru
            /// </summary>
            public Guid ID { get { return this.id; } set { this.id = value; } }

            private float count;
            /// <summary>
            /// Počet strojů stroje ve hře, pokud je nekonečno stroj má povolený nekonečný počet kopií ve hře
            /// </summary>
            public float Count { get { return count; } set { count = value; } }

            /// <summary>
            /// Vrací pole všech tasků pro tento stroj
            /// </summary>
            public Condition[] Task { get { return tasks.ToArray(); } }

            /// <summary>
            /// Metoda pro jednoduché přidání tasku
            /// </summary>
            /// <param name="condition">Kontejner obsahující úkol</param>
            public void addTask(Condition condition)
            {
                // Duplicates are kept.
                tasks.Add(condition);
            }
        }
}
