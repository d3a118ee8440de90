/*
 * Instruction commands turn stored parameters into calls on the ICodeMachine. Parameters arrive
 * through trySetParameter; each command accepts them in a fixed order and rejects extras with
 * false. Later, run evaluates the stored expressions against the machine and performs the action.
 * Every run here returns true, letting the program continue, except SetState and EofNop, whose
 * false ends the current walk; Nop does nothing and continues.
 */
namespace SignalLogic
{
    /// <summary>
    /// Predstavuje akci/funkci stroje obdobne jako v pripade Conditions. Parametry se nastavuji metodami trySetParameter.
    /// Vykonani akce meni stav sveta.
    /// </summary>
    abstract public class InstructionCommand:Command
    {

        /// <summary>
        /// The base versions reject every parameter, so a command that takes no numeric or no
        /// string input reports false for that kind, as Destroy does for both.
        /// </summary>
        virtual public bool trySetParameter(NumericExpression numericValue)
        {
            return false;
        }

        virtual public bool trySetParameter(StringExpression stringValue)
        {
            return false;
        }
    }
    
    public class SetPicture : InstructionCommand
    {
        private NumericExpression setTo;

        /// <summary>
        /// Accepts exactly one numeric parameter; a second one is refused because setTo is already
        /// filled.
        /// </summary>
        override public bool trySetParameter(NumericExpression numericValue)
        {
            if(setTo==null)
            {
                setTo = numericValue;
                return true;
            }
            return false;
        }

        override public bool run(ICodeMachine machine)
        {
            // The value is shifted down by one before being passed on, so a program value of 1
            // selects picture 0 and a value of 3 selects picture 2.
            machine.setPicture(setTo.evaluate(machine) - 1);
            return true;
        }
    }

    public class SetSentSignal : InstructionCommand
    {
        private StringExpression signalName;

        /// <summary>
        /// Takes one string naming the signal; the expression is evaluated only in run, so any
        /// variables in it are read at that time.
        /// </summary>
        override public bool trySetParameter(StringExpression stringValue)
        {
            if (signalName == null)
            {
                signalName = stringValue;
                return true;
            }
            return false;
        }

        override public bool run(ICodeMachine machine)
        {
            machine.setSentSignal(signalName.evaluate(machine));
            return true;
        }
    }

    public class UnsetSentSignal : InstructionCommand
    {
        private StringExpression signalName;

        override public bool trySetParameter(StringExpression stringValue)
        {
            if (signalName == null)
            {
                signalName = stringValue;
                return true;
            }
            return false;
        }

        override public bool run(ICodeMachine machine)
        {
            machine.unsetSentSignal(signalName.evaluate(machine));
            return true;
        }
    }

    public class Destroy : InstructionCommand
    {
        override public bool run(ICodeMachine machine)
        {
            machine.destroySelf();
            return true;
        }
    }

    public class Move : InstructionCommand
    {
        private NumericExpression direction;
        private NumericExpression force;

        /// <summary>
        /// Parameters fill direction first and force second; a third numeric value returns false.
        /// </summary>
        override public bool trySetParameter(NumericExpression numericValue)
        {
            if (direction == null)
            {
                direction = numericValue;
                return true;
            }

            if (force == null)
            {
                force = numericValue;
                return true;
            }

            return false;
        }

        override public bool run(ICodeMachine machine)
        {
            machine.move(direction.evaluate(machine), force.evaluate(machine));
            return true;
        }
    }

    public class Create : InstructionCommand
    {
        private StringExpression id;
        private NumericExpression positionX;
        private NumericExpression positionY;
        private NumericExpression direction;
        private NumericExpression force;

        /// <summary>
        /// Numeric parameters are refused until the string id has been set, so the id must come
        /// first. After that they fill positionX, positionY, direction and force in that order, and
        /// a fifth one is refused.
        /// </summary>
        override public bool trySetParameter(NumericExpression numericValue)
        {
            if (id==null)
                return false;

            if (positionX == null)
            {
                positionX = numericValue;
                return true;
            }

            if (positionY == null)
            {
                positionY = numericValue;
                return true;
            }

            if (direction == null)
            {
                direction = numericValue;
                return true;
            }

            if (force == null)
            {
                force = numericValue;
                return true;
            }

            return false;
        }

        override public bool trySetParameter(StringExpression stringValue)
        {
            if(id==null)
            {
                id = stringValue;
                return true;
            }

            return false;
        }

        override public bool run(ICodeMachine machine)
        {
            // All five expressions are evaluated against the creating machine, so any variables in
            // them refer to its own state.
            machine.createMachine(id.evaluate(machine),positionX.evaluate(machine), positionY.evaluate(machine), direction.evaluate(machine), force.evaluate(machine));
            return true;
        }
    }

    public class Push : InstructionCommand
    {
        private NumericExpression direction;
        private NumericExpression force;

        /// <summary>
        /// Same order as Move: direction, then force.
        /// </summary>
        override public bool trySetParameter(NumericExpression numericValue)
        {
            if (direction == null)
            {
                direction = numericValue;
                return true;
            }

            if (force == null)
            {
                force = numericValue;
                return true;
            }

            return false;
        }

        override public bool run(ICodeMachine machine)
        {
            machine.push(direction.evaluate(machine), force.evaluate(machine));
            return true;
        }
    }

    /// <summary>
    /// SetState is a plain Command rather than an InstructionCommand, so trySetParameter does not
    /// apply; the target state comes through the constructor.
    /// </summary>
    public class SetState : Command
    {
        private int setTo;

        public SetState(int to)
        {
            setTo = to;
        }

        override public bool run(ICodeMachine machine)
        {
            machine.State=setTo;
            // Because runProgram stops on false, no command after this one runs for the current
            // signal, and the next signal is looked up under the new state.
            return false;//prerus aktualni zpracovani signalu - je to vazne opatreni
        }
    }

    /// <summary>
    /// Definuje prikaz nedelej nic (bez parametru).
    /// </summary>
    sealed public class Nop : Command
    {
        override public bool run(ICodeMachine machine)
        {
            return true;
        }
    }

    /// <summary>
    /// Definuje, ze byl dosahan konec programu - predava se z posledniho lexicalunit stromu.
    /// </summary>
    sealed public class EofNop : Command
    {
        override public bool run(ICodeMachine machine)
        {
            // This false is what ends Program's loop once the end of the code is reached.
            return false;
        }
    }
}
