using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SignalLogic
{
    /// <summary>
    /// Definuje stringovou konstantu, promennou.
    /// </summary>
    abstract public class StringDefinition : StringExpressionPart
    {
        //zde nema smysl v konstruktoru nic predavat - je to spravne flow
        abstract public string getStringValue(ICodeMachine machine);
    }

    /// <summary>
    /// Trida definuje konstantu pri priprave stroje.
    /// </summary>
    public class StringValue : StringDefinition
    {
        private string value;

        public StringValue(string value)
        {
            this.value = value;
        }

        override public string getStringValue(ICodeMachine machine)
        {
            return value;
        }
    }

    /// <summary>
    /// Reference na promennou - predava se co nejjednodusi udaj pro zpetne dohledani - jde o index.
    /// </summary>
    public class StringVariable : StringDefinition
    {
        private int orderOfVariable;

        public StringVariable(int orderOfVariable)
        {
            this.orderOfVariable = orderOfVariable;
        }

        override public string getStringValue(ICodeMachine machine)
        {
            return machine.StringVar[orderOfVariable];
        }
    }

    /// <summary>
    /// Obaluje ciselny vyraz, ktery umi vyhodnotit a ktery lze pouzit i jako cast stringoveho vyrazu.
    /// </summary>
    public class NumericExpression : StringExpressionPart
    {
        NumericExpressionPart expression;

        public NumericExpression(NumericExpressionPart expression)
        {
            this.expression = expression;
        }

        public int evaluate(ICodeMachine machine)
        {
            return expression.getIntValue(machine);
        }

        public string getStringValue(ICodeMachine machine)
        {
            // Lets a number appear inside a string expression, so 12 gives "12".
            return evaluate(machine).ToString();
        }
    }

    ///<summary>
    /// Stringovy vyraz slozeny z casti, ktere se pri vyhodnoceni spoji za sebe.
    /// </summary>
    public class StringExpression
    {
        private List<StringExpressionPart> parts = new List<StringExpressionPart>();

        public void addExpression(StringExpressionPart expression)
        {
            parts.Add(expression);
        }

        /// <summary>
        /// Parts are joined in the order they were added; an expression with no parts gives an
        /// empty string.
        /// </summary>
        public string evaluate(ICodeMachine machine)
        {
            StringBuilder final=new StringBuilder();
            foreach(var part in parts)
            {
                final.Append(part.getStringValue(machine));
            }
            return final.ToString();
        }
    }
}
