/*
 * If chooses the command that follows it by solving its condition each time control passes
 * through. The first command linked through setNextCommand is the then-branch, and the second one
 * becomes the else branch.
 */
namespace SignalLogic
{
    /// <summary>
    /// Definuje jednoduchy prikaz if(c) then a1 else a2.
    /// </summary>
    public class If : Command
    {
        private Command elseBranch = null;
        private ConditionExpression condition;

        public void setCondition(ConditionExpression condition)
        {
            this.condition = condition;
        }
        override public void setNextCommand(Command nextCommand)
        {
            if (this.nextCommand == null)
                this.nextCommand = nextCommand;
            else
                elseBranch = nextCommand;
        }

        override public Command getNextCommand(ICodeMachine machine)
        {
            if (condition.solve(machine))
                return nextCommand;
            else
                return elseBranch;
        }

        /// <summary>
        /// Returning true keeps Program's loop going, so getNextCommand is consulted; the branch
        /// choice happens there, not here.
        /// </summary>
        override public bool run(ICodeMachine machine)
        {
            return true;
        }

        public bool isNextCommandSet()
        {
            return !(nextCommand == null);
        }
    }
    
}
