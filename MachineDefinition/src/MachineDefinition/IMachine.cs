using System;
using System.Collections.Generic;
using GeneralTools;
using GraphicIO;
using System.Windows;

namespace MachineDefinition
{
    /// <summary>
    /// Running logic instance of a machine inside a game.
    /// </summary>
    public interface IMachine
    {
        /// <summary>
        /// Seznam povolených dodatků pro tento stroj
        /// </summary>
        List<IMachine> AdditionalParts { get; }

        /// <summary>
        /// Metoda, která řekne kolik nabídnout uživateli možností
        /// </summary>
        /// <returns>Počet možností</returns>
        int possibleConditionsCount();

        /// <summary>
        /// Metoda pro získání popisné charakteristiky nabízených možností
        /// </summary>
        /// <param name="index">Index, dané možnosti</param>
        /// <returns>Popis dané možností</returns>
        HeadedValues getPossibleCondition(int index);

        /// <summary>
        /// Metoda pro nastavení jedoné z podmínek
        /// </summary>
        /// <param name="condition">Podmínka k nastavení</param>
        /// <param name="value">Hodnota na kterou se má daná podmínka nastavit</param>
        void setCondition(int condition, int value);

        /// <summary>
        /// Metoda pro odstanení možnosti splnění úkolu stroje.
        /// </summary>
        void unsetAllConditions();

        /// <summary>
        /// Metoda pro otestování stroje, jestli je splněný
        /// </summary>
        /// <returns>Vrací true v případě, že je splněný, jinak false</returns>
        bool allConditionsFulfilled();

        /// <summary>
        /// Metoda sloužící pro zjištění, jestli je nastavena nějaká podmínka, či nikoliv
        /// </summary>
        /// <returns>Vrací true, pokud je nějaká podmínka nastavena, jinak false</returns>
        bool hasAnyConditionSet();

        /// <summary>
        /// Metoda vracející nastavenou podmínku a hodnotu pro ni
        /// </summary>
        /// <returns>Nastavená podmínka a hodnota pro ni</returns>
        Pair<int, int> getSetCondition();

        /// <summary>
        /// Metoda, která má za úkol zařídit, aby se stroj odstranil ze hry,
        /// voláno před spouštěním logických částí strojů
        /// </summary>
        void removeFromGame();

        /// <summary>
        /// Metoda, která má za úkol zařídit, aby se stroj vložil do hry,
        /// voláno před spouštěním logických částí strojů
        /// </summary>
        void placeToGame();

        /// <summary>
        /// K tomuto logickému typu příslušná grafická reprezentace
        /// </summary>
        IGraphicMachine GraphicRepresentation { get; }

        /// <summary>
        /// Metoda pro spojení logické části stroje s její grafikou
        /// </summary>
        /// <param name="graphicRepresentation">Grafický stroj</param>
        void join(IGraphicMachine graphicRepresentation);
        
        /// <summary>
        /// Metoda provede logickou část stroje před fyzikálním update (používá se pro stroje, které mj. vytváří další stroje)
        /// </summary>
        void logicBeforePhysicalUpdate();
        
        /// <summary>
        /// Metoda provede logickou část stroje po fyzikálním update (používá se pro stroje, které mj. mažou další stroje)
        /// </summary>
        void logicAfterPhysicalUpdate();

        /// <summary>
        /// Obsluha logické části stroje
        /// </summary>
        void logicalUpdate();

        /// <summary>
        /// Metoda reagující na fyzikální doteknutí se s předchozím pozicí dotyku
        /// </summary>
        /// <param name="touchPosition">Pozice v rámci roviny stroje kam se dotklo</param>
        /// <param name="toucherPosition">Pozice v rámci roviny dotýkacího stroje, kterým je dotknuta</param>
        void physicalTouch(Point touchPosition, Point toucherPosition);

        /// <summary>
        /// Metoda reagující na fyzikální doteknutí se s předchozím pozicí dotyku.
        /// </summary>
        /// <param name="touchPosition">Pozice v rámci roviny stroje kam se dotklo, 
        /// poslední bod v poli je středem dotýkacího se stroje</param>
        /// <param name="toucherPosition">Pozice v rámci roviny dotýkacího stroje, kterým je dotknuta</param>
        void physicalTouch(Object[] touchPosition, Point toucherPosition);
    }
}
