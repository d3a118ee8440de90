namespace SignalLogic
{
    /// <summary>
    /// Definuje ciselnou konstantu nebo promennou.
    /// </summary>
    abstract public class NumberDefinition : NumericExpressionPart
    {
        //zde nema smysl v konstruktoru nic predavat - je to spravne flow
        abstract public int getIntValue(ICodeMachine machine);
    }

    /// <summary>
    /// Tato trida definuje konstantu pri priprave kodu stroje.
    /// </summary>
    public class NumericValue : NumberDefinition
    {
        private int value;

        public NumericValue(int value)
        {
            this.value = value;
        }

        override public int getIntValue(ICodeMachine machine)
        {
            return value;
        }
    }

    /// <summary>
    /// Predstavuje definici promenne (reference na ni) v kodu. Promenna je urcena svym poradim;
    /// zaporne poradi oznacuje promennou stroje urcenou jen pro cteni.
    /// </summary>
    public class NumericVariable : NumberDefinition
    {
        private int orderOfVariable;

        public NumericVariable(int orderOfVariable)
        {
            this.orderOfVariable = orderOfVariable;
        }

        override public int getIntValue(ICodeMachine machine)
        {
            // Negative indexes are passed unchanged to getReadOnlyIntVar; non-negative ones index
            // the writable IntVar array.
            if(orderOfVariable<0)
                return machine.getReadOnlyIntVar(orderOfVariable);

            return machine.IntVar[orderOfVariable];
        }
    }
}
