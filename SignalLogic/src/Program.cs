/*
 * Program stores one table per machine state that maps a signal name to the first command of that
 * signal's code. runProgram walks the command chain for the machine's current state until a
 * command's run returns false or more than one second passes.
 */
using System;
using System.Collections.Generic;

namespace SignalLogic
{
    public class Program
    {
        private Dictionary<string, Command>[] code;

        public bool runProgram(ICodeMachine machine, string signal)
        {
            if (code[machine.State].ContainsKey(signal))
            {
                var command = code[machine.State][signal];
                var startTime = DateTime.Now;

                while (command.run(machine))
                {
                    command = command.getNextCommand(machine);
                    if ((DateTime.Now - startTime).TotalSeconds > 1)
                    {//bezel
                        // The time check comes after each step, and exceeding one second returns
                        // false. True means either the signal had no code in this state or a
                        // command ended the walk.
                        return false;
                    }
                }
            }
            return true;
        }

        public Program(int numberOfStates)
        {
            code = new Dictionary<string, Command>[numberOfStates];
        }

        public void addStateCode(int state, Dictionary<string, Command> program)
        {
            code[state] = program;
        }
    }
}
