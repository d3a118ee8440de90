using SignalLogic;
using Xunit;

namespace MachineBuilder.Tests
{
    public class CodeCheckUpTests
    {
        static string Check(string code, bool translate)
        {
            // Problem starts as null, and the first test expects it to be set even when the script
            // passes.
            string problem = null;
            new CodeCheckUp().checkAndSave(code, new Variable[0], new Variable[] { new Variable<int>("a", 0) }, 0, translate, ref problem);
            return problem;
        }

        [Fact]
        public void EditorCheckGivesLineOfProblem()
        {
            Assert.Equal("", Check("if a > 1 then\n  move(a, 2)\nend", false));
            Assert.Equal("Line 2: \"comma\" expected.", Check("move(a, 2)\nmove(a 2)", false));
        }

        [Theory]
        [InlineData("move(1, 2)\n$", false, "2: Unexpected symbol found.")]
        [InlineData("move(1, 2)\njump(1)", false, "2: Unexpected symbol found.")]
        [InlineData("if a = 1 then\nmove(1, 2)", false, "Line 2: \"end\" expected.")]
        [InlineData("move(1, 2)\nthisX := 3", true, "Line 2: Cannot assign readonly variable.")]
        public void LanguageErrorsAreReported(string code, bool translate, string problem)
        {
            Assert.Equal(problem, Check(code, translate));
        }
    }
}
