namespace SignalLogic
{
    /// <summary>
    /// Jednoduchy prikaz slouzici k nastaveni promenne na numeric value (ten se jako parametr predava zvlast).
    /// </summary>
    public class SetIntVariable : Command
    {
        private int variableOrder;
        public NumericExpression value = null;

        public void set(int variableOrder,NumericExpression value)
        {
            this.value = value;
            this.variableOrder = variableOrder;
        }

        override public bool run(ICodeMachine machine)
        {
            machine.IntVar[variableOrder] =value.evaluate(machine);
            return true;
        }
    }

    /// <summary>
    /// Jednoduchy prikaz slouzici k nastaveni promenne na string (ten se jako parametr predava zvlast).
    /// </summary>
    public class SetStringVariable : Command
    {
        private int variableOrder;
        private StringExpression value=null;

        public void set(int variableOrder, StringExpression value)
        {
            this.value = value;
            this.variableOrder = variableOrder;
        }

        override public bool run(ICodeMachine machine)
        {
            machine.StringVar[variableOrder] = value.evaluate(machine);
            return true;
        }
    }
}
