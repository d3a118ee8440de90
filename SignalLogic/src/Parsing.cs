/*
 * Checks a token array against the grammar of a small scripting language by recursive descent and,
 * when translation is on, turns it into a linked chain of Command objects, ending with a SetState
 * once the end token is consumed. Every token is consumed through expect, which hands it to
 * translate before advancing, so translation runs in step with parsing and always reads the token
 * at programPosition. translate uses three depth counters to route each token to the innermost
 * open numeric, string or condition expression, each built on its own stacks, or else treats it as
 * a command. Finished expressions go to the command on top of unresolvedCommands, and addCommand
 * links commands into the chain, with lastCommandsInIf holding the Nop nodes where the branches of
 * an If rejoin. analyze resets the parsing state before each run and turns any thrown exception
 * into the problem text.
 */
using System;
using System.Collections.Generic;

namespace SignalLogic
{
    /// <summary>
    /// Parser state lives in fields shared by all the grammar methods, so an instance parses one
    /// program at a time.
    /// </summary>
    class Parsing
    {
        /// <summary>
        /// Order passed to the SetState command that translate appends when the end token is
        /// consumed.
        /// </summary>
        int numberOfFutureState;
        /// <summary>
        /// When false, expect only checks token types and advances; no command, expression or
        /// condition is built.
        /// </summary>
        bool doTranslation;
        /// <summary>
        /// Nesting depths of the numeric, string and condition expressions being parsed. Each
        /// grammar method raises its counter on entry and lowers it on exit, and only the outermost
        /// call, seeing it back at zero, finishes and saves the expression, so nested brackets and
        /// sub-expressions build one tree.
        /// </summary>
        int doNumericTree = 0;
        int doStringExpr = 0;
        /// <summary>
        /// One StringExpression shared by all nested string-expression calls; parts are appended in
        /// reading order, and it is set back to null after saving.
        /// </summary>
        StringExpression stringExpressionInProgress;
        int doConditionTree = 0;
        /// <summary>
        /// Left side of a comparison waiting for its operator and right side; it is non-null only
        /// between the two sides.
        /// </summary>
        ConditionWithOperator conditionInProgress;
        /// <summary>
        /// Order of the last variable token read outside any expression; the assignment token and
        /// the saved expression that follow read it.
        /// </summary>
        int lastVariableOrder;
        bool isLastAssignmentToString;
        /// <summary>
        /// Token array and read cursor. The methods index program[programPosition] without a bounds
        /// check, so running past the last token throws, and analyze reports that through problem.
        /// </summary>
        Token[] program;
        int programPosition;
        /// <summary>
        /// Commands still open for linking: Start at the bottom, and above it the current tail of
        /// the chain or an open If, Else or cycle whose branch or exit is not linked yet.
        /// Expression save methods attach their results to the command on top.
        /// </summary>
        Stack<Command> unresolvedCommands = new Stack<Command>();
        /// <summary>
        /// Join Nops, one per If whose then-branch has ended, where the then-branch, the
        /// else-branch or the skipped path meet; LIFO order follows the nesting of the Ifs.
        /// </summary>
        Stack<Command> lastCommandsInIf = new Stack<Command>();
        /// <summary>
        /// Operand and operator stacks that build a numeric tree by operator priority; bracket
        /// markers sit on the operator stack.
        /// </summary>
        Stack<NumericExpressionPart> numericOperandStack = new Stack<NumericExpressionPart>();
        Stack<Operator> numericOperatorStack = new Stack<Operator>();
        /// <summary>
        /// Same scheme for conditions: operands are comparisons and named conditions, operators are
        /// conjunctions, negations and bracket markers.
        /// </summary>
        Stack<Condition> logicalOperandStack = new Stack<Condition>();
        Stack<Conjunction> logicalOperatorStack = new Stack<Conjunction>();

        public Command analyze(Token[] program, bool doTranslation, int numberOfFutureState, out string problem)
        {
            this.numberOfFutureState = numberOfFutureState;

            this.doTranslation = doTranslation;

            // Start is a placeholder head: the first real command is linked after it, and the
            // returned chain skips it.
            unresolvedCommands.Clear();
            lastCommandsInIf.Clear();
            Command firstCommand = new Start();
            unresolvedCommands.Push(firstCommand);

            // Counters and stacks are reset because an exception in an earlier run leaves them
            // part-filled.
            doNumericTree = 0;
            numericOperatorStack.Clear();
            numericOperandStack.Clear();

            doStringExpr = 0;
            stringExpressionInProgress = null;

            doConditionTree = 0;
            logicalOperandStack.Clear();
            logicalOperatorStack.Clear();
            conditionInProgress = null;

            problem = "";
            this.program = program;
            programPosition = 0;
            try
            {
                // start reads statements up to the EofToken without consuming it; expect then
                // consumes it, which with translation on appends SetState(numberOfFutureState).
                start();
                if (!(program[programPosition] is EofToken))
                    problem = "Line " + program[programPosition].line + ": Uexpected symbol found.";
                expect(typeof(EofToken));
            }
            catch (Exception e)
            {
                // Grammar errors carry a "Line n: ..." message; that text, or any other
                // exception's message, becomes problem, and the chain built so far is still
                // returned.
                problem = e.Message;
            }

            // The caller has to check problem, since a chain is returned on failure too.
            return firstCommand.getNextCommand(null);
        }

        /// <summary>
        /// Top-level statement list: parses one statement chosen by its leading token, then
        /// recurses for the next, returning only at EofToken. Unlike block it rejects an end token
        /// with "Command or Instruction expected."
        /// </summary>
        void start()
        {
            Token selectedToken = program[programPosition];
            if (selectedToken is IfToken)
            {
                expect(typeof(IfToken));
                conditionExpression();
                expect(typeof(ThenToken));
                // The then-branch runs up to and including its end token; elsePart then takes an
                // optional else block.
                block();
                elsePart();
            }
            else if (selectedToken is WhileToken)
            {
                expect(typeof(WhileToken));
                conditionExpression();
                expect(typeof(DoToken));
                block();
            }
            else if (selectedToken is ForToken)
            {
                expect(typeof(ForToken));
                // The loop variable is read before the assignment so translate records its order;
                // the assignment then binds it to the For instead of creating a SetIntVariable.
                expect(typeof(IntVarToken));
                expect(typeof(AssignmentToken));
                // The first expression is the start value and the second the limit; both reach the
                // For on top of unresolvedCommands through setValue, in that order.
                numericExpression();
                expect(typeof(ToToken));
                numericExpression();
                expect(typeof(DoToken));
                block();
            }
            else if (selectedToken is StringVarToken)
            {
                // The variable token comes first so translate records its order and kind; the
                // assignment token then adds the Set command that the expression is saved into.
                expect(typeof(StringVarToken));
                expect(typeof(AssignmentToken));
                stringExpression();
            }
            else if (selectedToken is IntVarToken)
            {
                expect(typeof(IntVarToken));
                expect(typeof(AssignmentToken));
                numericExpression();
            }
            else if (selectedToken is InstructionToken)
            {
                resolveInstruction();
            }
            else if (selectedToken is EofToken)
            {
                return;
            }
            else
                throw new Exception("Line " + program[programPosition].line + ": Command or Instruction expected.");
            // Each following statement is handled by recursion rather than a loop.
            start();
        }

        void elsePart()
        {
            Token selectedToken = program[programPosition];
            if (selectedToken is ElseToken)
            {
                expect(typeof(ElseToken));
                block();
            }
        }

        /// <summary>
        /// Parses name(arguments): the instruction token adds its translated command, and each
        /// argument expression is passed in turn to that command's trySetParameter; brackets and
        /// commas add nothing to the chain.
        /// </summary>
        void resolveInstruction()
        {
            InstructionToken selectedToken = (InstructionToken)program[programPosition];
            // Expecting the token's own type always matches; the call is made for its translate
            // and advance steps.
            expect(selectedToken.GetType());
            expectBracket(true);
            if (selectedToken is SetPictureToken)
            {
                numericExpression();
            }
            else if (selectedToken is MoveToken)
            {
                numericExpression();
                expect(typeof(CommaToken));
                numericExpression();
            }
            else if (selectedToken is CreateToken)
            {
                stringExpression();
                expect(typeof(CommaToken));
                numericExpression();
                expect(typeof(CommaToken));
                numericExpression();
                expect(typeof(CommaToken));
                numericExpression();
                expect(typeof(CommaToken));
                numericExpression();
            }
            else if (selectedToken is DestroyToken)
            {
            }
            else if (selectedToken is SetSentSignalToken)
            {
                stringExpression();
            }
            else if (selectedToken is UnsetSentSignalToken)
            {
                stringExpression();
            }
            else if (selectedToken is PushToken)
            {
                numericExpression();
                expect(typeof(CommaToken));
                numericExpression();
            }
            expectBracket(false);
        }

        /// <summary>
        /// Statement list of a then, else or loop body, consuming its end token, whose translation
        /// closes the innermost open If, Else or cycle in addCommand. Reaching EofToken here
        /// throws, so every body needs its end.
        /// </summary>
        void block()
        {
            Token selectedToken = program[programPosition];
            if (selectedToken is EndToken)
            {
                expect(typeof(EndToken));
                return;
            }
            if (selectedToken is IfToken)
            {
                expect(typeof(IfToken));
                conditionExpression();
                expect(typeof(ThenToken));
                block();
                elsePart();
            }
            else if (selectedToken is WhileToken)
            {
                expect(typeof(WhileToken));
                conditionExpression();
                expect(typeof(DoToken));
                block();
            }
            else if (selectedToken is ForToken)
            {
                expect(typeof(ForToken));
                expect(typeof(IntVarToken));
                expect(typeof(AssignmentToken));
                numericExpression();
                expect(typeof(ToToken));
                numericExpression();
                expect(typeof(DoToken));
                block();
            }
            else if (selectedToken is StringVarToken)
            {
                expect(typeof(StringVarToken));
                expect(typeof(AssignmentToken));
                stringExpression();
            }
            else if (selectedToken is IntVarToken)
            {
                expect(typeof(IntVarToken));
                expect(typeof(AssignmentToken));
                numericExpression();
            }
            else if (selectedToken is InstructionToken)
            {
                resolveInstruction();
            }
            else
                throw new Exception("Line " + program[programPosition].line + ": \"end\" expected.");
            block();
        }

        /// <summary>
        /// Parses one comparison, named condition, negation or bracket group, then any chain of
        /// conjunctions that recurse back here. The grammar is right-recursive; operator priorities
        /// come only from the stacks in savePartOfConditionExpression.
        /// </summary>
        void conditionExpression()
        {
            doConditionTree++;
            Token selectedToken = program[programPosition];
            if (selectedToken is BracketToken && ((BracketToken)selectedToken).isLeftBracket)
            {
                // A left bracket can open a nested condition, a bracketed string or a bracketed
                // number; stringNumberOrCondition looks ahead to choose.
                stringNumberOrCondition();
                conjunctionPart();
            }
            else if (selectedToken is ConditionToken)
            {
                // A ConditionToken is a whole operand; translate pushes it as
                // ConditionWithoutOperands.
                expect(typeof(ConditionToken));
                conjunctionPart();
            }
            else if (selectedToken is NegationToken)
            {
                expect(typeof(NegationToken));
                conditionExpression();
                conjunctionPart();
            }
            else if (selectedToken is StringToken || selectedToken is StringVarToken)
            {
                stringExpression();
                expectStringComparation();
                stringExpression();
                conjunctionPart();
            }
            else if (selectedToken is OperatorToken && ((OperatorToken)selectedToken).value == operation.minus || selectedToken is IntToken || selectedToken is IntVarToken)
            {
                // A minus, number or numeric variable can still start a string comparison such as
                // 1 + "a" = s, so the tokens ahead are scanned before choosing.
                if (isNumericExpression())
                {
                    numericExpression();
                    expect(typeof(ComparationToken));
                    numericExpression();
                }
                else
                {
                    stringExpression();
                    expectStringComparation();
                    stringExpression();
                }
                conjunctionPart();
            }
            else
                throw new Exception("Line " + program[programPosition].line + ": Error in condition syntax.");
            // After a thrown error the counter stays raised until analyze resets it.
            doConditionTree--;
            // Only the outermost condition finishes the tree, so negations, bracket groups and
            // conjunction chains inside it end up in one ConditionExpression.
            if (doTranslation && doConditionTree == 0)
                finishConditionTree();
        }

        /// <summary>
        /// Looks inside the bracket group at programPosition to decide whether it holds a nested
        /// condition, a string or a number, then parses it and, for the last two, the comparison
        /// that follows the group.
        /// </summary>
        void stringNumberOrCondition()
        {
            bool isString = false;
            bool isCondition = false;
            // brackets counts open brackets from the one at programPosition, so the scan stops at
            // the matching ); tokens after the group, such as the comparison in (x + 1) > 3, are
            // never seen.
            int brackets = 1;
            int position = programPosition + 1;
            // Any comparison, negation or condition token in the group marks a nested condition
            // and stops the scan at once; a string token only sets isString, and scanning goes on
            // in case a condition token follows.
            while (!isCondition && program.Length > position && brackets > 0)
            {
                if (program[position] is BracketToken)
                {
                    if (((BracketToken)program[position]).isLeftBracket)
                        brackets++;
                    else
                        brackets--;
                }
                else if (program[position] is StringToken || program[position] is StringVarToken)
                    isString = true;
                else if (program[position] is ComparationToken || program[position] is NegationToken || program[position] is ConditionToken)
                    isCondition = true;
                position++;
            }
            // Running off the token array with brackets still open means the group is never
            // closed.
            if (program.Length <= position && brackets != 0)
                throw new Exception("Line " + program[programPosition].line + ": ) expected.");

            if (isCondition)
            {
                // These brackets belong to the condition, so with translation on they reach the
                // logical operator stack as a marker pair.
                expectBracket(true);
                conditionExpression();
                expectBracket(false);
            }
            else if (isString)
            {
                // Example: ("a" + s) = t brackets a string, which can then be compared only with =
                // or !=.
                expectBracket(true);
                stringExpression();
                expectBracket(false);
                expectStringComparation();
                stringExpression();
            }
            else
            {
                expectBracket(true);
                numericExpression();
                expectBracket(false);
                expect(typeof(ComparationToken));
                numericExpression();
            }
        }

        /// <summary>
        /// Scans forward from the current token and returns true when a comparison token comes
        /// before any string token. For x + 1 = "5" the = comes first, giving true; for 1 + "a" = s
        /// the literal comes first, giving false. A scan that reaches the end of the array throws.
        /// </summary>
        bool isNumericExpression()
        {
            bool isString = false;
            bool isComparation = false;
            int position = programPosition;
            while (!isString && program.Length > position && !isComparation)
            {
                if (program[position] is StringToken || program[position] is StringVarToken)
                    isString = true;
                else if (program[position] is ComparationToken)
                    isComparation = true;
                position++;
            }
            if (program.Length <= position)
                throw new Exception("Line " + program[programPosition].line + ": Comparation expected.");
            return !isString;
        }

        void conjunctionPart()
        {
            Token selectedToken = program[programPosition];
            if (selectedToken is ConjunctionToken)
            {
                // The conjunction goes through translate before its right side is parsed, so it
                // enters the operator stack between its operands.
                expect(typeof(ConjunctionToken));
                conditionExpression();
                conjunctionPart();
            }
        }

        /// <summary>
        /// The grammar separates expressions in which a string has already appeared, continued by
        /// strongConcatenation where a further + is optional, from ones holding only numbers so
        /// far, continued by weakConcatenation where a + and more must follow. So "a" + 1 and 1 +
        /// "a" are accepted, while 1 + 2 alone fails in weakConcatenation.
        /// </summary>
        void stringExpression()
        {
            doStringExpr++;
            // Only the outermost call creates the StringExpression; nested calls append to the
            // same one.
            if (stringExpressionInProgress == null)
                stringExpressionInProgress = new StringExpression();
            Token selectedToken = program[programPosition];
            if (selectedToken is BracketToken && ((BracketToken)selectedToken).isLeftBracket)
            {
                stringOrNumber(false);
            }
            else if (selectedToken is StringToken)
            {
                // String literals and variables are appended by translate through
                // savePartOfStringExpression.
                expect(typeof(StringToken));
                strongConcatenation();
            }
            else if (selectedToken is StringVarToken)
            {
                expect(typeof(StringVarToken));
                strongConcatenation();
            }
            else if (selectedToken is OperatorToken && ((OperatorToken)selectedToken).value == operation.minus)
            {
                // A leading minus is parsed as its own numeric tree and appended as one part; no
                // string has been seen yet, so one must still follow.
                simpleNumericExpression();
                weakConcatenation();
            }
            else if (selectedToken is IntToken)
            {
                // A bare number or numeric variable is appended as a one-value NumericExpression,
                // without a numeric tree.
                expect(typeof(IntToken));
                weakConcatenation();
            }
            else if (selectedToken is IntVarToken)
            {
                expect(typeof(IntVarToken));
                weakConcatenation();
            }
            else
                throw new Exception("Line " + program[programPosition].line + ": String expression expected.");
            doStringExpr--;
            // Only the outermost call saves, into a condition or into the command on top of
            // unresolvedCommands.
            if (doTranslation && doStringExpr == 0)
                saveStringExpression();
        }

        /// <summary>
        /// Part after a + once a string has been seen: the same cases as stringExpression, but each
        /// continues with the optional strongConcatenation, and doStringExpr is left alone, so the
        /// part stays in the enclosing expression.
        /// </summary>
        void strongStringExpression()
        {
            Token selectedToken = program[programPosition];
            if (selectedToken is BracketToken && ((BracketToken)selectedToken).isLeftBracket)
            {
                stringOrNumber(true);
            }
            else if (selectedToken is StringToken)
            {
                expect(typeof(StringToken));
                strongConcatenation();
            }
            else if (selectedToken is StringVarToken)
            {
                expect(typeof(StringVarToken));
                strongConcatenation();
            }
            else if (selectedToken is OperatorToken && ((OperatorToken)selectedToken).value == operation.minus)
            {
                simpleNumericExpression();
                strongConcatenation();
            }
            else if (selectedToken is IntToken)
            {
                expect(typeof(IntToken));
                strongConcatenation();
            }
            else if (selectedToken is IntVarToken)
            {
                expect(typeof(IntVarToken));
                strongConcatenation();
            }
            else
                throw new Exception("Line " + program[programPosition].line + ": Problem with string expression.");
        }

        /// <summary>
        /// Looks inside the bracket group for a string literal or string variable to decide whether
        /// it is a nested string expression or a numeric one. In "a" + (x * 2) the group is numeric
        /// and becomes one NumericExpression part; with isStringAlreadyPresentInStringExpression
        /// true a further + is optional.
        /// </summary>
        void stringOrNumber(bool isStringAlreadyPresentInStringExpression)
        {
            bool isString = false;
            int brackets = 1;
            int position = programPosition + 1;
            while (!isString && program.Length > position && brackets > 0)
            {
                if (program[position] is BracketToken)
                {
                    if (((BracketToken)program[position]).isLeftBracket)
                        brackets++;
                    else
                        brackets--;
                }
                else if (program[position] is StringToken || program[position] is StringVarToken)
                    isString = true;
                position++;
            }
            if (program.Length <= position && brackets != 0)
                throw new Exception("Line " + program[programPosition].line + ": ) expected.");
            // With doNumericTree still zero, both bracket tokens reach savePartOfStringExpression,
            // which ignores them; a numeric group is saved whole when its numericExpression
            // returns, before the closing bracket is read.
            expectBracket(true);
            if (isString)
            {
                // A bracketed string is parsed as a nested stringExpression, so its parts join the
                // same StringExpression without brackets; a string is then present, hence
                // strongConcatenation.
                stringExpression();
                expectBracket(false);
                strongConcatenation();
            }
            else
            {
                numericExpression();
                expectBracket(false);
                if (isStringAlreadyPresentInStringExpression)
                    strongConcatenation();
                else
                    weakConcatenation();
            }
        }

        /// <summary>
        /// Optional: without a + the string expression ends here.
        /// </summary>
        void strongConcatenation()
        {
            Token selectedToken = program[programPosition];
            if (selectedToken is OperatorToken && ((OperatorToken)selectedToken).value == operation.plus)
            {
                // The + reaches savePartOfStringExpression, which has no case for operators, so
                // concatenation is just the order in which parts are appended.
                expect(typeof(OperatorToken));
                strongStringExpression();
            }
        }

        /// <summary>
        /// Required +: reached only while the expression holds no string, so ending here throws.
        /// </summary>
        void weakConcatenation()
        {
            Token selectedToken = program[programPosition];
            if (selectedToken is OperatorToken && ((OperatorToken)selectedToken).value == operation.plus)
            {
                expect(typeof(OperatorToken));
                stringExpression();
            }
            else
                throw new Exception("Line " + program[programPosition].line + ": Problen in string expression.");
        }

        /// <summary>
        /// A leading minus and the single operand after it in a string expression. They are
        /// finished as their own numeric tree, so the minus is translated into it.
        /// </summary>
        void simpleNumericExpression()
        {
            // Raising doNumericTree before expect makes translate send the minus itself to the
            // numeric stacks, where its IsUnary flag selects Negative or Minus.
            doNumericTree++;
            expect(typeof(OperatorToken));
            Token selectedToken = program[programPosition];
            if (selectedToken is BracketToken && ((BracketToken)selectedToken).isLeftBracket)
            {
                expectBracket(true);
                numericExpression();
                expectBracket(false);
            }
            else if (selectedToken is IntToken)
            {
                // No operator after the operand is parsed here, so in -x + "a" only x is negated
                // and the + is read by the caller's concatenation.
                expect(typeof(IntToken));
            }
            else if (selectedToken is IntVarToken)
            {
                expect(typeof(IntVarToken));
            }
            doNumericTree--;
            if (doTranslation && doNumericTree == 0)
                finishNumericTree();
        }

        /// <summary>
        /// Sums and products. These methods only check token order; the priority of *, / and % over
        /// + and - comes from the operator stacks in savePartOfNumericExpression. For 2 * 3 + 4,
        /// multipleConcatenation reads * 3 and returns, then plusConcatenation reads + 4.
        /// </summary>
        void numericExpression()
        {
            doNumericTree++;
            Token selectedToken = program[programPosition];
            if (selectedToken is BracketToken && ((BracketToken)selectedToken).isLeftBracket)
            {
                numericExpressionInBrackets();
                multipleConcatenation();
                plusConcatenation();
            }
            else if (selectedToken is OperatorToken && ((OperatorToken)selectedToken).value == operation.minus)
            {
                // The leading minus is consumed as it stands; unlike a minus in plusConcatenation,
                // its IsUnary flag is not cleared.
                expect(typeof(OperatorToken));
                negativeNumericExpression();
            }
            else if (selectedToken is IntToken)
            {
                expect(typeof(IntToken));
                multipleConcatenation();
                plusConcatenation();
            }
            else if (selectedToken is IntVarToken)
            {
                expect(typeof(IntVarToken));
                multipleConcatenation();
                plusConcatenation();
            }
            else
                throw new Exception("Line " + program[programPosition].line + ": Numeric expression expected.");
            doNumericTree--;
            // Only the outermost numeric call finishes the tree, so bracketed and chained parts
            // form one NumericExpression.
            if (doTranslation && doNumericTree == 0)
                finishNumericTree();
        }

        /// <summary>
        /// Operand after a leading minus: a bracket group, number or numeric variable; a second
        /// minus is not accepted here.
        /// </summary>
        void negativeNumericExpression()
        {
            Token selectedToken = program[programPosition];
            if (selectedToken is BracketToken && ((BracketToken)selectedToken).isLeftBracket)
            {
                numericExpressionInBrackets();
                multipleConcatenation();
                plusConcatenation();
            }
            else if (selectedToken is IntToken)
            {
                expect(typeof(IntToken));
                multipleConcatenation();
                plusConcatenation();
            }
            else if (selectedToken is IntVarToken)
            {
                expect(typeof(IntVarToken));
                multipleConcatenation();
                plusConcatenation();
            }
            else
                throw new Exception("Line " + program[programPosition].line + ": Problem in numeric expression.");
        }

        /// <summary>
        /// Optional *, / or % and its right operand; the operator is translated before the operand,
        /// so it lands between its operands on the stacks.
        /// </summary>
        void multipleConcatenation()
        {
            Token selectedToken = program[programPosition];
            if (selectedToken is OperatorToken && ((OperatorToken)selectedToken).value == operation.multiple ||
                selectedToken is OperatorToken && ((OperatorToken)selectedToken).value == operation.divide ||
                selectedToken is OperatorToken && ((OperatorToken)selectedToken).value == operation.modulo)
            {
                expect(typeof(OperatorToken));
                afterMultiplicationExpression();
            }
        }

        /// <summary>
        /// Optional + or - and the rest of the sum through final, which recurses back here, so a +
        /// b - c is read as one chain.
        /// </summary>
        void plusConcatenation()
        {
            Token selectedToken = program[programPosition];
            // A minus here follows an operand, so it is binary: its token's IsUnary is cleared
            // before expect translates it, making savePartOfNumericExpression build Minus instead
            // of Negative. The flag is written into the token array itself.
            if (selectedToken is OperatorToken && ((OperatorToken)selectedToken).value == operation.plus)
            {
                expect(typeof(OperatorToken));
                final();
            }
            else if (selectedToken is OperatorToken && ((OperatorToken)selectedToken).value == operation.minus)
            {
                ((OperatorToken)program[programPosition]).IsUnary = false;
                expect(typeof(OperatorToken));
                final();
            }
            else if (selectedToken is BracketToken && ((BracketToken)selectedToken).isLeftBracket)
            {
                numericExpressionInBrackets();
                multipleConcatenation();
                plusConcatenation();
            }
        }

        /// <summary>
        /// Right operand of *, / or %. A number or variable is followed only by more products; a
        /// pending + or - is left to the plusConcatenation of the caller that read the left
        /// operand. A minus here is unary, as in 2 * -3.
        /// </summary>
        void afterMultiplicationExpression()
        {
            Token selectedToken = program[programPosition];
            if (selectedToken is OperatorToken && ((OperatorToken)selectedToken).value == operation.minus)
            {
                expect(typeof(OperatorToken));
                negativeAfterMultiplicationExpression();
            }
            else if (selectedToken is BracketToken && ((BracketToken)selectedToken).isLeftBracket)
            {
                numericExpressionInBrackets();
                multipleConcatenation();
                plusConcatenation();
            }
            else if (selectedToken is IntToken)
            {
                expect(typeof(IntToken));
                multipleConcatenation();
            }
            else if (selectedToken is IntVarToken)
            {
                expect(typeof(IntVarToken));
                multipleConcatenation();
            }
            else
                throw new Exception("Line " + program[programPosition].line + ": Number or numeric variable expected.");
        }

        /// <summary>
        /// Operand after the unary minus in a product such as 2 * -3; a number or variable again
        /// takes only further products.
        /// </summary>
        void negativeAfterMultiplicationExpression()
        {
            Token selectedToken = program[programPosition];
            if (selectedToken is BracketToken && ((BracketToken)selectedToken).isLeftBracket)
            {
                numericExpressionInBrackets();
                multipleConcatenation();
                plusConcatenation();
            }
            else if (selectedToken is IntToken)
            {
                expect(typeof(IntToken));
                multipleConcatenation();
            }
            else if (selectedToken is IntVarToken)
            {
                expect(typeof(IntVarToken));
                multipleConcatenation();
            }
            else
                throw new Exception("Line " + program[programPosition].line + ": Number or numeric variable expected.");
        }

        /// <summary>
        /// Right operand of a + or -, together with any products and sums after it.
        /// </summary>
        void final()
        {
            Token selectedToken = program[programPosition];
            if (selectedToken is BracketToken && ((BracketToken)selectedToken).isLeftBracket)
            {
                numericExpressionInBrackets();
                multipleConcatenation();
                plusConcatenation();
            }
            else if (selectedToken is IntToken)
            {
                expect(typeof(IntToken));
                multipleConcatenation();
                plusConcatenation();
            }
            else if (selectedToken is IntVarToken)
            {
                expect(typeof(IntVarToken));
                multipleConcatenation();
                plusConcatenation();
            }
            else
                throw new Exception("Line " + program[programPosition].line + ": Number or numeric variable expected.");
        }

        /// <summary>
        /// The inner numericExpression raises doNumericTree again, so within a numeric tree both
        /// brackets reach the numeric operator stack as a marker pair, and the inner call does not
        /// finish the tree.
        /// </summary>
        void numericExpressionInBrackets()
        {
            expectBracket(true);
            numericExpression();
            expectBracket(false);
        }

        /// <summary>
        /// Consumes one token: throws unless it is the given type or a subtype, translates it when
        /// translation is on, then advances. Translating before the cursor moves means translate
        /// and the savePart methods read the same token at programPosition.
        /// </summary>
        void expect(Type expectedType)
        {
            if (!expectedType.IsAssignableFrom(program[programPosition].GetType()))
                throw new Exception("Line " + program[programPosition].line + ": \"" + expectedType.Name.Substring(0, expectedType.Name.Length - 5).ToLower() + "\" expected.");
            if (doTranslation)
                translate(program[programPosition]);
            programPosition++;
        }

        /// <summary>
        /// Direction is checked first, because expect(typeof(BracketToken)) alone would accept
        /// either bracket.
        /// </summary>
        void expectBracket(bool isLeftBracket)
        {
            if (!(program[programPosition] is BracketToken))
                throw new Exception("Line " + program[programPosition].line + ": Bracket expected.");
            if (((BracketToken)program[programPosition]).isLeftBracket != isLeftBracket)
                throw new Exception("Line " + program[programPosition].line + ": Wrong bracket.");
            expect(typeof(BracketToken));
        }

        void expectStringComparation()
        {
            if (!(program[programPosition] is ComparationToken))
                throw new Exception("Line " + program[programPosition].line + ": Bracket expected.");
            // Strings can only be compared with = or !=; any other comparison operator throws.
            if (((ComparationToken)program[programPosition]).value != logicalOperator.equal && ((ComparationToken)program[programPosition]).value != logicalOperator.nonEqual)
                throw new Exception("Line " + program[programPosition].line + ": Strings could be compared with '=' or '!='.");
            expect(typeof(ComparationToken));
        }

        /// <summary>
        /// Translates one condition token. A comparison sets the operator of conditionInProgress,
        /// which already holds the left side saved just before; named conditions are operands;
        /// negations and conjunctions are operators placed by priority; brackets push or close a
        /// marker.
        /// </summary>
        void savePartOfConditionExpression()
        {
            Token selectedToken = program[programPosition];
            if (selectedToken is ComparationToken)
            {
                conditionInProgress.setLogic(((ComparationToken)selectedToken).value);
            }
            else if (selectedToken is ConditionToken)
            {
                logicalOperandStack.Push(new ConditionWithoutOperands(((ConditionToken)selectedToken).identifier));
            }
            else if (selectedToken is ConjunctionToken || selectedToken is NegationToken)
            {
                Conjunction actualOperator;
                if (selectedToken is NegationToken)
                {
                    actualOperator = new Negation();
                }
                else
                {
                    switch (((ConjunctionToken)selectedToken).value)
                    {
                        case conjunction.and: actualOperator = new And();
                            break;

                        case conjunction.or: actualOperator = new Or();
                            break;

                        default: throw new Exception("Unexpected operation found.");
                    }
                }
                // Push at once when the stack is empty or the new operator ranks above the top.
                if (!(logicalOperatorStack.Count != 0 && actualOperator.getPriority() <= logicalOperatorStack.Peek().getPriority()))
                {
                    logicalOperatorStack.Push(actualOperator);
                    return;
                }
                // Because an equal priority also reduces, a run of the same conjunction groups
                // from the left: in a and b and c, a and b is folded into one operand before the
                // second and is pushed.
                do
                {
                    Conjunction lastOperator = logicalOperatorStack.Pop();
                    // setOperand is fed popped operands until it reports itself complete; the
                    // built operator is then pushed back as an operand.
                    while (!lastOperator.setOperand(logicalOperandStack.Pop())) { }
                    logicalOperandStack.Push(lastOperator);
                }
                while ((logicalOperatorStack.Count != 0 && actualOperator.getPriority() <= logicalOperatorStack.Peek().getPriority()));
                logicalOperatorStack.Push(actualOperator);
            }
            else if (selectedToken is BracketToken)
            {
                if (((BracketToken)selectedToken).isLeftBracket)
                {
                    logicalOperatorStack.Push(new LeftBracketLogicalOperator());
                    return;
                }
                // Closing a bracket in a condition reduces back to the LeftBracketLogicalOperator
                // pushed for the matching "(" and then drops that marker; with a single operand in
                // the brackets the marker is already on top and is only dropped.
                while (!(logicalOperatorStack.Peek() is LeftBracketLogicalOperator))
                {
                    Conjunction lastOperator = logicalOperatorStack.Pop();
                    while (!lastOperator.setOperand(logicalOperandStack.Pop())) { }
                    logicalOperandStack.Push(lastOperator);
                }
                logicalOperatorStack.Pop();
            }
            else
                throw new Exception("Unable to save due to problem with logical expression.");
        }

        /// <summary>
        /// Appends the token as the next part: string or numeric, literal or variable; operator and
        /// bracket tokens fall through without being recorded.
        /// </summary>
        void savePartOfStringExpression()
        {
            Token selectedToken = program[programPosition];
            if (selectedToken is StringVarToken)
            {
                stringExpressionInProgress.addExpression(new StringVariable(((StringVarToken)selectedToken).order));
            }
            else if (selectedToken is StringToken)
            {
                stringExpressionInProgress.addExpression(new StringValue(((StringToken)selectedToken).value));
            }
            else if (selectedToken is IntVarToken)
            {
                // Numeric tokens are wrapped in a NumericExpression, the same type that
                // saveNumericExpression appends for whole numeric trees.
                stringExpressionInProgress.addExpression(new NumericExpression(new NumericVariable(((IntVarToken)selectedToken).order)));
            }
            else if (selectedToken is IntToken)
            {
                stringExpressionInProgress.addExpression(new NumericExpression(new NumericValue(((IntToken)selectedToken).value)));
            }
        }

        /// <summary>
        /// Translates one numeric token: operands are pushed, operators are placed by priority, and
        /// brackets push or close a marker.
        /// </summary>
        void savePartOfNumericExpression()
        {
            Token selectedToken = program[programPosition];
            if (selectedToken is IntVarToken)
            {
                numericOperandStack.Push(new NumericVariable(((IntVarToken)selectedToken).order));
            }
            else if (selectedToken is IntToken)
            {
                numericOperandStack.Push(new NumericValue(((IntToken)selectedToken).value));
            }
            else if (selectedToken is OperatorToken)
            {
                Operator actualOperator;
                switch (((OperatorToken)selectedToken).value)
                {
                    case operation.plus: actualOperator = new Plus();
                        break;

                    case operation.minus:
                        // One minus token serves both meanings; the IsUnary flag, cleared by
                        // plusConcatenation for binary use, picks Negative or Minus.
                        if (((OperatorToken)selectedToken).IsUnary)
                        {
                            actualOperator = new Negative();
                            break;
                        }
                        actualOperator = new Minus();
                        break;

                    case operation.multiple: actualOperator = new Multiple();
                        break;

                    case operation.divide: actualOperator = new Divide();
                        break;

                    case operation.modulo: actualOperator = new Modulo();
                        break;

                    default: throw new Exception("Unexpected operation found.");
                }
                // Push at once when the stack is empty or the new operator ranks above the top;
                // otherwise higher or equal ranked operators are folded first. Since equal
                // priority also folds, operators of one priority group from the left: at the
                // second minus of 10 - 3 - 2, 10 - 3 becomes one operand, giving (10 - 3) - 2.
                if (!(numericOperatorStack.Count != 0 && actualOperator.getPriority() <= numericOperatorStack.Peek().getPriority()))
                {
                    numericOperatorStack.Push(actualOperator);
                    return;
                }
                do
                {
                    Operator lastOperator = numericOperatorStack.Pop();
                    // addOperand is fed popped operands until it reports itself complete; the
                    // built operator then stands as one operand.
                    while (!lastOperator.addOperand(numericOperandStack.Pop())) { }
                    numericOperandStack.Push(lastOperator);
                }
                while (numericOperatorStack.Count != 0 && actualOperator.getPriority() <= numericOperatorStack.Peek().getPriority());
                numericOperatorStack.Push(actualOperator);
                return;
            }
            else if (selectedToken is BracketToken)
            {
                if (((BracketToken)selectedToken).isLeftBracket)
                {
                    numericOperatorStack.Push(new LeftBracketNumericOperator());
                    return;
                }
                // A right bracket reduces every operator back to the matching
                // LeftBracketNumericOperator, then discards that marker; with a single operand in
                // the brackets the marker is already on top and is only discarded. Without a
                // marker on the stack, Peek throws.
                while (!(numericOperatorStack.Peek() is LeftBracketNumericOperator))
                {
                    Operator lastOperator = numericOperatorStack.Pop();
                    while (!lastOperator.addOperand(numericOperandStack.Pop())) { }
                    numericOperandStack.Push(lastOperator);
                }
                numericOperatorStack.Pop();
            }
            else
                throw new Exception("Unable to save due to problem with numeric expression.");
        }

        /// <summary>
        /// Folds every remaining operator so that one operand, the root of the condition, is left;
        /// it is wrapped and given to the While or If on top of unresolvedCommands.
        /// </summary>
        void finishConditionTree()
        {
            while (logicalOperatorStack.Count != 0)
            {
                Conjunction lastLogic = logicalOperatorStack.Pop();
                while (!lastLogic.setOperand(logicalOperandStack.Pop())) { }
                logicalOperandStack.Push(lastLogic);
            }
            saveCondition(new ConditionExpression(logicalOperandStack.Pop()));
        }

        /// <summary>
        /// Folds every remaining operator from the top down, leaving one root operand that becomes
        /// the saved NumericExpression.
        /// </summary>
        void finishNumericTree()
        {
            while (numericOperatorStack.Count != 0)
            {
                Operator lastOperator = numericOperatorStack.Pop();
                while (!lastOperator.addOperand(numericOperandStack.Pop())) { }
                numericOperandStack.Push(lastOperator);
            }
            saveNumericExpression(new NumericExpression(numericOperandStack.Pop()));
        }

        /// <summary>
        /// Delivers a finished numeric tree to the innermost consumer: an open string expression
        /// first, then an open condition, otherwise the command on top of unresolvedCommands.
        /// </summary>
        void saveNumericExpression(NumericExpression actualExpression)
        {
            if (doStringExpr > 0)
            {
                stringExpressionInProgress.addExpression(actualExpression);
                return;
            }
            if (doConditionTree > 0)
            {
                // A comparison saves twice: the first call creates the IntCondition with the left
                // side, the comparison token then sets its operator, and the second call completes
                // it and pushes it as one logical operand.
                if (conditionInProgress == null)
                {
                    conditionInProgress = new IntCondition();
                    ((IntCondition)conditionInProgress).setValue(actualExpression);
                }
                else
                {
                    ((IntCondition)conditionInProgress).setValue(actualExpression);
                    logicalOperandStack.Push(conditionInProgress);
                    conditionInProgress = null;
                }
                return;
            }
            Command commandToSet = unresolvedCommands.Peek();
            // For receives its start value and then its limit through this branch.
            if (commandToSet is For)
                ((For)commandToSet).setValue(actualExpression);
            else if (commandToSet is SetIntVariable)
            {
                // A negative variable order marks a variable that can't be assigned.
                if(lastVariableOrder < 0)
                    throw new Exception("Line " + program[programPosition].line + ": Cannot assign readonly variable.");
                ((SetIntVariable)commandToSet).set(lastVariableOrder, actualExpression);
            }
            else if (commandToSet is InstructionCommand && !((InstructionCommand)commandToSet).trySetParameter(actualExpression))
                    throw new Exception("Line " + program[programPosition].line + ": Wrong parameter found.");
        }

        /// <summary>
        /// Delivers the finished string expression: in a condition, as the left or right side of a
        /// StringCondition in the same two-step way as saveNumericExpression; otherwise to a
        /// SetStringVariable or instruction on top of unresolvedCommands.
        /// </summary>
        void saveStringExpression()
        {
            if (doConditionTree > 0)
            {
                if (conditionInProgress == null)
                {
                    conditionInProgress = new StringCondition();
                    ((StringCondition)conditionInProgress).setValue(stringExpressionInProgress);
                }
                else
                {
                    ((StringCondition)conditionInProgress).setValue(stringExpressionInProgress);
                    logicalOperandStack.Push(conditionInProgress);
                    conditionInProgress = null;
                }
            }
            else
            {
                Command commandToSet = unresolvedCommands.Peek();
                if (commandToSet is SetStringVariable)
                    ((SetStringVariable)commandToSet).set(lastVariableOrder, stringExpressionInProgress);
                else if (commandToSet is InstructionCommand && !((InstructionCommand)commandToSet).trySetParameter(stringExpressionInProgress))
                    throw new Exception("Line " + program[programPosition].line + ": Wrong parameter found.");
            }
            // Cleared so the next stringExpression creates a new object instead of appending to
            // this one; a comparison's right side needs its own.
            stringExpressionInProgress = null;
        }

        /// <summary>
        /// The command on top is the While or If that translate added just before its condition was
        /// parsed.
        /// </summary>
        void saveCondition(ConditionExpression actualCondition)
        {
            Command commandToSet = unresolvedCommands.Peek();
            if (commandToSet is While)
                ((While)commandToSet).setCondition(actualCondition);
            else if (commandToSet is If)
                ((If)commandToSet).setCondition(actualCondition);
        }

        /// <summary>
        /// Routes a consumed token: numeric tree first, then string expression, then condition, so
        /// each token reaches the innermost open expression, since numbers can sit inside strings
        /// and both inside conditions. Outside any expression it records variables or adds
        /// commands; then, do, to, commas and brackets at this level add nothing.
        /// </summary>
        void translate(Token selectedToken)
        {
            if (doNumericTree > 0)
            {
                savePartOfNumericExpression();
                return;
            }
            if (doStringExpr > 0)
            {
                savePartOfStringExpression();
                return;
            }
            if (doConditionTree > 0)
            {
                savePartOfConditionExpression();
                return;
            }
            // Variables read outside expressions are the target of the assignment that follows, or
            // the loop variable of a for.
            if (selectedToken is IntVarToken)
            {
                isLastAssignmentToString = false;
                lastVariableOrder = ((IntVarToken)selectedToken).order;
            }
            else if (selectedToken is StringVarToken)
            {
                isLastAssignmentToString = true;
                lastVariableOrder = ((StringVarToken)selectedToken).order;
            }
            else if (selectedToken is IfToken)
                addCommand(new If());
            else if (selectedToken is ElseToken)
                addCommand(new Else());
            else if (selectedToken is ForToken)
                addCommand(new For());
            else if (selectedToken is WhileToken)
                addCommand(new While());
            else if (selectedToken is EndToken)
                addCommand(new End());
            else if (selectedToken is AssignmentToken)
            {
                if (isLastAssignmentToString)
                    addCommand(new SetStringVariable());
                else
                {
                    // In for i := 1 to 10 do, the assignment sets the For's loop variable instead
                    // of creating a SetIntVariable; once that variable is set, int assignments
                    // create SetIntVariable as usual.
                    Command lastCommand = unresolvedCommands.Peek();
                    if (lastCommand is For)
                        if (!((For)lastCommand).isPassingVariableSet())
                        {
                            ((For)lastCommand).setPassingVariable(lastVariableOrder);
                            return;
                        }
                    addCommand(new SetIntVariable());
                }
            }
            else if (selectedToken is InstructionToken)
                addCommand(((InstructionToken)program[programPosition]).getTranslation());
            else if (selectedToken is EofToken)
                addCommand(new SetState(numberOfFutureState));
        }

        /// <summary>
        /// Links newCommand into the chain and updates unresolvedCommands. Every command but End
        /// ends up on top of the stack, where the expressions that follow are saved into it; End
        /// adds no node of its own and only closes the innermost open body.
        /// </summary>
        void addCommand(Command newCommand)
        {
            Command lastCommand = unresolvedCommands.Peek();
            if (newCommand is End)
            {
                // Empty body: an If with no then-branch, an Else with no commands or a cycle with
                // no body gets a Nop as its body, so the code below has a last command to link.
                if (lastCommand is If && !((If)lastCommand).isNextCommandSet() || lastCommand is Else || (lastCommand is CycleCommand && !((CycleCommand)lastCommand).isNextCommandSet()))
                {
                    Nop nextCommand = new Nop();
                    lastCommand.setNextCommand(nextCommand);
                    lastCommand = nextCommand;
                }
                else if (lastCommand is If && ((If)lastCommand).isNextCommandSet())
                {
                    Command command = lastCommandsInIf.Pop();
                    lastCommand.setNextCommand(command);
                    unresolvedCommands.Pop();
                    lastCommand = command;
                }
                else
                    unresolvedCommands.Pop();
                Command stackTop = unresolvedCommands.Peek();
                // Loop body: its last command links back to the cycle, which stays on the stack so
                // that the command after the loop is linked to it. In while a do while b do x end
                // end, x links to the inner loop, and the inner loop, closed by the outer end,
                // links to the outer one.
                if (stackTop is CycleCommand)
                {
                    lastCommand.setNextCommand(stackTop);
                    return;
                }
                // Then-branch ended: its last command links to a new join Nop, saved on
                // lastCommandsInIf for the else-branch or the next command; the If stays on the
                // stack with its then-branch set.
                if (stackTop is If)
                {
                    Nop finalCommand = new Nop();
                    lastCommand.setNextCommand(finalCommand);
                    lastCommandsInIf.Push(finalCommand);
                    return;
                }
                // The else branch has ended. Under the Else lies its If, which takes the Else's
                // successor (getNextCommand(null)), the first command of the else branch, as its
                // else-branch, so the Else stays out of the chain. The else branch's
                // last command then joins the Nop saved when the then-branch closed, and that Nop
                // becomes the new tail.
                Command previousTopCommand = unresolvedCommands.Pop();
                Command ifCommand = unresolvedCommands.Pop();
                ifCommand.setNextCommand(previousTopCommand.getNextCommand(null));
                Command lastCommandInIf = lastCommandsInIf.Pop();
                lastCommand.setNextCommand(lastCommandInIf);
                unresolvedCommands.Push(lastCommandInIf);
                return;
            }
            // Else is only pushed; its first body command is linked to it, and the If takes that
            // command when the else block ends.
            if (newCommand is Else)
            {
                unresolvedCommands.Push(newCommand);
                return;
            }
            if (lastCommand is Else)
            {
                lastCommand.setNextCommand(newCommand);
                unresolvedCommands.Push(newCommand);
                return;
            }
            // An If on top either still waits for its then-branch, or has it set and no else
            // follows: then the If's second target and the next command both go through the join
            // Nop, and the If is popped.
            if (lastCommand is If)
            {
                if (((If)lastCommand).isNextCommandSet())
                {
                    Command command = lastCommandsInIf.Pop();
                    lastCommand.setNextCommand(command);
                    command.setNextCommand(newCommand);
                    unresolvedCommands.Pop();
                }
                else
                    lastCommand.setNextCommand(newCommand);
                unresolvedCommands.Push(newCommand);
                return;
            }
            // A cycle on top takes the new command through setNextCommand and stays on the stack
            // until isEndCycleSet reports true after this link.
            if (lastCommand is CycleCommand)
            {
                lastCommand.setNextCommand(newCommand);
                if (((CycleCommand)lastCommand).isEndCycleSet())
                    unresolvedCommands.Pop();
                unresolvedCommands.Push(newCommand);
                return;
            }
            // Plain sequence: the new command is linked after the current last command and
            // replaces it on top of the stack.
            lastCommand.setNextCommand(newCommand);
            unresolvedCommands.Pop();
            unresolvedCommands.Push(newCommand);
        }
    }
}
