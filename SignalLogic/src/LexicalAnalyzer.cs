/*
 * Splits script text into tokens for the parser and tags each token with the line it came from. In
 * analyze's loop, nextSymbol skips whitespace and returns the next character, and getToken picks a
 * token by that character. For numbers, strings, words and two-character operators, getToken calls
 * reader helpers. All of these share codePosition, and each reader leaves it on its token's last
 * character so the next pre-increment lands just after it. Errors are thrown as exceptions and
 * caught once, in analyze.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SignalLogic {
    class LexicalAnalyzer {

        private Variable[] intVar;
        private Variable[] stringVar;
        private string code;
        /// <summary>
        /// Index of the last character consumed: -1 before a run, and code.Length once the end is
        /// reached.
        /// </summary>
        private int codePosition;
        /// <summary>
        /// Only nextSymbol increments this, so newlines inside string literals do not advance it.
        /// </summary>
        private int line;

        /// <summary>
        /// Null or empty code yields only an EofToken. On an error the message gets the current
        /// line as a prefix, as in "3: Unexpected symbol found.", and the tokens read so far are
        /// returned without a closing EofToken.
        /// </summary>
        public Token[] analyze(string code, Variable[] stringVariables, Variable[] numericVariables, out string problem) {
            line = 1;
            problem = "";
            if(code == null || code.Equals(string.Empty))
                return new Token[] { new EofToken(line) };

            codePosition = -1;
            this.code = code;
            stringVar = stringVariables;
            intVar = numericVariables;
            var returnValue = new List<Token>();
            try {
                for(char symbol = nextSymbol(); symbol != '\0'; symbol = nextSymbol()) {
                    returnValue.Add(getToken(symbol));
                }
                returnValue.Add(new EofToken(line));
            } catch(Exception e) {
                problem = line + ": " + e.Message;
            }

            return returnValue.ToArray();
        }

        /// <summary>
        /// Advances one character and keeps advancing past whitespace, counting each '\n'. At the
        /// end it moves codePosition one past the last index: for code "a", the second call leaves
        /// it at 1 and returns '\0'.
        /// </summary>
        private char nextSymbol() {
            if(code.Length > codePosition + 1) {
                char symbol = code[++codePosition];
                while(Char.IsWhiteSpace(symbol)) {
                    if(symbol == '\n')
                        line++;
                    if(code.Length > codePosition + 1)
                        symbol = code[++codePosition];
                    else {
                        ++codePosition;
                        return '\0';
                    }
                }
                return symbol;
            }
            ++codePosition;
            return '\0';
        }

        /// <summary>
        /// Here symbol is code[codePosition]. Single-character tokens need no further movement,
        /// while multi-character ones rely on their helper to move codePosition onto the token's
        /// last character.
        /// </summary>
        private Token getToken(char symbol) {
            if(Char.IsDigit(symbol)) {
                return new IntToken(line, getNumber());
            }
            if(symbol == '-')
                return new OperatorToken(line, operation.minus);
            if(symbol == '+')
                return new OperatorToken(line, operation.plus, false);
            if(symbol == '*')
                return new OperatorToken(line, operation.multiple, false);
            if(symbol == '/')
                return new OperatorToken(line, operation.divide, false);
            if(symbol == '%')
                return new OperatorToken(line, operation.modulo, false);
            if(symbol == '"') {
                return new StringToken(line, getString());
            }
            if(symbol == '(')
                return new BracketToken(line, true);
            if(symbol == ')')
                return new BracketToken(line, false);
            if(symbol == ',')
                return new CommaToken(line);
            // A ':' is valid only as the start of ":=", and getAssignment steps onto the '='.
            if(symbol == ':') {
                getAssignment();
                return new AssignmentToken(line);
            }
            // Looks one character ahead: "!=" consumes the '=' and becomes a nonEqual comparison,
            // while a lone '!' becomes a negation.
            if(symbol == '!') {
                if(isNonEqual()) {
                    ++codePosition;
                    return new ComparationToken(line, logicalOperator.nonEqual);
                }
                return new NegationToken(line);
            }
            if(symbol == '=' || symbol == '<' || symbol == '>') {
                return new ComparationToken(line, getComparation());
            }
            // Words hold letters only, so "x1" yields the word "x" followed by the number 1.
            if(Char.IsLetter(symbol)) {
                return resolveString(getWord());
            }
            throw new Exception("Unexpected symbol found.");
        }

        /// <summary>
        /// Names are tried in order: keywords, then instruction enum names, then string variables,
        /// then int variables. A variable named like a keyword or an instruction is therefore never
        /// found, and a name in both arrays resolves to the string variable. Variables become
        /// tokens holding their array index, while the four read-only coordinates use the negative
        /// codes -1 to -4.
        /// </summary>
        private Token resolveString(string unknownCommand) {
            switch(unknownCommand) {
                case "and":
                    return new ConjunctionToken(line, conjunction.and);
                case "or":
                    return new ConjunctionToken(line, conjunction.or);
                case "if":
                    return new IfToken(line);
                case "else":
                    return new ElseToken(line);
                case "while":
                    return new WhileToken(line);
                case "for":
                    return new ForToken(line);
                case "do":
                    return new DoToken(line);
                case "then":
                    return new ThenToken(line);
                case "to":
                    return new ToToken(line);
                case "end":
                    return new EndToken(line);
                case "thisX":
                    return new ReadonlyIntVarToken(line, -1);
                case "thisY":
                    return new ReadonlyIntVarToken(line, -2);
                case "senderX":
                    return new ReadonlyIntVarToken(line, -3);
                case "senderY":
                    return new ReadonlyIntVarToken(line, -4);
                case "falling":
                    return new ConditionToken(line, 0);
                case "start":
                    return new ConditionToken(line, 1);
                case "verticallyFlipped":
                    return new ConditionToken(line, 2);
                case "horizontallyFlipped":
                    return new ConditionToken(line, 3);
               default:
                    // Compares against each enum member's name, case-sensitively.
                    foreach(instruction type in Enum.GetValues(typeof(instruction))) {
                        if(unknownCommand.Equals(type.ToString())) {
                            return InstructionToken.getInstructionToken(line, type);
                        }
                    }
                    for(int i = 0; i < stringVar.Length; i++) {
                        if(stringVar[i].Name.Equals(unknownCommand)) {
                            return new StringVarToken(line, i);
                        }
                    }

                    for(int i = 0; i < intVar.Length; i++) {
                        if(intVar[i].Name.Equals(unknownCommand)) {
                            return new IntVarToken(line, i);
                        }
                    }
                    throw new Exception("Unexpected symbol found.");
            }
        }

        private bool isNonEqual() {
            if(code.Length > codePosition + 1)
                return code[codePosition + 1] == '=';
            else
                return false;
        }

        /// <summary>
        /// A two-character form is tried only when another character follows; otherwise the last
        /// character of the code is read alone.
        /// </summary>
        private logicalOperator getComparation() {
            if(code.Length > codePosition + 1) {
                return tryGetMultipleCharComparation();
            }
            return getSingleCharComparation();
        }

        private logicalOperator getSingleCharComparation() {
            switch(code[codePosition]) {
                case '<':
                    return logicalOperator.less;
                case '>':
                    return logicalOperator.more;
                case '=':
                    return logicalOperator.equal;
                default:
                    throw new Exception("'=', '<' or '>' expected.");
            }
        }

        /// <summary>
        /// Both orders are accepted, so "=&lt;" counts as "&lt;=". On a match, codePosition moves
        /// to the second character; otherwise only the first character is used and the second is
        /// lexed on its own.
        /// </summary>
        private logicalOperator tryGetMultipleCharComparation() {
            switch(code.Substring(codePosition, 2)) {
                case "<=":
                case "=<":
                    ++codePosition;
                    return logicalOperator.lessOrEqual;
                case ">=":
                case "=>":
                    ++codePosition;
                    return logicalOperator.moreOrEqual;
                case "!=":
                    ++codePosition;
                    return logicalOperator.nonEqual;
                default:
                    return getSingleCharComparation();
            }
        }

        /// <summary>
        /// Entered with codePosition on the first digit. For "123+" starting at 0, it collects
        /// "123" and leaves codePosition at 2, on the '3'.
        /// </summary>
        private int getNumber() {
            int numCodePosition = codePosition;
            var digits = new StringBuilder();
            while(code.Length > numCodePosition && Char.IsDigit(code[numCodePosition])) {
                digits.Append(code[numCodePosition++]);
            }
            codePosition = numCodePosition - 1;
            // A lone "0" is accepted here directly.
            if(digits.Length == 1 && digits[0] == '0')
                return 0;
            int value;
            // TryParse fails when the digits overflow Int32, e.g. "2147483648"; "00" is a zero.
            if(!Int32.TryParse(digits.ToString(), out value))
                throw new Exception("Number is too large.");
            return value;
        }

        /// <summary>
        /// Collects the characters after the opening quote up to the next '"'. There is no escape
        /// sequence, so a literal cannot contain a quote. codePosition ends on the closing quote,
        /// or at code.Length when there is none, which throws.
        /// </summary>
        private string getString() {
            int stringCodePosition = codePosition + 1;
            var returnValue = new StringBuilder();
            while(code.Length > stringCodePosition && code[stringCodePosition] != '"') {
                returnValue.Append(code[stringCodePosition++]);
            }
            codePosition = stringCodePosition;
            if(code.Length <= stringCodePosition)
                throw new Exception("Unfinished string value found.");
            return returnValue.ToString();
        }

        /// <summary>
        /// Reads from the current character up to, but not including, ',', '(' or ')'. If the
        /// current character is already one of these, it returns an empty string and moves
        /// codePosition back by one.
        /// </summary>
        private string getParameter() {
            int parameterPosition = codePosition;
            var returnValue = new StringBuilder();
            while(code.Length > parameterPosition && code[parameterPosition] != ',' && code[parameterPosition] != ')' && code[parameterPosition]!='(') {
                returnValue.Append(code[parameterPosition++]);
            }
            codePosition = parameterPosition - 1;
            return returnValue.ToString();
        }

        /// <summary>
        /// Requires '=' right after ':' and steps onto it, so a trailing ':' or ": =" throws.
        /// </summary>
        private void getAssignment() {
            int assignmentPosition = codePosition + 1;
            if(code.Length <= assignmentPosition || code[assignmentPosition] != '=')
                throw new Exception("Free ':' not allowed.");

            ++codePosition;
        }

        /// <summary>
        /// Works like getNumber but for letters, leaving codePosition on the word's last letter.
        /// </summary>
        private string getWord() {
            int stringCodePosition = codePosition;
            var returnValue = new StringBuilder();
            while(code.Length > stringCodePosition && Char.IsLetter(code[stringCodePosition])) {
                returnValue.Append(code[stringCodePosition++]);
            }
            codePosition = stringCodePosition - 1;
            return returnValue.ToString();
        }

    }
}
