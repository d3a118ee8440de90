namespace SignalLogic
{
    /// <summary>
    /// Tato trida definuje vseobecny unarni operator. Tzn. operator jakehokoliv druhu, ktery ma jeden operand.
    /// Operand se predava metodou addOperand.
    /// </summary>
    abstract public class UnaryOperator : Operator
    {
        public NumericExpressionPart firstOperand;

        override public bool addOperand(NumericExpressionPart operand)
        {
            firstOperand = operand;
            return true;
        }

        sealed override public int getIntValue(ICodeMachine machine)
        {
            return eval(firstOperand, machine);
        }

        abstract protected int eval(NumericExpressionPart operand, ICodeMachine machine);
    }

    /// <summary>
    /// Tato trida definuje vseobecny binarni operator. Tzn. operator jakehokoliv mozneho druhu, ktery ma dva operandy predavane ve 
    /// funkci.
    /// </summary>
    abstract public class BinaryOperator : Operator
    {
        public NumericExpressionPart firstOperand;
        public NumericExpressionPart secondOperand;

        /// <summary>
        /// Returns false until both operands are present. Operands arrive popped from the postfix
        /// stack, so the first one given is the right-hand side.
        /// </summary>
        override public bool addOperand(NumericExpressionPart operand)
        {
            if (firstOperand == null)//step one
            {
                firstOperand = operand;

                return false;
            }

            secondOperand = operand;//step two

            return true;
        }

        sealed override public int getIntValue(ICodeMachine machine)
        {
            return eval(firstOperand,secondOperand, machine);
        }

        abstract protected int eval(NumericExpressionPart operandOne, NumericExpressionPart operandTwo, ICodeMachine machine);
    }

    /// <summary>
    /// Standardni plus
    /// </summary>
    public class Plus : BinaryOperator
    {
        public Plus()
        {
            this.priority = 1;
        }
        override protected int eval(NumericExpressionPart operandOne, NumericExpressionPart operandTwo, ICodeMachine machine)
        {
            // operandTwo is the left-hand side, so for 7 - 2 the operands arrive as 2 and then 7.
            return operandTwo.getIntValue(machine) + operandOne.getIntValue(machine);
        }
    }

    /// <summary>
    /// Standardni minus
    /// </summary>
    public class Minus : BinaryOperator
    {
        public Minus()
        {
            this.priority = 1;
        }
        override protected int eval(NumericExpressionPart operandOne, NumericExpressionPart operandTwo, ICodeMachine machine)
        {
            return operandTwo.getIntValue(machine) - operandOne.getIntValue(machine);
        }
    }

    /// <summary>
    /// Standardni krat jakozto binarni operator
    /// </summary>
    public class Multiple : BinaryOperator
    {
        public Multiple()
        {
            this.priority = 2;
        }
        override protected int eval(NumericExpressionPart operandOne, NumericExpressionPart operandTwo, ICodeMachine machine)
        {
            return operandTwo.getIntValue(machine) * operandOne.getIntValue(machine);
        }
    }

    /// <summary>
    /// Standardni deleno jakozto binarni operator
    /// </summary>
    public class Divide : BinaryOperator
    {
        public Divide()
        {
            this.priority = 2;
        }
        override protected int eval(NumericExpressionPart operandOne, NumericExpressionPart operandTwo, ICodeMachine machine)
        {
            // Integer division truncates toward zero, and a zero divisor throws
            // DivideByZeroException.
            return operandTwo.getIntValue(machine) / operandOne.getIntValue(machine);
        }
    }

    /// <summary>
    /// Standardni modulo jakozto binarni operator
    /// </summary>
    public class Modulo : BinaryOperator
    {
        public Modulo()
        {
            // Modulo ranks above * and /, so a * b % c is evaluated as a * (b % c).
            this.priority = 3;
        }
        override protected int eval(NumericExpressionPart operandOne, NumericExpressionPart operandTwo, ICodeMachine machine)
        {
            return operandTwo.getIntValue(machine) % operandOne.getIntValue(machine);
        }
    }
    
    // unary = prefix

    /// <summary>
    /// -cislo
    /// NEPLEST NEGACI
    /// </summary>
    public class Negative : UnaryOperator
    {
        public Negative()
        {
            // Highest priority, so -a * b is evaluated as (-a) * b. This is numeric negation,
            // separate from the logical Negation.
            this.priority = 4;
        }
        override protected int eval(NumericExpressionPart operand, ICodeMachine machine)
        {
            return -operand.getIntValue(machine);
        }
    }
}
