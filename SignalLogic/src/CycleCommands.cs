using System;

namespace SignalLogic
{
    /// <summary>
    /// Tato trida definuje cyklicky prikaz, ktery je automaticky schopen predvolat zpetne indikaci ukonceni cyklu (endTokenem).
    /// </summary>
    abstract public class CycleCommand : Command
    {
        protected Command endCycle = null;

        /// <summary>
        /// The first link is the loop body; the second is where control goes once the loop ends.
        /// </summary>
        override public void setNextCommand(Command nextCommand)
        {
            if (this.nextCommand == null)
                this.nextCommand = nextCommand;
            else
                endCycle = nextCommand;
        }

        public bool isNextCommandSet()
        {
            return !(nextCommand == null);
        }

        public bool isEndCycleSet()
        {
            return !(endCycle == null);
        }
    }
    
    /// <summary>
    /// Reprezentuje ciklus s podminkou na zacatku.
    /// </summary>
    public class While : CycleCommand
    {
        private ConditionExpression condition;
        /// <summary>
        /// Nastavi podminku cyklu.
        /// </summary>
        /// <param name="condition">Conditon k nastaveni</param>
        public void setCondition(ConditionExpression condition)
        {
            this.condition = condition;
        }

        override public Command getNextCommand(ICodeMachine machine)
        {
            // The condition is tested each time control reaches the loop head; the body must link
            // back here to loop.
            if (condition.solve(machine))
                return nextCommand;
            else
                return endCycle;
        }

        override public bool run(ICodeMachine machine)
        {
            return true;
        }
    }

    /// <summary>
    /// Reprezentuje napodobninu cyklu for, ktery automaticky predava meritko cyklu do vybrane promenne.
    /// </summary>
    public class For : CycleCommand
    {
        private NumericExpression start;
        private NumericExpression finish;

        private int realStart;
        private int realFinish;

        /// <summary>
        /// Null means no iteration is active, so the next arrival recomputes the bounds.
        /// </summary>
        private int? actual = null;
        private sbyte shift;
        /// <summary>
        /// ID of the machine that started the current iteration; one For instance can serve several
        /// machines, and a different ID restarts the loop.
        /// </summary>
        private double lastMachineId;

        public void setPassingVariable(int passingVariable)
        {
            this.passingVariable = passingVariable;
        }

        public bool isPassingVariableSet()
        {
            return passingVariable.HasValue;
        }

        /// <summary>
        /// Promenna, do ktere se predava aktualni hodnota iterace. Pred kazdym krokem se hodnota z promenne
        /// znovu nacita, takze ji telo cyklu muze menit.
        /// </summary>
        private int? passingVariable = null;

        /// <summary>
        /// Metoda pro nastaveni meze cyklu - druha meze se predava druha.
        /// </summary>
        /// <param name="value">mez cyklu</param>
        public void setValue(NumericExpression value)
        {
            if (start == null)
                start = value;
            else
                finish = value;
        }

        override public Command getNextCommand(ICodeMachine machine)
        {
            double machineId = machine.ID;

            if (actual.HasValue && machineId.Equals(lastMachineId))
            {
                // Reads the value back first, so any change the body makes to the loop variable
                // takes effect.
                if (passingVariable.HasValue)
                    actual = machine.IntVar[passingVariable.Value];

                actual += shift;

                if (passingVariable.HasValue)
                    machine.IntVar[passingVariable.Value] = actual.Value;
            }
            else
            {
                //nastavovani meze
                lastMachineId = machineId;

                realStart = start.evaluate(machine);
                realFinish = finish.evaluate(machine);

                actual = realStart;

                if (realStart < realFinish)
                    shift = 1;
                else
                    shift = -1;

                // The end bound becomes exclusive: 1 to 3 stops when actual reaches 4, and 3 to 1
                // stops at 0. Equal bounds give a shift of -1, so the body runs once.
                realFinish += shift;

                if (passingVariable.HasValue)
                    machine.IntVar[passingVariable.Value] = actual.Value;
            }

            if (!actual.Equals(realFinish))
                return nextCommand;
            else
            {
                // Clears the state so the next entry into the loop starts fresh.
                actual = null;
                return endCycle;
            }
        }

        public override bool run(ICodeMachine machine)
        {
            return true;
        }
    }
}
