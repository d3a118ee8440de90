using System;
using GeneralTools;
using System.Windows;

namespace LevelDefinition
{
    /// <summary>
    /// Kinds of task a machine can carry; None means no task is set.
    /// </summary>
    [Serializable()]
    public enum ConditionsKind
    {
        None,
        Delete,
        Position,
        EscapeUp,
        EscapeDown,
        EscapeRight,
        EscapeLeft,
        Escape,
        Machine,
    }

    /// <summary>
    /// Machine task. AdditionalInformations holds Pair&lt;Point, Size&gt; for Position,
    /// Pair&lt;int, int&gt; for Machine, and null for every other kind.
    /// </summary>
    [Serializable()]
    public class Condition
    {
        /// <summary>
        /// Typ pracovního úkolu, který stroj má
        /// </summary>
        private ConditionsKind typeOfCondition;

        public ConditionsKind TypeOfCondition { get { return this.typeOfCondition; } }

        /// <summary>
        /// Pole dodatečných informací, které má stroj mít pro ověření splnění podmínky
        /// </summary>
        private Object additionalInformations;

        public Object AdditionalInformations { get { return additionalInformations; } }

        public Condition()
        {
            typeOfCondition = ConditionsKind.None;
            additionalInformations = null;
        }

        private Condition(Condition pattern)
        {
            this.typeOfCondition = pattern.typeOfCondition;
            // The payload reference is shared with the source condition, not duplicated.
            this.additionalInformations = pattern.additionalInformations;
        }

        public void setConditionToNone()
        {
            typeOfCondition = ConditionsKind.None;
            additionalInformations = null;
        }

        /// <summary>
        /// Nastaví pracovní úkol na smazatelnost
        /// </summary>
        public void setConditionToDelete()
        {
            typeOfCondition = ConditionsKind.Delete;
            additionalInformations = null;
        }

        /// <summary>
        /// Nastaví pracovní úkol na únik libovolnou stěnou
        /// </summary>
        public void setConditionToEscape()
        {
            typeOfCondition = ConditionsKind.Escape;
            additionalInformations = null;
        }

        /// <summary>
        /// Nastaví pracovní úkol na únik horní stěnou
        /// </summary>
        public void setConditionToEscapeUp()
        {
            typeOfCondition = ConditionsKind.EscapeUp;
            additionalInformations = null;
        }

        /// <summary>
        /// Nastaví pracovní úkol na únik dolní stěnou
        /// </summary>
        public void setConditionToEscapeDown()
        {
            typeOfCondition = ConditionsKind.EscapeDown;
            additionalInformations = null;
        }

        /// <summary>
        /// Nastaví pracovní úkol na únik pravou stěnou
        /// </summary>
        public void setConditionToEscapeRight()
        {
            typeOfCondition = ConditionsKind.EscapeRight;
            additionalInformations = null;
        }

        /// <summary>
        /// Nastaví pracovní úkol na únik levou stěnou
        /// </summary>
        public void setConditionToEscapeLeft()
        {
            typeOfCondition = ConditionsKind.EscapeLeft;
            additionalInformations = null;
        }

        /// <summary>
        /// Nastaví pracovní úkol na umístění na konkrétní pozici
        /// </summary>
        /// <param name="position">Pozice, na kterou má stroj dojít</param>
        /// <param name="size">Velikost, jakou má maximálné mít vzdálenost od položeného bodu</param>
        public void setConditionToPosition(Point position, Size size)
        {
            typeOfCondition = ConditionsKind.Position;
            // The size gives the largest allowed distance from the target point.
            additionalInformations = new Pair<Point, Size>(position, size);
        }

        /// <summary>
        /// Both numbers are stored as given without checks; IMachine.setCondition takes the same
        /// number and value pair.
        /// </summary>
        public void setConditionToMachine(int conditionNumber, int willedValue)
        {
            typeOfCondition = ConditionsKind.Machine;
            additionalInformations = new Pair<int, int>(conditionNumber, willedValue);
        }

        /// <summary>
        /// Copy with the same kind and the same payload reference.
        /// </summary>
        public Condition copy()
        {
            return new Condition(this);
        }
    }
}
