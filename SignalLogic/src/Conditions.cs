/*
 * Conditions evaluate to a bool against an ICodeMachine at run time and are built into trees. Leaf
 * conditions either query a machine flag or compare two numeric or string expressions with a
 * logicalOperator, while And, Or and Negation combine other conditions. Comparing leaves receive
 * their two operands through repeated setValue calls. The combinators receive theirs through
 * setOperand, whose return value reports whether the node is complete. ConditionExpression wraps
 * the root so that loops and branches call solve on one object.
 */
using System;

namespace SignalLogic
{
    /// <summary>
    /// Rozhrani podminky, kterou lze nad strojem vyhodnotit.
    /// </summary>
    public interface Condition
    {
        bool solve(ICodeMachine machine);
    }

    /// <summary>
    /// Podminka bez operandu - identifikator predany v konstruktoru urcuje, ktery stav stroje se testuje.
    /// </summary>
    public class ConditionWithoutOperands : Condition
    {
        private int identifier;
        public ConditionWithoutOperands(int identifier)
        {
            this.identifier = identifier;
        }

        /// <summary>
        /// Identifier 0 queries isFalling, 1 hasStarted and 2 verticallyFlipped; any other value,
        /// negatives included, falls through to horizontallyFlipped.
        /// </summary>
        public bool solve(ICodeMachine machine)
        {
            if (identifier == 0)
                return machine.isFalling();
            if (identifier == 1)
                return machine.hasStarted();
            if (identifier == 2)
                return machine.verticallyFlipped();

            return machine.horizontallyFlipped();
        }
    }

    /// <summary>
    /// Trida definujuci uz charakter stringoveho nebo numericoveho condition vymezovani.
    /// </summary>
    abstract public class ConditionWithOperator : Condition
    {
        protected logicalOperator logic;

        /// <summary>
        /// Nastavi porovnavaci operator.
        /// </summary>
        /// <param name="newOperator">Operator porovnani</param>
        public void setLogic(logicalOperator newOperator)
        {
            logic = newOperator;
        }

        abstract public bool solve(ICodeMachine machine);
    }
    /// <summary>
    /// Porovnavani celych cisel (==,<>,<,<=,>,>=)
    /// </summary>
    public class IntCondition : ConditionWithOperator
    {
        private NumericExpression firstValue;
        private NumericExpression secondValue;
        /// <summary>
        /// Each case evaluates both expressions anew, so variables are read as the machine holds
        /// them at the moment of the call. An operator value with no case yields false instead of
        /// throwing.
        /// </summary>
        override public bool solve(ICodeMachine machine)
        {
            switch (logic)
            {
                case logicalOperator.equal:
                    return firstValue.evaluate(machine).Equals(secondValue.evaluate(machine));
                case logicalOperator.nonEqual:
                    return !firstValue.evaluate(machine).Equals(secondValue.evaluate(machine));
                case logicalOperator.less:
                    return firstValue.evaluate(machine) < secondValue.evaluate(machine);
                case logicalOperator.lessOrEqual:
                    return firstValue.evaluate(machine) <= secondValue.evaluate(machine);
                case logicalOperator.more:
                    return firstValue.evaluate(machine) > secondValue.evaluate(machine);
                case logicalOperator.moreOrEqual:
                    return firstValue.evaluate(machine) >= secondValue.evaluate(machine);
                default:
                    return false;
            }
        }

        /// <summary>
        /// The first call fills firstValue and every later call overwrites secondValue, so a third
        /// call replaces the right-hand side instead of failing.
        /// </summary>
        public void setValue(NumericExpression value)
        {
            if (firstValue == null)//step one
            {
                firstValue = value;
            }
            else
                secondValue = value;//step two
        }
    }

    public class StringCondition : ConditionWithOperator
    {
        private StringExpression firstValue;
        private StringExpression secondValue;
        /// <summary>
        /// Only equal and nonEqual are handled for strings; ordering operators such as less reach
        /// the default and yield false. string.Equals compares ordinally, so the comparison is
        /// case-sensitive.
        /// </summary>
        override public bool solve(ICodeMachine machine)
        {
            switch (logic)
            {
                case logicalOperator.equal:
                    return firstValue.evaluate(machine).Equals(secondValue.evaluate(machine));
                case logicalOperator.nonEqual:
                    return !firstValue.evaluate(machine).Equals(secondValue.evaluate(machine));
                default:
                    return false;
            }
        }

        public void setValue(StringExpression value)
        {
            if (firstValue == null)//step one
            {
                firstValue = value;
            }
            else
                secondValue = value;//step two
        }
    }
    
    public class And : Conjunction
    {
        private Condition firstOperand = null;
        private Condition secondOperand = null;

        public And()
        {
            // Priority 2 ranks And above Or (1) and below Negation (3); the left bracket operators
            // use 0.
            this.priority = 2;
        }

        /// <summary>
        /// Returns false after the first operand and true after the second, telling the caller when
        /// the node holds both. Further calls keep overwriting secondOperand.
        /// </summary>
        override public bool setOperand(Condition value)
        {
            if (firstOperand == null)//step one
            {
                firstOperand = value;

                return false;
            }

            secondOperand = value;//step two

            return true;
        }

        /// <summary>
        /// The second operand is solved first, and the first is solved only when the second is
        /// true, so a false second operand skips every machine query in the first.
        /// </summary>
        override public bool solve(ICodeMachine machine)
        {
            return secondOperand.solve(machine) && firstOperand.solve(machine);
        }
    }

    public class Or : Conjunction
    {
        private Condition firstOperand = null;
        private Condition secondOperand = null;

        public Or()
        {
            this.priority = 1;
        }

        override public bool setOperand(Condition value)
        {
            if (firstOperand == null)//step one
            {
                firstOperand = value;

                return false;
            }

            secondOperand = value;//step two

            return true;
        }

        override public bool solve(ICodeMachine machine)
        {
            // Short-circuits the same way as And but on true: when the second operand holds, the
            // first is not solved.
            return secondOperand.solve(machine) || firstOperand.solve(machine);
        }
    }

    public class Negation : Conjunction
    {
        private Condition operand;

        public Negation()
        {
            this.priority = 3;
        }

        /// <summary>
        /// Negation takes a single operand, so it reports completion at once; a repeated call
        /// replaces the operand.
        /// </summary>
        override public bool setOperand(Condition value)
        {
            operand = value;
            return true;
        }

        override public bool solve(ICodeMachine machine)
        {
            return !operand.solve(machine);
        }
    }

    /// <summary>
    /// Holds the root of a condition tree, and solve delegates to it; While and If keep their
    /// conditions in this form.
    /// </summary>
    public class ConditionExpression
    {
        private Condition condition;
        public ConditionExpression(Condition condition)
        {
            this.condition = condition;
        }
        public bool solve(ICodeMachine machine)
        {
            return condition.solve(machine);
        }
    }
}
