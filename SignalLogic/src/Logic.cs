/*
 * Names instruction kinds, and/or conjunctions, arithmetic operations and comparison operators,
 * and defines expression parts that are evaluated against a given machine to an int or a string.
 */
namespace SignalLogic
{
    internal enum instruction { setPicture, move, create, destroyYourself, setSentSignal, unsetSentSignal, push };

    internal enum conjunction { and, or };

    internal enum operation { minus, plus, multiple, divide, modulo };

    public enum logicalOperator { less, more, equal, lessOrEqual, moreOrEqual, nonEqual };

    /// <summary>
    /// Defines integer expressions.
    /// </summary>
    public interface NumericExpressionPart
    {
        /// <summary>
        /// The machine is passed in, so one expression part can give different values on different
        /// machines.
        /// </summary>
        int getIntValue(ICodeMachine machine);
    }

    public interface StringExpressionPart
    {  
        string getStringValue(ICodeMachine machine);
    }



}
