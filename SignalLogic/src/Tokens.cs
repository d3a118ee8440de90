/*
 * Tokens are the lexical units of the signal language, and each one carries the source line it
 * came from. Most are empty markers for keywords and punctuation, while value tokens carry a
 * literal, a variable index, an operator or an identifier. InstructionToken also works as a
 * factory: getInstructionToken picks the subclass for an instruction value. Each subclass builds
 * its matching InstructionCommand up front, so getTranslation hands back that single object for
 * parameters to be added to.
 */
namespace SignalLogic
{
    /// <summary>
    /// Definuje rozhrani pro predvolene definovane slovicky jazyka programovani signalu.
    /// 
    /// Trida si pamatuje radek, na kterem se dany token nachazi.
    /// </summary>
    abstract internal class Token
    {

        /// <summary>
        /// Set once by the base constructor and fixed afterwards, for every token kind.
        /// </summary>
        public readonly int line;

        protected Token(int line)
        {
            this.line = line;
        }
    }

    sealed internal class StringToken : Token
    {
        public readonly string value;

        public StringToken(int line, string value) : base(line) {
            this.value = value;
        }
    }

    sealed internal class IntToken : Token
    {
        public readonly int value;

        public IntToken(int line, int value) : base(line)
        {
            this.value = value;
        }
    }

    /// <summary>
    /// order is the variable's index; the string and int kinds differ only by type, so they are
    /// told apart by type checks rather than by a field.
    /// </summary>
    abstract internal class VariableToken : Token
    {
        public readonly int order;

        public VariableToken(int line,int order) : base(line)
        {
            this.order = order;
        }
    }

    sealed internal class StringVarToken : VariableToken
    {
        public StringVarToken(int line, int order) : base(line, order)
        {
        }
    }

    internal class IntVarToken : VariableToken
    {
        public IntVarToken(int line, int order) : base(line, order)
        {
        }
    }

    /// <summary>
    /// Because this extends IntVarToken, any check for IntVarToken also matches read-only
    /// variables; code that needs the difference must test for ReadonlyIntVarToken first.
    /// </summary>
    sealed internal class ReadonlyIntVarToken : IntVarToken
    {
        public ReadonlyIntVarToken(int line, int order) : base(line, order)
        {
        }
    }

    sealed internal class BracketToken : Token
    {
        /// <summary>
        /// True marks a left bracket and false a right bracket.
        /// </summary>
        public readonly bool isLeftBracket;

        public BracketToken(int line, bool isLeftBracket) : base(line)
        {
            this.isLeftBracket = isLeftBracket;
        }
    }

    sealed internal class AssignmentToken : Token
    {
        public AssignmentToken(int line) : base(line)
        {
        }
    }

    sealed internal class NegationToken : Token
    {
        public NegationToken(int line) : base(line)
        {
        }
    }

    sealed internal class ComparationToken : Token
    {
        public readonly logicalOperator value;

        public ComparationToken(int line,logicalOperator value) : base(line)
        {
            this.value = value;
        }
    }

    sealed internal class OperatorToken : Token
    {
        public readonly operation value;
        /// <summary>
        /// Nullable so that an operator whose arity is not yet decided can be recorded; the
        /// two-argument constructor leaves it null.
        /// </summary>
        private bool? isUnary;

        public bool IsUnary
        {
            // An undecided token reports itself as unary.
            get {
                if (!isUnary.HasValue)
                    return true;
                return isUnary.Value;
            }
            // Only the first assignment takes effect, whether it comes from the constructor or
            // from this setter. For example, a token created with isUnary false stays false after
            // IsUnary = true.
            set
            {
                if (!isUnary.HasValue)
                    this.isUnary = value;
            }
        }

        public OperatorToken(int line,operation value,bool isUnary) : base(line)
        {
            this.value = value;
            this.isUnary = isUnary;
        }

        public OperatorToken(int line, operation value) : base(line)
        {
            this.value = value;
        }
    }

    sealed internal class ConjunctionToken : Token
    {
        public readonly conjunction value;

        public ConjunctionToken(int line, conjunction value) : base(line)
        {
            this.value = value;
        }
    }

    /// <summary>
    /// IfToken through CommaToken, apart from ConditionToken, carry nothing but the line; their
    /// type alone identifies the keyword or punctuation.
    /// </summary>
    sealed internal class IfToken : Token
    {
        public IfToken(int line) : base(line)
        {
        }
    }

    sealed internal class ElseToken : Token
    {
        public ElseToken(int line) : base(line)
        {
        }
    }

    sealed internal class WhileToken : Token
    {
        public WhileToken(int line) : base(line)
        {
        }
    }

    sealed internal class ForToken : Token
    {
        public ForToken(int line) : base(line)
        {
        }
    }

    sealed internal class ThenToken : Token
    {
        public ThenToken(int line) : base(line)
        {
        }
    }

    sealed internal class DoToken : Token
    {
        public DoToken(int line) : base(line)
        {
        }
    }

    sealed internal class ToToken : Token
    {
        public ToToken(int line) : base(line)
        {
        }
    }

    sealed internal class ConditionToken : Token
    {
        public readonly int identifier;

        public ConditionToken(int line, int identifier) : base(line)
        {
            this.identifier = identifier;
        }
    }

    sealed internal class EndToken : Token
    {
        public EndToken(int line) : base(line)
        {
        }
    }

    sealed internal class EofToken : Token
    {
        public EofToken(int line) : base(line)
        {
        }
    }

    sealed internal class CommaToken : Token
    {
        public CommaToken(int line) : base(line)
        {
        }
    }

    abstract internal class InstructionToken : Token
    {
        /// <summary>
        /// Filled in by each subclass constructor; the base leaves it null.
        /// </summary>
        protected InstructionCommand translatedInstruction;

        protected InstructionToken(int line) : base(line)
        {
        }

        /// <summary>
        /// Maps each instruction value to a new token and therefore a new command. A value without
        /// a case returns null, which callers have to handle.
        /// </summary>
        public static InstructionToken getInstructionToken(int line, instruction wantedInstruction)
        {
            switch(wantedInstruction)
            {
                case instruction.setPicture:
                    return new SetPictureToken(line);
                case instruction.create:
                    return new CreateToken(line);
                case instruction.destroyYourself:
                    return new DestroyToken(line);
                case instruction.move:
                    return new MoveToken(line);
                case instruction.push:
                    return new PushToken(line);
                case instruction.setSentSignal:
                    return new SetSentSignalToken(line);
                case instruction.unsetSentSignal:
                    return new UnsetSentSignalToken(line);
            }
            return null;
        }

        /// <summary>
        /// Returns the same instance on every call, so parameters set through trySetParameter on
        /// the result stay with this token's command.
        /// </summary>
        public InstructionCommand getTranslation()
        {
            return translatedInstruction;
        }

    }

    /// <summary>
    /// These subclasses differ only in which InstructionCommand their constructor creates.
    /// </summary>
    sealed internal class SetPictureToken : InstructionToken
    {
        public SetPictureToken(int line) : base(line)
        {
            translatedInstruction = new SetPicture();
        }
    }

    sealed internal class MoveToken : InstructionToken
    {
        public MoveToken(int line) : base(line)
        {
            translatedInstruction = new Move();
        }
    }

    sealed internal class CreateToken : InstructionToken
    {
        public CreateToken(int line) : base(line)
        {
            translatedInstruction = new Create();
        }
    }

    sealed internal class DestroyToken : InstructionToken
    {
        public DestroyToken(int line) : base(line)
        {
            translatedInstruction = new Destroy();
        }
    }

    sealed internal class SetSentSignalToken : InstructionToken
    {
        public SetSentSignalToken(int line) : base(line)
        {
            translatedInstruction = new SetSentSignal();
        }
    }

    sealed internal class UnsetSentSignalToken : InstructionToken
    {
        public UnsetSentSignalToken(int line) : base(line)
        {
            translatedInstruction = new UnsetSentSignal();
        }
    }

    sealed internal class PushToken : InstructionToken
    {
        public PushToken(int line) : base(line)
        {
            translatedInstruction = new Push();
        }
    }
}
