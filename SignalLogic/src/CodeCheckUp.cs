/*
 * Compiles a script into a Command in two stages, lexing it into tokens and then parsing them. If
 * either stage sets problem to a non-empty message, an EofNop is returned instead of the command.
 */
using System;

namespace SignalLogic {
    public class CodeCheckUp {

        private LexicalAnalyzer lex = new LexicalAnalyzer();
        private Parsing parse = new Parsing();

        private object locker = new object();

        public Command checkAndSave(string code, Variable[] stringVariables, Variable[] intVariables, int numberOfFutureState,
            bool translate, ref string problem) {
            // Calls are serialized because the shared lexer keeps its input and cursor in fields.
            lock(locker) {
                var tokens = lex.analyze(code, stringVariables, intVariables, out problem);
                if (!problem.Equals(string.Empty))
                    return new EofNop();
                var command = parse.analyze(tokens, translate, numberOfFutureState, out problem);
                if (!problem.Equals(string.Empty))
                    return new EofNop();

                return command;
            }
        }
    }
}
