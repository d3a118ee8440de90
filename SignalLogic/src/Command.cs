using MachineDefinition;
using System;
using System.Windows;

namespace SignalLogic
{
    /// <summary>
    /// Prikazy programu jsou azbsraktni trida. Konkretni prikazy maji definovano, co se ma vykonat pri behu programu.
    /// Klicovou metodou je metoda run, ktera ma vzdy jen jeden parametr - ICodeMachine, ktery
    /// umoznuje provadet akce nad reprezentaci automatu v realnem svete.
    /// </summary>
    abstract public class Command
    {
        /// <summary>
        /// Successor used by the default getNextCommand; stays null until setNextCommand is called.
        /// </summary>
        protected Command nextCommand = null;

        /// <summary>
        /// Returns true when execution should continue with getNextCommand; false stops handling of
        /// the current signal.
        /// </summary>
        abstract public bool run(ICodeMachine machine);

        /// <summary>
        /// I jednoduchy prikaz bude mit vazbu na dalsi prikaz. Jedna se o tight linkage. Prikaz tedy oznamuje,
        /// kterym prikazem se stane aktualni. 
        /// </summary>
        /// <param name="nextCommand">Predavany prikaz je dalsim aktualnim.</param>
        public virtual void setNextCommand(Command nextCommand)
        {
            this.nextCommand = nextCommand;
        }

        /// <summary>
        /// The machine argument is ignored here; branching and loop commands override this to pick
        /// a successor from machine state.
        /// </summary>
        public virtual Command getNextCommand(ICodeMachine machine)
        {
            return nextCommand;
        }
    }

    /// <summary>
    /// Trida definujici prikaz, ktery ukonci beh programu.
    /// </summary>
    sealed internal class End : Command
    {
        /// <summary>
        /// End, Else and Start only mark structure while the program is built and must never be
        /// linked into a runnable chain, so running one throws.
        /// </summary>
        override public bool run(ICodeMachine machine)
        {
            throw new InvalidOperationException("End cannot be run.");
        }
    }

    /// <summary>
    /// Prikaz, ktery definuje vetev "else" u podminky.
    /// </summary>
    sealed internal class Else : Command
    {
        override public bool run(ICodeMachine machine)
        {
            throw new InvalidOperationException("Else cannot be run.");
        }
    }

    /// <summary>
    /// Klicove slovo programu - zacatek.
    /// </summary>
    sealed internal class Start : Command
    {
        override public bool run(ICodeMachine machine)
        {
            throw new InvalidOperationException("Start cannot be run.");
        }
    }

    /// <summary>
    /// Je trida pro celociselne operatory
    /// </summary>
    abstract public class Operator : NumericExpressionPart
    {
        /// <summary>
        /// Higher priority binds tighter during the infix to postfix conversion; the left bracket
        /// uses 0 so that no operator is ever popped past it.
        /// </summary>
        protected int priority;

        abstract public int getIntValue(ICodeMachine machine);
        public int getPriority()
        {
            return priority;
        }
        abstract public bool addOperand(NumericExpressionPart operand);
    }

    /// <summary>
    /// Trida poskytujici operator, ktery je analogii levy zavorky vyplyvajici z prirozenych podminek pri prevodu z infixu na postfix.
    /// </summary>
    sealed internal class LeftBracketNumericOperator : Operator
    {
        public LeftBracketNumericOperator()
        {
            this.priority = 0;
        }
        /// <summary>
        /// A bracket takes no operands, so it reports itself as already complete.
        /// </summary>
        override public bool addOperand(NumericExpressionPart operand)
        {
            return true;
        }
        override public int getIntValue(ICodeMachine machine)
        {
            throw new Exception("Left Bracket cannot return a value.");
        }
    }

    /// <summary>
    /// Oznacuje, ze trida podporuje vazbu mezi podminky (tedy z nich vytvari jeden celek 
    /// -> conjunction part logicke vety).
    /// </summary>
    abstract public class Conjunction : Condition
    {
        /// <summary>
        /// Same ordering rule as Operator.priority: Or is 1, And is 2, Negation is 3, and the left
        /// bracket is 0.
        /// </summary>
        protected int priority;

        abstract public bool setOperand(Condition value);
        abstract public bool solve(ICodeMachine machine);
        public int getPriority()
        {
            return priority;
        }
    }

    /// <summary>
    /// Stejna podminka jako u LeftBracketNumericOperator (porovnej)
    /// </summary>
    sealed internal class LeftBracketLogicalOperator : Conjunction
    {
        public LeftBracketLogicalOperator()
        {
            this.priority = 0;
        }
        /// <summary>
        /// Always complete, mirroring LeftBracketNumericOperator.addOperand.
        /// </summary>
        override public bool setOperand(Condition operand)
        {
            return true;
        }
        override public bool solve(ICodeMachine machine)
        {
            throw new Exception("Left Bracket cannot return a value.");
        }
    }


}
