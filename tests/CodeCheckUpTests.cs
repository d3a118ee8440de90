using SignalLogic;
using Xunit;

namespace MachineBuilder.Tests
{
    public class CodeCheckUpTests
    {
        [Fact]
        public void GoodScriptHasNoProblem()
        {
            string problem = string.Empty;
            new CodeCheckUp().checkAndSave("move(1, 2)", new Variable[0], new Variable[0], 0, false, ref problem);
            Assert.Equal(string.Empty, problem);
        }
    }
}
